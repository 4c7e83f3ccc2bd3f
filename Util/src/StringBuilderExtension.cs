using System.Text;

namespace Util
{
    public static class StringBuilderExtension
    {
        /// <summary>
        /// Writes the separator only between entries, never before the first, e.g. "a", "b" give "a\tb".
        /// </summary>
        public static void StrAppendWithSep(this StringBuilder str, char separator, string appendString)
        {
            if (str.Length > 0)
                str.Append(separator);
            str.Append(appendString);
        }
    }
}
