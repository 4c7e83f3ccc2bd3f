/*
 * Manages lines of trade through a data access object: it lists them with or without inactive
 * entries, looks up an id by name, saves edits and deletions together, inserts single entries and
 * passes on DeleteAllBeforeConvert. Saving and inserting validate first and stop on errors but not
 * on warnings. A successful save resets the saved objects' flags and empties both lists.
 */
using System;
using System.Collections.Generic;

using Util;
using Util.DataTypeExtension;
using Util.Transactions;

using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>
        /// Data access layer LineOfTrade.
        /// </summary>
        public class LineOfTradeDataManager : BLLBase
        {
            ILineOfTradeDataAccess _dataAccess;

            /// <summary>
            /// Chains to the data access constructor first, then records the owning ServerBLL that
            /// Validate and Insert read.
            /// </summary>
            public LineOfTradeDataManager(ServerBLL serverBLL) : this(new LineOfTradeDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL;
            }

            public LineOfTradeDataManager(ILineOfTradeDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Always allows deletion, whatever id is passed.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public ObservableCollectionOfLinesOfTrade GetSelList()
            {
                return GetList(false);
            }

            /// <summary>
            /// Get ObservableCollectionOfLinesOfTrade in a business object collection.
            /// </summary>
            /// <param name="includeInactive">If inactive LineOfTrade should be included.</param>
            /// <returns>A business object ObservableCollectionOfLinesOfTrade collection.</returns>
            public ObservableCollectionOfLinesOfTrade GetBOList(bool includeInactive)
            {
                return GetList(includeInactive);
            }

            public ObservableCollectionOfLinesOfTrade GetList(bool includeInactive)
            {
                return _dataAccess.GetLinesOfTrade(new CommonParams(this), includeInactive);
            }
            public LineOfTrade GetNew()
            {
                return new LineOfTrade { IsNew = true };
            }

            public Guid FindLineOfTradeId(string lineOfTradeName)
            {
                return _dataAccess.GetLineOfTradeIdFromLineOfTradeName(new CommonParams(this), lineOfTradeName);
            }

            public OpStatus UpdateList(List<LineOfTrade> changeList, List<LineOfTrade> deleteList)
            {
                // Make sure there are no errors
                foreach (LineOfTrade lineOfTrade in changeList)
                {
                    // Only changeList entries are validated. The first one with HasError aborts
                    // before any data access call and leaves both lists as they were.
                    if (!lineOfTrade.Validate(ServerBLLObject))
                    {
                        // Errors when Validate 
                        if (lineOfTrade.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel, kan ej spara befattningar:\r\n{0}", lineOfTrade.GetErrorTexts()), string.Empty);
                        // Warnings when Validate 
                    }
                }
                OpStatus status = _dataAccess.SaveLinesOfTrade(new CommonParams(this), changeList, deleteList);
                
                // A failed save returns its own status, with the lists and flags unchanged so the
                // caller can retry.
                if (!status.IsOK)
                    return status;

                deleteList.Clear();
                // Flags are reset while changeList still holds the saved objects. Both lists are
                // then emptied so the same items are not sent again.
                foreach (LineOfTrade lineOfTrade in changeList)
                {
                    lineOfTrade.IsNew = false;
                    lineOfTrade.IsBusinessObjectModified = false;
                }

                changeList.Clear();

                return new OpStatus("Uppgifterna sparade.");
            }

            public OpStatus Insert(LineOfTrade newLineOfTrade, out Guid newUniqueId)
            {
                // Adjusting comes before validation, so the checked values are the ones stored.
                // This method has no try/catch, unlike the post and category inserts, so
                // exceptions reach the caller.
                newLineOfTrade.AdjustBeforeSave(ServerBLLObject);
                if (!newLineOfTrade.Validate(ServerBLLObject))
                {
                    // Errors when Validate 
                    if (newLineOfTrade.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel vid skapa bransch:\r\n{0}", newLineOfTrade.GetErrorTexts()), string.Empty);
                    }
                    // Warnings when Validate 
                }
                // The bureau id is always taken from the session.
                newLineOfTrade.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;

                // A caller-supplied id is kept and only Guid.Empty is replaced, so the out id set
                // below matches the object that was inserted.
                if (newLineOfTrade.LineOfTradeId == Guid.Empty)
                    newLineOfTrade.LineOfTradeId = Guid.NewGuid();

                OpStatus retval = _dataAccess.InsertLineOfTrade(new CommonParams(this), newLineOfTrade);
                // A failed insert resets the out id to Guid.Empty, so the caller never receives
                // the generated id for a row that was not added.
                if (!retval.IsOK)
                {
                    newUniqueId = Guid.Empty;
                    return retval;
                }

                newUniqueId = newLineOfTrade.LineOfTradeId;

                return new OpStatus(newLineOfTrade.LineOfTradeName + " har lagts till i branschregistret.");
            }

            public OpStatus DeleteAllBeforeConvert()
            {
                return _dataAccess.DeleteAllBeforeConvert(new CommonParams(this));
            }
        }
    }
}
