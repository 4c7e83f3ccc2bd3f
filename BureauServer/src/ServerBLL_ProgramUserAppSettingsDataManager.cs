/*
 * Loads and saves the current session user's setting rows into a ProgramUserAppSettings object.
 * Load reads every row for the session's ProgramUserId. Labels that the settings object claims go
 * into SettingsDictionary; every other label is written by reflection to the public property of
 * that name. IsDuringLoad is raised for the load and lowered again on both success and failure.
 * Both constructor paths set _dataAccess, but only the ServerBLL one sets ServerBLLObject, which
 * every data method reads to find the session user.
 */
using System;
using System.Reflection;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public class ProgramUserAppSettingsDataManager : BLLBase
        {
            private IProgramUser_DBInfoDataAccess _dataAccess;

            /// <summary>
            /// Chains to the other constructor first, so the default data access object exists
            /// before serverBLL is checked for null.
            /// </summary>
            public ProgramUserAppSettingsDataManager(ServerBLL serverBLL)
                : this(new ProgramUser_DBInfoDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                ServerBLLObject = serverBLL;
            }

            public ProgramUserAppSettingsDataManager(IProgramUser_DBInfoDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }

            public bool Load(ProgramUserAppSettings programUserAppSettings)
            {
                try
                {
                    programUserAppSettings.IsDuringLoad = true;

                    foreach (ProgramUser_DBInfo entity in
                        _dataAccess.GetProgramUser_DBInfos(new CommonParams(this), ServerBLLObject.SessionData.ProgramUser.ProgramUserId))
                    {
                        if (programUserAppSettings.IsSettingForDictionary(entity.Label))
                        {
                            try
                            {
                                // Add throws on a duplicate label. That error is alerted and
                                // skipped, so the first value stays and the rest of the load
                                // continues.
                                programUserAppSettings.SettingsDictionary.Add(entity.Label, entity.Value);
                            }
                            catch (Exception ex)
                            {
                                Util.Diagnostics.Debug.ExceptionAlert(ex);
                            }
                        }
                        else
                        {
                            // Labels with no matching public property are ignored. The value is
                            // always a string, so a property of another type makes SetValue throw,
                            // which ends the load and returns false.
                            AssignPropertyFromLabel(programUserAppSettings, entity.Label, entity.Value);
                        }
                    }
                    programUserAppSettings.IsDuringLoad = false;
                    return true;
                }
                catch (Exception ex)
                {
                    // The flag is reset before the exception is handled, so the settings object
                    // does not stay in load mode.
                    programUserAppSettings.IsDuringLoad = false;
                    ServerBLL.HandleConnectionException(ex);
                    return false;
                }
            }

            private void AssignPropertyFromLabel(object destObject, string propertyName, string value)
            {
                try
                {
                    PropertyInfo destinationProperty;
                    destinationProperty = destObject.GetType().GetProperty(propertyName);
                    if (destinationProperty != null)
                    {
                        destinationProperty.SetValue(destObject, value, null);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            internal void SaveChangedSetting(string propName, object value)
            {
                // Stores one setting for the session user, passing the value as given.
                _dataAccess.InsertSetting(
                    new CommonParams(this), ServerBLLObject.SessionData.ProgramUser.ProgramUserId, propName, value);
            }

            internal void DeleteDataGridSetting(string propName)
            {
                _dataAccess.DeleteSetting(
                    new CommonParams(this), ServerBLLObject.SessionData.ProgramUser.ProgramUserId, propName);
            }
        } // Klass ProgramUserAppSettingsDataManager
    } // Sluter klass ServerBLL
} // Sluter namnrymd BureauServer
