/*
 * Returns the last used database name from the local login settings, falling back to the
 * LastDatabaseName entry of the old ini file, and to an empty string when neither has one.
 */
using WPFUtil.Message;
using WPFUtil.Cursor;
using Util.DataTypeExtension;
using System.Windows;
using Util;

namespace Bureau.BureauUtil
{
    public class LoginUtil
    {
        static public string GetLastDatabaseName()
        {
            string result = ((App)Application.Current).LocalSettings.LoginSettings.LastUsedDatabaseName;
            if (result.IsEmpty())
            {
                if (FileUtil.GetOldIniFileInfo("LastDatabaseName", out result) == false)
                {
                    result = string.Empty;
                }
            }
            return result;
        }
    }
}
