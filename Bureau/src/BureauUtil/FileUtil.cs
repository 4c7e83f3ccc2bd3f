/*
 * Reads key=value lines from an ini-style file, including one at a fixed path under the user's
 * roaming application data folder, appends a conversion marker to an ini file there, and finds a
 * file name that does not yet exist. Each method catches its own exceptions, reports them through
 * Debug.ExceptionAlert and returns a neutral result instead of throwing.
 */
using System;
using System.IO;
using System.Text;

namespace Bureau.BureauUtil
{
    public class FileUtil
    {
        static public bool GetOldIniFileInfo(string label, out string value)
        {
            bool ret = false;
            value = string.Empty;

            try
            {
                ret = GetIniFileValue(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BRANELIA\Galbemex Klient\GalbemexKlient.ini"), label, out value);
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
            }

            return ret;
        }

        /// <summary>
        /// Takes the first line starting with label followed by "=", case-sensitively, and sets
        /// value to that line with the label= text removed. Returns false with an empty value when
        /// the file is missing or no line matches.
        /// </summary>
        static public bool GetIniFileValue(string iniFile, string label, out string value)
        {
            bool ret = false;
            value = string.Empty;

            label += "=";

            try
            {
                if (File.Exists(iniFile))
                {
                    using (StreamReader reader = new StreamReader(iniFile, Encoding.Default))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith(label))
                            {
                                value = line.Replace(label, string.Empty);
                                ret = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
            }

            return ret;
        }

        static public void WriteToOldIniFile()
        {
            try
            {
                string path1 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SPCS\Galbemex Klient\GalbemexKlient.ini";

                if (File.Exists(path1))
                {
                    StreamWriter stream = new StreamWriter(path1, true);
                    // The marker is appended at the end of the file with no line break written
                    // before or after it, dated in the current culture's short date format.
                    stream.Write("ConvertedToBureau=" + DateTime.Today.ToShortDateString());
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
            }
        }

        /// <summary>
        /// Look for existing files and creates new name if the file already exists, by adding _2 and so on.
        /// </summary>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        static public string GetUniqueFileName(string newFileName)
        {
            try
            {
                string tmpFilePath = newFileName;

                string catalogPath = Path.GetDirectoryName(newFileName);
                string pureFileName = Path.GetFileNameWithoutExtension(newFileName);
                string extention = Path.GetExtension(newFileName);
                int copyCounter = 1;
                // Tries name_1, name_2 and so on in the same folder until a path is free, e.g.
                // with a.txt and a_1.txt present the result is a_2.txt; a path that does not exist
                // comes back unchanged. On an exception the result is an empty string.
                while (File.Exists(tmpFilePath))
                {
                    string tmpFileName = string.Format("{0}_{1}{2}", pureFileName, copyCounter, extention);
                    copyCounter++;
                    tmpFilePath = Path.Combine(catalogPath, tmpFileName);
                }

                return tmpFilePath;
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
            }

            return string.Empty;
        }

    }
}
