/*
 * Holds one Label and Value string pair keyed by ProgramUserDBInfoId and linked to a
 * ProgramUserId. Each setter stores its value and then calls OnPropertyChanged with the property's
 * own name, with no check for an unchanged value.
 */
using System;


namespace BureauServer.BusinessObjects
{
    public class ProgramUser_DBInfo : BusinessObject
    {
        private Guid _programUserDBInfoId;
        public Guid ProgramUserDBInfoId {
            get { return _programUserDBInfoId; }
            set { _programUserDBInfoId = value; OnPropertyChanged("ProgramUserDBInfoId"); }
        }

        private Guid _programUserId;
        public Guid ProgramUserId {
            get { return _programUserId; }
            set { _programUserId = value; OnPropertyChanged("ProgramUserId"); }
        }

        private string _label;
        public string Label {
            get { return _label; }
            set { _label = value; OnPropertyChanged("Label"); }
        }

        private string _value;
        public string Value {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }
    }
}
