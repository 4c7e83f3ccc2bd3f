/*
 * Links a ProgramUserId and a CustomerMissionId with a ProgramUser.RoleTypeEnum role type, keyed
 * by RoleId. Each setter stores its value and then raises OnPropertyChanged under the property's
 * own name.
 */
using System;


namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Roller för användaren.
    /// </summary>
    public class Role : BusinessObject
    {
        /// <summary>
        /// The base class's unique id maps onto RoleId, so SetUniqueId also raises the RoleId
        /// change notification.
        /// </summary>
        public override Guid GetUniqueId() { return RoleId; }
        public override void SetUniqueId(Guid id) { RoleId = id; }


        /// <summary>
        /// This is a plain public field outside the notifying properties, so assigning it raises no
        /// OnPropertyChanged.
        /// </summary>
        public ProgramUser FixDataSetProgramUser;

        private Guid _roleId;
        /// <summary>
        /// Primärnyckel (PK), (främmande nyckel FK i MissionProgramUser).
        /// </summary>
        public Guid RoleId {
            get {
                return _roleId;
            }
            set {
                _roleId = value;
                OnPropertyChanged("RoleId");
            }
        }

        private Guid _customerMissionId;
        /// <summary>
        /// Primärnyckeln i CustomerMission (också PK).
        /// </summary>
        public Guid CustomerMissionId {
            get {
                return _customerMissionId;
            }
            set {
                _customerMissionId = value;
                OnPropertyChanged("CustomerMissionId");
            }
        }

        private Guid _programUserId;
        /// <summary>
        /// Primärnyckel i ProgramUser (PK).
        /// </summary>
        public Guid ProgramUserId {
            get {
                return _programUserId;
            }
            set {
                _programUserId = value;
                OnPropertyChanged("ProgramUserId");
            }
        }

        private ProgramUser.RoleTypeEnum _roleType;
        public ProgramUser.RoleTypeEnum RoleType {
            get {
                return _roleType;
            }
            set {
                _roleType = value;
                OnPropertyChanged("RoleType");
            }
        }
    }
}
