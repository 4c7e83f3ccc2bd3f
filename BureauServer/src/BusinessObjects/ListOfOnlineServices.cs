/*
 * A plain generic list of OnlineService items, with none of the untyped business-object access.
 */
using System.Collections.Generic;

namespace BureauServer.BusinessObjects
{
    public class ListOfOnlineServices : List<OnlineService>
    {
    }
}
