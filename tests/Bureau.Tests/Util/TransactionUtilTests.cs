using System.Data.SqlClient;
using System.Transactions;
using Util.Transactions;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    public class TransactionUtilTests
    {
        // How the DAL nests its saves: a customer update runs SaveList inside its own scope, and a
        // failed step left uncompleted rolls back the whole save.
        [Fact]
        public void AnInnerScopeLeftUncompletedRollsBackTheOuter()
        {
            SqlConnection connection = new SqlConnection("Data Source=test");
            TransactionStatus status = TransactionStatus.Active;

            Assert.Throws<TransactionAbortedException>(() =>
            {
                using (TransactionScope outer = TransactionUtil.CreateSQLTransaction(connection))
                {
                    Transaction.Current.TransactionCompleted += (s, e) => status = e.Transaction.TransactionInformation.Status;
                    using (TransactionUtil.CreateSQLTransaction(connection))
                    {
                        // a failed step returns without Complete
                    }
                    outer.Complete();
                }
            });
            Assert.Equal(TransactionStatus.Aborted, status);
        }

        [Fact]
        public void NoConnectionGivesNoScope()
        {
            Assert.Null(TransactionUtil.CreateSQLTransaction(null));
        }
    }
}
