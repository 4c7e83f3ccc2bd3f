/*
 * Carries which application operation (restore, receive, import, sync, and so on) changed data of
 * a given type; the constructor passes null and that type to the base and stores the operation
 * kind.
 */
using System;
using System.Windows;
using WPFUtil.Events;

namespace Bureau
{
   public class AppDataAffectedEventArgs : DataAffectedEventArgs
    {
        #region Public Enumerations

        public enum DataAffectedByEnum
        {
            RestoreBackup,
            Receive,
            ImportSRU,
            Import,
            CreateCustomerWillCommitLater,
            OnlineSync,
            SelectionData
        }

        #endregion

        #region Public Properties

        public DataAffectedByEnum DataAffectedBy { get; set; }

        #endregion
        public AppDataAffectedEventArgs(DataAffectedByEnum dataAffectedByEnum, Type affectedDataType) :
            base(null, affectedDataType)
        {
            DataAffectedBy = dataAffectedByEnum;
        }
    }
}
