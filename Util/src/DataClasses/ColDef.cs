using System.Globalization;

namespace Util.DataClasses
{
    public class ColDef
    {
        #region ColTypes
        /// <summary>
        /// Column type codes; the values are not consecutive, so code that stores them must use
        /// these constants.
        /// </summary>
        public static class CSTypes
        {
            public const int Text = 1;
            public const int Int = 2;
            public const int Numeric = 3;
            public const int Date = 6;
            public const int Num2 = 10;
            public const int Num6 = 14;
        }
        #endregion

        public string Hdr = null;  //Header text.
        public string Fld = null;  //Name of field in DataSet.
        /// <summary>
        /// Any negative value means the default width.
        /// </summary>
        public double Width = -1; //Column width. Default if < 0.
        public int CSType = ColDef.CSTypes.Text;   //Use to determine the column datatype.
        public object Converter = null;   // Data converter for showing
        public object ConverterParameter = null;  //Parameterto converter.
        public CultureInfo CultureInfo = null;   //Used in converter to show correct decimal digit separator.
        public bool CheckBoxCol = false;
        public bool GrayBackground = false;  //andra kolumnfärg för läsning.
        public bool RightAlign = false;  //högerställ text i hdr- o dataCell.
    }
}
