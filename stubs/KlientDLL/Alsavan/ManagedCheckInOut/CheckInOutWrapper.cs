// Stand-in for the native client DLL: the native half of CheckInOutWrapper (Alsavan holds the managed half).
// Check-out and check-in run in the native DLL, which can't be had here, so they answer failure.
using System;

namespace Alsavan.ManagedCheckInOut
{
    public partial class CheckInOutWrapper
    {
        public CheckInOutWrapper(Guid customerId, string customerNo, string customerName, Guid spouseCustomerId)
        {
        }

        public bool CheckOut()
        {
            return false;
        }

        public bool CheckIn()
        {
            return false;
        }

        public bool RestoreCheckOut()
        {
            return false;
        }

        public bool UpdateCheckOut()
        {
            return false;
        }

        // The cleanup Dispose calls: frees the native object, of which the stand-in makes none.
        private unsafe void DisposeNative()
        {
            m_pCheckInOutNative = null;
        }

        private unsafe void FinalizeNative()
        {
            m_pCheckInOutNative = null;
        }
    }
}
