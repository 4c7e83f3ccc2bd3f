using System.Collections.Generic;

namespace Util.DataClasses
{
    /// <summary>
    /// An item of a combo dialog that writes its own text into the combo's text box instead of
    /// its columns joined by the separator.
    /// </summary>
    public interface IDBFieldComboDialogItem
    {
        string ToComboDialogTextBoxString(List<ColDef> dataGridFieldList, string comboDialogSeparator, string textBoxFormatString);
    }
}
