/*
 * A 4-byte native string struct whose only managed member, Destroy, hands its pointer to
 * Module1.cos.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATL
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CStringA
    {
        [SpecialName]
        public unsafe static void Destroy(CStringA* A_0)
        {
            Module1.cos(A_0);
        }
    }
}
