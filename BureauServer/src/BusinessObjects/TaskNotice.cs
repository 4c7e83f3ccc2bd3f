/*
 * Records a notice for one bureau, one customer organisation number and one program user, with the
 * file's creation time and an unregister flag. Its table definition is cached once for all
 * instances, and Validate adds no rules of its own. PrepareForUpdate keeps a snapshot made by
 * reflection and takes it on the first call.
 */
using System;
using Util.Object;
using BureauServer.Database;

namespace BureauServer.BusinessObjects
{
    public class TaskNotice : BusinessObject, ICloneable
    {
        /// <summary>
        /// Shared cache filled from the TaskNotices table definition on the first read of
        /// DbTableDefinition.
        /// </summary>
        private static DatabaseDefinition.DbTableDefinition _dbTableDefinition;

        private Guid _taskNoticeId;
        private Guid _bureauId;
        /// <summary>
        /// The customer is identified by organisation number as a string, while the bureau and the
        /// user are linked by Guid.
        /// </summary>
        private string _customerOrgNo;
        private Guid _programUserId;
        private DateTime _fileCreated;
        private bool _unregister;

        public override Guid GetUniqueId()
        {
            return TaskNoticeId;
        }

        #region Table definitions
        public static DatabaseDefinition.DbTableDefinition DbTableDefinition
        {
            get
            {
                if (_dbTableDefinition == null)
                    _dbTableDefinition = DatabaseDefinition.GetDbTableDefinition(DatabaseDefinition.TableId.TaskNotices);
                return _dbTableDefinition;
            }
        }
        #endregion Table definitions

        /// <summary>
        /// No rule adds a message after ResetValidation, so the result rests only on what that
        /// reset leaves in HasWarning.
        /// </summary>
        public override bool Validate(ServerBLL serverBLL)
        {
            ResetValidation();

            return !HasWarning;
        }
        /// <summary>
        /// The snapshot is taken only once, and later calls return it unchanged so the original
        /// values are kept across edits.
        /// </summary>
        public BusinessObject PrepareForUpdate()
        {
            if (OriginalBusinessObject == null)
            {
                OriginalBusinessObject = (TaskNotice)Clone();
            }
            return OriginalBusinessObject;
        }

        #region Clone skapar en kopia av själva objektet via refelektion

        /// <summary>
        /// Copies this instance onto a new TaskNotice through ObjectHelper.AssignViaReflection,
        /// which decides what gets copied.
        /// </summary>
        public object Clone()
        {
            TaskNotice clone = new TaskNotice();
            Util.Object.ObjectHelper.AssignViaReflection(clone, this);
            return clone;
        }
        #endregion

        #region Public properties
        public Guid TaskNoticeId
        {
            get { return _taskNoticeId; }
            set
            {
                _taskNoticeId = value;
                OnPropertyChanged("TaskNoticeId");
            }
        }

        public Guid BureauId
        {
            get { return _bureauId; }
            set
            {
                _bureauId = value;
                OnPropertyChanged("BureauId");
            }
        }

        public string CustomerOrgNo
        {
            get { return _customerOrgNo; }
            set
            {
                _customerOrgNo = value;
                OnPropertyChanged("CustomerOrgNo");
            }
        }

        public Guid ProgramUserId
        {
            get { return _programUserId; }
            set
            {
                _programUserId = value;
                OnPropertyChanged("ProgramUserId");
            }
        }

        public DateTime FileCreated
        {
            get { return _fileCreated; }
            set
            {
                _fileCreated = value;
                OnPropertyChanged("FileCreated");
            }
        }

        public bool Unregister
        {
            get { return _unregister; }
            set
            {
                _unregister = value;
                OnPropertyChanged("Unregister");
            }
        }
        #endregion Public properties
    }
}
