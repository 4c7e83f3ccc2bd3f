/*
 * Builds BaseIssue objects for the product. Each listed IssueType maps to a fixed severity and to
 * localized title, description and solution strings. Every issue also gets the product id, a
 * numeric id from the enum value, the caller's occurrence code and optional detail lines. The
 * issue is logged at a level chosen by its severity and then returned; callers add it to the
 * shared results list themselves.
 */
using System.Collections.Generic;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Addon.Bureau
{
    public static class IssueFactory
    {
        /// <summary>
        /// Create an Issue of the given type without details.
        /// </summary>
        /// <param name="issueType">One of the IssueType values</param>
        /// <param name="occurenceCode">Which instance of the Issue, this is the subId int.SubIDs[0]</param>
        /// <returns></returns>
        public static BaseIssue CreateIssue(IssueType issueType, int occurenceCode)
        {
            // Delegates with null details, so DetailsList is left unchanged for these issues.
            return CreateIssue(issueType, occurenceCode, null);
        }

        /// <summary>
        /// Create an Issue of the given type with optional details.
        /// </summary>
        /// <param name="issueType">One of the IssueType values</param>
        /// <param name="occurenceCode">Which instance of the Issue, this is the subId int.SubIDs[0]</param>
        /// <returns></returns>
        public static BaseIssue CreateIssue(IssueType issueType, int occurenceCode, List<string> details)
        {
            BaseIssue issue = new BaseIssue();
            // ProductId is set before the switch, so every issue carries it whatever its type.
            issue.ProductId = IssueProductId.BUREAU_ID;

            // A type without a case here keeps the BaseIssue defaults for severity and texts, but
            // still gets its Id, sub-id and log entry below.
            switch (issueType)
            {
                case IssueType.MissingKeyOrFile:
                    // MissingKeyOrFile, like most types here, is Critical, so it is logged as an
                    // error.
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.MissingKeyOrFile_title1;
                    issue.Description = Issues.MissingKeyOrFile_description1;
                    issue.Solution = Issues.MissingKeyOrFile_solution1;
                    break;

                case IssueType.UnexplainedError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.UnexplainedError_title3;
                    issue.Description = Issues.UnexplainedError_description3;
                    issue.Solution = Issues.UnexplainedError_solution3;
                    break;

                case IssueType.ConfigFileWriteError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.ConfigFileWriteError_title6;
                    issue.Description = Issues.ConfigFileWriteError_description6;
                    issue.Solution = Issues.ConfigFileWriteError_solution6;
                    break;

                case IssueType.ConfigFileClientInstallWriteError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.ConfigFileClientInstallWriteError_title7;
                    issue.Description = Issues.ConfigFileClientInstallWriteError_description7;
                    issue.Solution = Issues.ConfigFileClientInstallWriteError_solution7;
                    break;

                case IssueType.FileSystemError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.title10;
                    issue.Description = Issues.description10;
                    issue.Solution = Issues.solution10;
                    break;

                case IssueType.UnspecifiedWarning:
                    // UnspecifiedWarning is the only type mapped to Warning severity.
                    issue.Severity = IssueSeverity.Warning;
                    issue.Title = Issues.title35;
                    issue.Description = Issues.description35;
                    issue.Solution = Issues.solution35;
                    break;

                case IssueType.ClientShareNotCreatedWarning:
                    // This type is a Recommendation, not an error, and it falls to the warning log
                    // level below.
                    issue.Severity = IssueSeverity.Recommendation;
                    issue.Title = Issues.title36;
                    issue.Description = Issues.description36;
                    issue.Solution = Issues.solution36;
                    break;

                case IssueType.BaseDataShareNotCreatedError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.title48;
                    issue.Description = Issues.description48;
                    issue.Solution = Issues.solution48;
                    break;

                case IssueType.ConfigFileOtherError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.ConfigFileOtherError_title49;
                    issue.Description = Issues.ConfigFileOtherError_description49;
                    issue.Solution = Issues.ConfigFileOtherError_solution49;
                    break;

                case IssueType.WarningMovedSqlDataRoot:
                    // Recommendation severity, so the moved-folder notice raised by the install
                    // task is logged as a warning, not as an error.
                    issue.Severity = IssueSeverity.Recommendation;
                    issue.Title = Issues.WarningMovedSqlDataRoot_title50;
                    issue.Description = Issues.WarningMovedSqlDataRoot_description50;
                    issue.Solution = Issues.WarningMovedSqlDataRoot_solution50;
                    break;

                case IssueType.NotYetImplemented:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.NotYetImplemented_title51;
                    issue.Description = Issues.NotYetImplemented_description51;
                    issue.Solution = Issues.NotYetImplemented_solution51;
                    break;

                case IssueType.PendingRebootError:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.PendingRebootError_title60;
                    issue.Description = Issues.PendingRebootError_description60;
                    issue.Solution = Issues.PendingRebootError_solution60;
                    break;

                case IssueType.InvalidInstanceName:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.InvalidInstanceName_title65;
                    issue.Description = Issues.InvalidInstanceName_description65;
                    issue.Solution = Issues.InvalidInstanceName_solution65;
                    break;

                case IssueType.UserNameEqualsMachineName:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.UserNameEqualsMachineName_title75;
                    issue.Description = Issues.UserNameEqualsMachineName_description75;
                    issue.Solution = Issues.UserNameEqualsMachineName_solution75;
                    break;

                case IssueType.InvalidSqlServerVersion:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.InvalidSqlServerVersion_title77;
                    issue.Description = Issues.InvalidSqlServerVersion_description77;
                    issue.Solution = Issues.InvalidSqlServerVersion_solution77;
                    break;

                case IssueType.InvalidSqlServerEdition:
                    issue.Severity = IssueSeverity.Critical;
                    issue.Title = Issues.InvalidSqlServerEdition_title78;
                    issue.Description = Issues.InvalidSqlServerEdition_description78;
                    issue.Solution = Issues.InvalidSqlServerEdition_solution78;
                    break;

                case IssueType.DatabaseFilesMoved:
                    // DatabaseFilesMoved and the next case are Success issues, so they are logged
                    // at info level.
                    issue.Severity = IssueSeverity.Success;
                    issue.Title = Issues.DatabaseFilesMoved_title79;
                    issue.Description = Issues.DatabaseFilesMoved_description79;
                    issue.Solution = Issues.DatabaseFilesMoved_solution79;
                    break;

                case IssueType.DataCollectionDisapproved:
                    issue.Severity = IssueSeverity.Success;
                    issue.Title = Issues.DataCollectionDisapproved_title121;
                    issue.Description = Issues.DataCollectionDisapproved_description121;
                    issue.Solution = Issues.DataCollectionDisapproved_solution121;
                    break;
            }

            // Id is the enum's underlying integer, so changing IssueType values changes the ids
            // reported for issues.
            issue.Id = System.Convert.ToInt32(issueType);
            // The occurrence code is appended to SubIDs, which keeps one type raised from
            // different places apart, e.g. UnexplainedError with codes 2 and 14 in the install
            // task.
            issue.SubIDs.Add(occurenceCode);

            // Null details skip this step, and an empty list adds nothing either.
            if (details != null)
            {
                issue.DetailsList.AddRange(details);
            }

            // Critical is logged as an error, Success and Info as info. Any other severity,
            // including Warning, Recommendation or a default kept by an unmapped type, is logged
            // as a warning.
            switch (issue.Severity)
            {
                case IssueSeverity.Critical:
                    Logger.LogError("Issue {0} created.", issue.GetIdText());
                    break;
                case IssueSeverity.Success:
                case IssueSeverity.Info:
                    Logger.LogInfo("Issue {0} created.", issue.GetIdText());
                    break;
                default:
                    Logger.LogWarning("Issue {0} created.", issue.GetIdText());
                    break;
            }
            return issue;
        }
    }
}
