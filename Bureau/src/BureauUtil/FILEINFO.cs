using System.IO;
using System.Xml.Serialization;
using BureauServer.BusinessObjects;

namespace Bureau.BureauUtil
{
    /// <summary>
    /// XML for FILEINFO.xml
    /// </summary>
    public class FILEINFO
    {
        [XmlAttribute]
        public string ProgramName { get; set; }
        [XmlAttribute]
        public string Version { get; set; }
        [XmlAttribute]
        public string Created { get; set; }
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string TableName { get; set; }

        [XmlArray]
        public Field[] Fields { get; set; }

        /// <summary>
        /// The file must exist, since FileMode.Open throws if it does not. Any XML that does not
        /// match the structure throws from Deserialize.
        /// </summary>
        public static FILEINFO Deserialize(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FILEINFO));
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                return (FILEINFO)serializer.Deserialize(fs);
            }
        }

        public static void Serialize(FILEINFO fi, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FILEINFO));
            // If Serialize throws, the writer is not closed and the file handle stays open.
            TextWriter writer = new StreamWriter(fileName);
            serializer.Serialize(writer, fi);
            writer.Close();
        }

        public class Field
        {
            [XmlAttribute]
            //Namnet på det fält man vill importera in
            public string Name { get; set; }

            [XmlAttribute]  
            //Vad som ska visas för användaren
            public string Alternatives { get; set; }

            [XmlAttribute]
            //Vad som står under fältet
            public string Description { get; set; }

            [XmlAttribute("DefaultAlternative")]
            //Vad som ska väljas som det redan förvalda värdet
            public string DefaultValue { get; set; }

            [XmlIgnore]
            public UserFieldDefinition.DataTypeEnum Type { get; set; }

            [XmlAttribute("Type")]
            //Typ av data som fältet ska innehålla, dvs string, date, int etc
            public string XmlType
            {
                get
                {
                    // The value is written as a number, for example "3" rather than the enum name.
                    return ((short)Type).ToString();
                }
                set
                {
                    // Enum.Parse accepts either a number or a member name. An unknown name makes
                    // it throw, which aborts deserialization of the whole file.
                    Type = (UserFieldDefinition.DataTypeEnum)(System.Enum.Parse(typeof(UserFieldDefinition.DataTypeEnum), value));
                }
            }
        }

    }
}
