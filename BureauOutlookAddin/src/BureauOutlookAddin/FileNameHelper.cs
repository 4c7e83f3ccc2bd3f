/*
 * Compares strings ignoring case, shortens text, and saves an Outlook mail as a .msg file into a
 * folder. SaveOutlookItemToFile derives the file name from the subject through
 * GetFileNameFromOutlookItem and GetValidFileName. It then makes the path unique with
 * GetUniqueFileName and writes the file with SaveOutlookItem. Failures are shown in message boxes
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MSOL = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;

namespace BureauOutlookAddin
{
    public class FileNameHelper
    {
        /// <summary>
        /// Both strings are lower-cased before a culture-sensitive string.Compare, so the result
        /// ignores case; null arguments throw.
        /// </summary>
        public static int StrCmp(string stringObject, string stringOther)
        {
            var l = stringObject.ToLower();
            var r = stringOther.ToLower();

            return string.Compare(l, r);
        }

        public static bool StrEq(string stringObject, string stringOther)
        {
            var l = stringObject.ToLower();
            var r = stringOther.ToLower();

            return StrCmp(l, r) == 0;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the text is cut to length
        /// characters and "..." is added, so "abcdef" with length 3 becomes "abc..." (6
        /// characters).
        /// </summary>
        public static string Truncate(string stringObject, int length)
        {
            var ret = stringObject;
            if (ret != null && ret != string.Empty)
            {
                if (ret.Length > length)
                {
                    ret = ret.Substring(0, length) + "...";
                }
            }

            return ret;
        }

        public static string SaveOutlookItemToFile(string destDir, object item)
        {
            var ret = string.Empty;

            try
            {
                ret = GetFileNameFromOutlookItem(item);
                if (ret != null && ret != string.Empty)
                {
                    // Example: the subject "Re: offer" has already been cleaned to "Re offer",
                    // giving the path destDir\Re offer.msg.
                    ret = Path.Combine(destDir, Path.GetFileName(ret + ".msg"));
                }
                
                // This runs even when the name is empty; GetUniqueFileName then returns an empty
                // string.
                ret = GetUniqueFileName(ret);
                Util.SystemUtil.User32.AllowSetForegroundWindow("Galbemex Byråstöd", false);
                SaveOutlookItem(item, ret);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Kopiera till Galbemex Byråstöd");
            }

            return ret;
        }

        private static void SaveOutlookItem(object item, string newFileName)
        {
            try
            {
                // Only MailItem objects are written; any other item is ignored without a message.
                var mail = item as MSOL.MailItem;
                if (mail != null)
                {
                    mail.SaveAs(newFileName, MSOL.OlSaveAsType.olMSG);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Kopiera till Galbemex Byråstöd");
            }
        }

        /// <summary>
        /// Appends _1, _2 and so on before the extension until no file with that path exists.
        /// Example: if Re offer.msg and Re offer_1.msg both exist, the result is Re offer_2.msg. On
        /// an exception it shows a message and returns an empty string.
        /// </summary>
        private static string GetUniqueFileName(string newFileName)
        {
            try
            {
                string clean = newFileName;

                string dir = Path.GetDirectoryName(newFileName);
                string bareName = Path.GetFileNameWithoutExtension(newFileName);
                string ext = Path.GetExtension(newFileName);

                int count = 1;
                while (System.IO.File.Exists(clean))
                {
                    clean = string.Format("{0}_{1}{2}", bareName, count, ext);
                    count++;
                    clean = Path.Combine(dir, clean);
                }

                return clean;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Kopiera till Galbemex Byråstöd");
            }

            return string.Empty;
        }

        /// <summary>
        /// Removes each invalid file-name character, including path separators, one match at a
        /// time, then strips leading dots. If nothing remains, the fallback name is returned
        /// instead. Example: ".:." loses ":" to become "..", and losing the dots leaves it empty,
        /// so the fallback is used.
        /// </summary>
        private static string GetValidFileName(string fileName)
        {
            if (fileName == null)
            {
                return "Namnlös";
            }

            char[] inValid = Path.GetInvalidFileNameChars();

            int index = fileName.IndexOfAny(inValid);
            while (index != -1)
            {
                fileName = fileName.Remove(index, 1);
                index = fileName.IndexOfAny(inValid);
            }

            for (; fileName.Length > 0 && fileName[0].Equals('.'); fileName = fileName.Remove(0, 1)) { }

            if (fileName == null || fileName == String.Empty)
            {
                fileName = "Namnlös";
            }

            return fileName;
        }

        /// <summary>
        /// Non-mail items give an empty name, and SaveOutlookItemToFile then saves nothing.
        /// </summary>
        private static string GetFileNameFromOutlookItem(object item)
        {
            var mail = item as MSOL.MailItem;
            if(mail != null)
            {
                return GetValidFileName(mail.Subject);
            }

            return string.Empty;
        }
    }
}
