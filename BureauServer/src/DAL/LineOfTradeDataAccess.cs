/*
 * Reads and writes the LinesOfTrade table, with both reads limited to the bureau in commonParams.
 * Lists may include inactive rows or not, a name can be resolved to an id, and inserts, list saves
 * and a full table wipe are forwarded to the DataAccessBase helpers. Every method passes failures
 * to HandleDataAccessException and rethrows them.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace BureauServer.DAL
{
    public class LineOfTradeDataAccess : DataAccessBase, ILineOfTradeDataAccess
    {
        #region ILineOfTradeDataAccess Members

        public ObservableCollectionOfLinesOfTrade GetLinesOfTrade(CommonParams commonParams, bool includeInactive)
        {
            try
            {
                ObservableCollectionOfLinesOfTrade linesOfTrade = new ObservableCollectionOfLinesOfTrade();
                string sql =
                    "SELECT * FROM LinesOfTrade \n" +
                    "WHERE BureauId = {0} \n".Args(commonParams.BureauId.ToStringSQL());
                // Inactive rows are filtered out only when includeInactive is false; the clause
                // sits between the bureau filter and ORDER BY, giving for example WHERE BureauId =
                // ... AND Active = 1 ORDER BY LineOfTradeName.
                if (!includeInactive)
                    sql += " AND Active = 1 \n";
                sql += " ORDER BY LineOfTradeName \n";

                // Each row becomes a new LineOfTrade appended to the collection, so its order
                // follows the sort by name.
                GetDataRows(commonParams.SqlConnection, "LinesOfTrade", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        // No need to set capacity, the list is based on ObservableCollection<>. (observable collections does not support AddRange(...))
                    },
                    delegate(string table)
                    {
                        LineOfTrade lot = new LineOfTrade();
                        linesOfTrade.Add(lot);
                        return lot;
                    });

                return linesOfTrade;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        /// <summary>
        /// Looks up by name within the bureau of commonParams. Empty is returned when nothing matches, and when
        /// several rows match the one GetDataRow returns is used.
        /// </summary>
        public Guid GetLineOfTradeIdFromLineOfTradeName(CommonParams commonParams, string lineOfTradeName)
        {
            try
            {
                string sql =
                    "SELECT * FROM LinesOfTrade \n" +
                    "WHERE LineOfTradeName = {0} \n".Args(lineOfTradeName.ToStringSQL()) +
                    " AND BureauId = {0} \n".Args(commonParams.BureauId.ToStringSQL());

                object lineOfTrade = new LineOfTrade();
                if (!GetDataRow(commonParams.SqlConnection, "LinesOfTrade", sql, ref lineOfTrade))
                    return Guid.Empty;
                // On a match the id is read from the object GetDataRow filled through the ref
                // parameter.
                return (lineOfTrade as LineOfTrade).LineOfTradeId;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public OpStatus InsertLineOfTrade(CommonParams commonParams, LineOfTrade newLineOfTrade)
        {
            try
            {
                // The status comes straight from InsertRecord, with no message of its own.
                return InsertRecord(commonParams.SqlConnection, "LinesOfTrade", newLineOfTrade);
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public OpStatus SaveLinesOfTrade(CommonParams commonParams, List<LineOfTrade> changeList, List<LineOfTrade> deleteList)
        {
            try
            {
                // The delegate treats two items as equal when their LineOfTradeName values match
                // under string.Equals, an ordinal, case-sensitive comparison, so Retail and retail
                // count as different.
                return SaveList<LineOfTrade>(commonParams.SqlConnection, commonParams.BureauId, "LinesOfTrade", "LineOfTradeId",
                    delegate(BusinessObject o1, BusinessObject o2)
                    {
                        return ((LineOfTrade)o1).LineOfTradeName.Equals(((LineOfTrade)o2).LineOfTradeName);
                    },
                    changeList, deleteList);
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public OpStatus DeleteAllBeforeConvert(CommonParams commonParams)
        {
            try
            {
                // Empties LinesOfTrade for every bureau, not only the one in commonParams; the
                // affected count is ignored and the message is fixed.
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, "DELETE LinesOfTrade");
                return new OpStatus("Tabellen LinesOfTrade är tömd.");
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        #endregion
    }
}
