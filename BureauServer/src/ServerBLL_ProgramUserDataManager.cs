using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>
        /// Denna klass hanterar Datahämtning relaterad till ProgramUser från SQLDatabasen.
        /// </summary>
        public partial class ProgramUserDataManager : BLLBase
        {
            private IProgramUserDataAccess _dataAccess;

            public ProgramUserDataManager(ServerBLL serverBLL)
                : this(new ProgramUserDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                ServerBLLObject = serverBLL;
            }

            public ProgramUserDataManager(IProgramUserDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Hämtar alla Arbetskamrater förutom ev. inkluderade och inaktiva Arbetskamrater
            /// </summary>
            /// <returns>Alla angivna Arbetskamrater i en ListOfProgramUsers</returns>
            public ListOfProgramUsers GetSelBOList()
            {
                return GetBOList(false);
            }

            /// <summary>
            /// A key produced by keySelector more than once keeps only the first user; later
            /// duplicates throw on Add and are only alerted and skipped.
            /// </summary>
            public SortedList<string, ProgramUser> GetSortedList(bool includeInactive, Func<ProgramUser, string> keySelector)
            {
                SortedList<string, ProgramUser> sortedList = new SortedList<string, ProgramUser>();
                foreach (ProgramUser programUser in GetBOList(includeInactive))
                {
                    try
                    {
                        sortedList.Add(keySelector.Invoke(programUser), programUser);
                    }
                    catch (Exception ex)
                    {
                        Util.Diagnostics.Debug.ExceptionAlert(ex);
                    }
                }
                return sortedList;
            }

            /// <summary>
            /// Returnerar true om arbetskamrater finns i Bureau
            /// </summary>
            /// <param name="bureauId">Id för byrån</param>
            public bool HasProgramUsers(Guid bureauId)
            {
                try
                {
                    // Kolla ej mot BureauId om det finns en SessionData.
                    if (ServerBLLObject.SessionData.Bureau == null)
                    {
                        return _dataAccess.ProgramUsersExists(new CommonParams(this, bureauId));
                    }
                    else
                    {
                        return _dataAccess.ProgramUsersExists(new CommonParams(this));
                    }
                }
                catch (Exception ex)
                {
                    ServerBLL.HandleConnectionException(ex);
                }
                // On a connection error the method answers true, as if users existed.
                return true;
            }

            /// <summary>
            /// Hämtar alla Arbetskamrater förutom ev. inkluderade och inaktiva Arbetskamrater
            /// </summary>
            /// <param name="includeInactive">true om även inaktiva Arbetskamrater ska inkluderas i listan</param>
            /// <returns>Alla angivna Arbetskamrater i en ListOfProgramUsers</returns>
            public ListOfProgramUsers GetBOList(bool includeInactive)
            {
                new Util.Diagnostics.Timer();
                // Guid.Empty requests all users rather than a single one.
                return _dataAccess.GetProgramUsersOrProgramUser(new CommonParams(this), Guid.Empty, includeInactive);
            }

            /// <summary>
            /// Uppdaterar angiven entry i Businessobject-listan med data från databasen
            /// </summary>
            /// <param name="programUsers">Businessobject-lista som ska uppdateras.</param>
            /// <param name="index">Entry som ska uppdateras i listan.</param>
            public void UpdateBusinessObjectListEntry(ListOfProgramUsers programUsers, int index)
            {
                Guid programUserId = programUsers[index].ProgramUserId;
                // Inactive users are included so that a user who has just been deactivated is
                // still refreshed.
                bool includeInactive = true;
                ListOfProgramUsers tempUPU = _dataAccess.GetProgramUsersOrProgramUser(new CommonParams(this), programUserId, includeInactive);
                // If the user is no longer returned, the old entry is left as it is.
                if (tempUPU.Count > 0)
                {
                    programUsers[index] = tempUPU[0];
                }
            }

            public ListOfProgramUsers GetProgramUsersByBureauId(Guid bureauId, bool includeInactive)
            {
                return _dataAccess.GetProgramUsersOrProgramUser(new CommonParams(this, bureauId), Guid.Empty, includeInactive);
            }

            /// <summary>
            /// Skapar en ny ProgramUser
            /// </summary>
            /// <returns>En ny ProgramUser</returns>
            public ProgramUser GetNew()
            {
                return new ProgramUser()
                {
                    IsNew = true
                };
            }

            /// <summary>
            /// Metoden används vid sortering av Customers för lagret.
            /// </summary>
            private static int CompareProgramUserCustomerRolesByCompanyName(
                BureauServer.BusinessObjects.ProgramUser.ProgramUserCustomerRoles o1, BureauServer.BusinessObjects.ProgramUser.ProgramUserCustomerRoles o2)
            {
                // Null sorts before any non-null value, and two nulls are equal; names are
                // compared first, then CustomerNo as the tie breaker.
                if (o1 == null)
                {
                    if (o2 == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (o2 == null)
                    {
                        return 1;
                    }
                }
                int result;

                result = o1.CustomerDisplayName.CompareTo(o2.CustomerDisplayName);
                if (result != 0)
                {
                    return result;
                }
                else return o1.CustomerNo.CompareTo(o2.CustomerNo);

            }

            public ProgramUser Get(Guid id)
            {
                new Util.Diagnostics.Timer();
                return _dataAccess.GetProgramUserAndPost(new CommonParams(this), id);
            }

        } // Klass ProgramUserDataManager.
    } // Sluter klass ServerBLL
} // Sluter namnrymd BureauServer
