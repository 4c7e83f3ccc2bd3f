using static BureauServer.BusinessObjects.ProgramUser;
using System.Collections.Generic;
using WPFUtil.PLRecalcableSupport;

namespace Bureau
{
    /// <summary>
    /// The host contract for work-item controls: a recalculation helper, the program user's
    /// customer roles, and whether data-grid check marks are required.
    /// </summary>
    interface IProgramUserWorkItemsUserControlContainer
    {
        PLRecalcableHelper PLRecalcableHelper { get; }
        List<ProgramUserCustomerRoles> ProgramUserRoles { get; }
        bool IsDataGridCheckMarkRequired { get; }
    }
}
