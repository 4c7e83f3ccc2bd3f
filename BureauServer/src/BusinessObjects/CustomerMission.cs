/*
 * Links a customer to a mission through CustomerId and MissionId, with its own CustomerMissionId
 * as the key that GetUniqueId returns and SetUniqueId sets. It also carries a check-list inclusion
 * flag and a description, and every setter raises OnPropertyChanged with the property's name.
 */
using System;
using System.Collections.Generic;

using Util;
using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class CustomerMission : BusinessObject
    {
        private Guid _customerMissionId; // Primary key
        private Guid _missionId;
        private Guid _customerId;
        private Boolean _includeInCheckLists;
	    private String _description;

        /// <summary>
        /// Plain public field, not a property, so assigning it raises no OnPropertyChanged.
        /// </summary>
        public List<Role> Roles;

        public CustomerMission()
        {
        }

        public override Guid GetUniqueId()
        {
            return CustomerMissionId;
        }

        public override void SetUniqueId(Guid id)
        {
            CustomerMissionId = id;
        }

        public Guid CustomerMissionId
        {
	        get { return _customerMissionId;}
	        set { _customerMissionId = value; OnPropertyChanged("CustomerMissionId");}
        }     

        public Guid MissionId
        {
            get { return _missionId; }
            set { _missionId = value; OnPropertyChanged("MissionId"); }
        }    

        public Guid CustomerId
        {
	        get { return _customerId;}
	        set { _customerId = value; OnPropertyChanged("CustomerId");}
        }
       
        public Boolean IncludeInCheckLists
        {
	        get { return _includeInCheckLists; }
	        set { _includeInCheckLists = value; OnPropertyChanged("IncludeInCheckLists"); }
        }

        public String Description
        {
	        get { return _description; }
	        set { _description = value; OnPropertyChanged("Description");}
        }
    }
}
