using System;
using System.Data.SqlClient;

using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Common parameters needed in DataAccessLayerBase methods
    /// </summary>
    public class CommonParams
    {
        /// <summary>
        /// Sql connection
        /// </summary>
        public SqlConnection SqlConnection { get; private set; }
        /// <summary>
        /// Database name (catalog), e.g. ServerBureau
        /// </summary>
        public string DatabaseName { get; private set; }
        /// <summary>
        /// Bureau id
        /// </summary>
        public Guid BureauId { get; private set; }
        /// <summary>
        /// The currently logged in program user
        /// </summary>
        public ProgramUser ProgramUser { get; private set; }

        /// <summary>
        /// Keeps track of calling data manager
        /// </summary>
        public BLLBase DataManager { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataManager"></param>
        public CommonParams(BLLBase dataManager)
        {
            // DataManager is set only by this constructor; the other two leave it null.
            DataManager = dataManager;
            // Without a server object or session data, everything other than DataManager keeps its
            // default: a null connection and Guid.Empty.
            if (dataManager.ServerBLLObject != null && dataManager.ServerBLLObject.SessionData != null)
            {
                SqlConnection = dataManager.ServerBLLObject.SessionData.SqlConnection;
                DatabaseName = dataManager.ServerBLLObject.SessionData.DatabaseName;
                // With no bureau in the session, BureauId stays Guid.Empty, which bureau-scoped
                // queries then match against.
                if (dataManager.ServerBLLObject.SessionData.Bureau != null)
                {
                    BureauId = dataManager.ServerBLLObject.SessionData.Bureau.BureauId;
                }
                ProgramUser = dataManager.ServerBLLObject.SessionData.ProgramUser;
            }
        }
        /// <summary>
        /// Constructor. BureauId is passed in as a parameter.
        /// </summary>
        /// <param name="dataManager"></param>
        /// <param name="bureauId"></param>
        public CommonParams(BLLBase dataManager, Guid bureauId)
        {
            // The explicit bureauId is applied only when session data exists; otherwise it stays
            // Guid.Empty.
            if (dataManager.ServerBLLObject != null && dataManager.ServerBLLObject.SessionData != null)
            {
                SqlConnection = dataManager.ServerBLLObject.SessionData.SqlConnection;
                DatabaseName = dataManager.ServerBLLObject.SessionData.DatabaseName;
                BureauId = bureauId;
                ProgramUser = dataManager.ServerBLLObject.SessionData.ProgramUser;
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <param name="databaseName"></param>
        /// <param name="bureauId"></param>
        /// <param name="programUser"></param>
        public CommonParams(SqlConnection sqlConnection, string databaseName, Guid bureauId, ProgramUser programUser)
        {
            // This constructor does not need a data manager, so it can be used outside a session.
            SqlConnection = sqlConnection;
            DatabaseName = databaseName;
            BureauId = bureauId;
            ProgramUser = programUser;
        }
    }
}
