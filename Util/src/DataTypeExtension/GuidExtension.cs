/*
 * Formats a Guid as a SQL CONVERT-to-uniqueidentifier expression around its quoted string form.
 */
using System;

namespace Util.DataTypeExtension
{
    public static class GuidExtension
    {
        public static string ToStringSQL(this Guid guidObject)
        {
            return string.Format("CONVERT(uniqueidentifier,'{0}')", guidObject.ToString());
        }
    }
}
