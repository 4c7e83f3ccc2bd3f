/*
 * Turns user field definitions into SQL select and LEFT JOIN fragments that return each requested
 * user field as a type-tagged string, and decodes such strings into display text.
 * BuildFieldAndJoinSQL prefixes each value with 's:', 'd:', 'a:' or 'n:' according to the
 * definition type. GetUserFieldDisplayString reads that one-letter tag to choose how to format the
 * rest. Values without the tag are passed through as they are.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class UserFieldDataManager : BLLBase
        {
            /// <summary>
            /// Builds a string of SQL select fields "SomeTable.Field1 as UserField1, SomeTable.Field2 as UserField2..."
            /// and a string of SQL join fields "LEFT JOIN UserFields as UF1 ON UF1.xxx=key1.xxx AND UF1.UserFieldDefinitionId = '{some guid1}...".
            /// UserFields.UserFieldDefinitionId may not be equal to the supplied guid -> can be displayed as null.
            /// </summary>
            /// <param name="userFieldDefinitions">A list of UserFieldDefinition</param>
            /// <param name="userFields">A list of user field names.</param>
            /// <param name="foreignKeyTablePrefix">The table that holds the foreign key to connect to userFields</param>
            /// <param name="foreignKeyIdColumnName">The column name in the keyTableName</param>
            internal static void BuildFieldAndJoinSQL(List<UserFieldDefinition> userFieldDefinitions, List<string> userFields, string userFieldsTableName, 
            string foreignKeyTablePrefix, string foreignKeyIdColumnName, out string userFieldsFields, out string userFieldsJoins)
            {
                // Starts as a single space, so with null userFields the select part is " " and the
                // join part is empty.
                userFieldsFields = " ";
                userFieldsJoins = string.Empty;

                // ufCount grows only on a match, so the UF and UserField numbers run 0, 1, 2 over
                // matched fields. An unmatched name uses no number, and two definitions matching
                // the same name get two aliases.
                int ufCount = 0;
                if (userFields != null)
                {
                    foreach (string ufName in userFields)
                    {
                        foreach (UserFieldDefinition ufDef in userFieldDefinitions)
                        {
                            if (ufName.StrEq(ufDef.Name))
                            {
                                string strUF = string.Empty;
                                switch (ufDef.Type)
                                {
                                    case UserFieldDefinition.DataTypeEnum.Alternative:
                                    case UserFieldDefinition.DataTypeEnum.Text:
                                    // Text, Alternative and any unlisted type are read from
                                    // ValueText with an 's:' tag.
                                    default:
                                        strUF = $"'s:'+UF{ufCount.ToString()}.ValueText";
                                        break;
                                    case UserFieldDefinition.DataTypeEnum.Date:
                                        // Tested on TIMESTAMPDIFF(MINUTE, convert(datetime, @sortdate, 126), UF{0}.ValueDate)
                                        strUF = $"'d:'+CONVERT(varchar, UF{ufCount.ToString()}.ValueDate, 126)";
                                        break;
                                    case UserFieldDefinition.DataTypeEnum.Amount:
                                        strUF = $"'a:'+CONVERT(varchar, UF{ufCount.ToString()}.ValueAmount)";
                                        break;
                                    case UserFieldDefinition.DataTypeEnum.Number:
                                        strUF = $"'n:'+CONVERT(varchar, UF{ufCount.ToString()}.ValueNumeric)";
                                        break;
                                }
                                // Example: an Amount field matched first yields
                                // "'a:'+CONVERT(varchar, UF0.ValueAmount) as UserField0" and a
                                // LEFT JOIN aliased UF0 on the key column and that definition's
                                // id; under SQL Server's default null concatenation, an unmatched
                                // join leaves the column NULL.
                                userFieldsFields =
                                    userFieldsFields.AppendToResult(
                                        $"{strUF} as UserField{ufCount.ToString()} \n"
                                        , ", ");
                                userFieldsJoins += $" LEFT JOIN {userFieldsTableName} AS UF{ufCount.ToString()} ON UF{ufCount.ToString()}.{foreignKeyIdColumnName} = {foreignKeyTablePrefix}.{foreignKeyIdColumnName} AND UF{ufCount.ToString()}.UserFieldDefinitionId = {ufDef.UserFieldDefinitionId.ToStringSQL()} \n";
                                ufCount++;
                            }
                        }
                    }
                }
            }

            internal static string GetUserFieldDisplayString(string codedValue)
            {
                // Null or empty input, such as a NULL column from an unmatched LEFT JOIN, gives an
                // empty string.
                if (codedValue == null || codedValue.IsEmpty())
                {
                    return string.Empty;
                }
                // Only a string whose second character is ':' is treated as tagged; anything else,
                // such as a one-character value or "ab:c", is returned whole.
                if (codedValue.Length < 2 || codedValue[1] != ':')
                {
                    // This is data from an earlier service version
                    return codedValue;
                }
                string valueText = codedValue.Substring(2);
                // Example: "a:12.50" parses with the invariant culture as 12.50 and goes to
                // UserField.GetAmountDisplayValue; "s:abc" has no case here and returns "abc".
                switch (codedValue[0])
                {
                    case 'a': // Amount
                        if (decimal.TryParse(valueText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal amountValue))
                        {
                            return UserField.GetAmountDisplayValue(amountValue);
                        }
                        // A value that fails to parse falls through the switch and is returned as
                        // the text after the tag.
                        break;
                    case 'd': // Date
                        DateTime? dateTimeValue = null;
                        // 'd' values are produced by CONVERT style 126, so they are parsed as ISO
                        // date text.
                        if (!valueText.IsEmpty() && valueText.TryParseDateTimeISO(ref dateTimeValue))
                        {
                            return UserField.GetDateDisplayValue(dateTimeValue);
                        }
                        break;
                    case 'n': // Number
                        if (decimal.TryParse(valueText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal numberValue))
                        {
                            return UserField.GetNumberDisplayValue(numberValue);
                        }
                        break;
                }
                return valueText;
            }
        }
    }
}
