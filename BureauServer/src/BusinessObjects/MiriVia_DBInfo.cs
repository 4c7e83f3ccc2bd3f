/*
 * Holds one Label and Value string pair keyed by BureauDBInfoId and linked to a BureauId. Each
 * setter stores its value and then calls OnPropertyChanged with the property's own name, whether
 * or not the value changed.
 */
using System;


namespace BureauServer.BusinessObjects
{
    public class MiriVia_DBInfo : BusinessObject
    {
        private Guid _bureauDBInfoId;
        public Guid BureauDBInfoId {
            get { return _bureauDBInfoId; }
            set { _bureauDBInfoId = value; OnPropertyChanged("BureauDBInfoId"); }
        }

        private Guid _bureauId;
        public Guid BureauId {
            get { return _bureauId; }
            set { _bureauId = value; OnPropertyChanged("BureauId"); }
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
