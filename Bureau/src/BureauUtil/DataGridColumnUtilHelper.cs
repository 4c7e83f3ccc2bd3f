/*
 * Acts as the adapter through which code typed against IDataGridColumnUtil reaches the
 * application's settings object, keyed by a grid label. Each method is a single stateless
 * pass-through, so the persistence rules, the meaning of the bool results and the behaviour for an
 * unknown label all come from App.ProgramUserAppSettings.
 */
using System.Windows.Controls;
using WPFUtil.DataGridColumnUtil;

namespace Bureau.BureauUtil
{
    /// <summary>
    /// Implements IDataGridColumnUtil by forwarding every call to App.ProgramUserAppSettings.
    /// Grid column and sort settings are therefore kept per label in the application's user
    /// settings.
    /// </summary>
    public class DataGridColumnUtilHelper : IDataGridColumnUtil
    {
        public string GetColumnSettings(string label)
        {
            return App.ProgramUserAppSettings.GetColumnSettings(label);
        }

        public bool StoreColumnSettings(string label, string value)
        {
            return App.ProgramUserAppSettings.StoreColumnSettings(label, value);
        }

        public void RestoreOriginalColumnSettings(string label)
        {
            App.ProgramUserAppSettings.RestoreOriginalColumnSettings(label);
        }

        public string GetColumnSortSettings(string label)
        {
            return App.ProgramUserAppSettings.GetColumnSortSettings(label);
        }

        public bool StoreColumnSortSettings(string label, string value)
        {
            return App.ProgramUserAppSettings.StoreColumnSortSettings(label, value);
        }

        public bool GetGroupCustomers(string label)
        {
            return App.ProgramUserAppSettings.GetGroupCustomers(label);
        }

        /// <summary>
        /// Unlike the other members this reads no settings; it returns whatever control
        /// App.CurrentMuc holds at the moment of the call.
        /// </summary>
        public UserControl GetCurrentMuc()
        {
            return App.CurrentMuc;
        }
    }
}
