/*
 * Tracks when the task notice was last sent, kept as a date string in the session's app settings.
 * From that date it derives a display date, an expiry date one year later and an expired flag.
 * UpDateDateTaskNoticeSent clears the server-side dirty flag and stores today's date in ISO form.
 */
using System;
using Util.DataTypeExtension;

namespace Bureau.BureauUtil
{
    public class TaskNoticeInfo
    {
        public static bool IsTaskNoticeDirty()
        {
            return App.BureauServerAPI.Galbemex_BureauAppSettings.IsTaskNoticeDirty();
        }        
        private static DateTime? GetDateTaskNoticeSentInternal()
        {
            var dateString = App.CurrentSession.Galbemex_BureauAppSettings.DateTaskNoticeSent;
            if (dateString.IsEmpty())
            {
                return null;
            }                

            DateTime datum;
            // An empty or unparsable stored value counts as never sent, so the getters return an
            // empty string and IsTaskNoticeExpired returns false.
            if (DateTime.TryParse(dateString, out datum))
            {
                return datum;
            }

            return null;
        }
        public static string GetDateTaskNoticeSent()
        {
            var datum = GetDateTaskNoticeSentInternal();
            return (datum == null) ?  "" : ((DateTime)datum).ToStringISODate();
        }

        public static string GetDateTaskNoticeExpires()
        {
            var datum = GetDateTaskNoticeSentInternal();
            return (datum == null) ? "" : ((DateTime)datum).AddYears(1).ToStringISODate();
        }
        public static bool IsTaskNoticeExpired()
        {
            var datum = GetDateTaskNoticeSentInternal();
            // The comparison is strict: a notice sent on day D is still valid on D plus one year
            // and expires from the next day.
            return (datum == null) ? false : DateTime.Today > ((DateTime)datum).AddYears(1);
        }
        public static void UpDateDateTaskNoticeSent()
        {
            App.BureauServerAPI.Galbemex_BureauAppSettings.ResetTaskNoticeDirty();
            App.CurrentSession.Galbemex_BureauAppSettings.DateTaskNoticeSent = DateTime.Today.ToStringISODate();
        }
    }
}
