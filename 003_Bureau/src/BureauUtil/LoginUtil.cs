using WPFUtil.Message;
using WPFUtil.Database.Access;
using WPFUtil.SQL;
using WPFUtil.Cursor;
using WPFUtil.Database.Query;
using Util.Time;
using Util.DataTypeExtension;
using System.Windows;
using BureauServer.Services.Environment;
using Util;

namespace Bureau.BureauUtil
{
    public class LoginUtil
    {
        /// <summary>
        /// Prefers the last used database from local settings. If that is empty, it falls back to
        /// LastDatabaseName in the older client's file, and returns an empty string when neither
        /// has a value.
        /// </summary>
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
