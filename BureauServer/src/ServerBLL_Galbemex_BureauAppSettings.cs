/*
 * Loads bureau-wide settings, stored as label/value rows, into a Galbemex_BureauAppSettings object
 * by reflection, and writes single changed settings back. It also passes task-notice dirty-flag
 * and latest-update-date requests to the data access layer. Each call builds a new CommonParams
 * from this manager and hands it to the IGalbemex_Bureau_DBInfoDataAccess held in _dataAccess.
 * SaveChangedSetting stores booleans as "1" or an empty string, and the loader reads "1" or "true"
 * back as true, so the two stay compatible.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Reflection;

using BureauServer.DAL;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public class Galbemex_BureauAppSettingsDataManager : BLLBase
        {
            private IGalbemex_Bureau_DBInfoDataAccess _dataAccess;

            /// <summary>
            /// Chains to the data-access constructor with a new MiriVia_DBInfoDataAccess, so that
            /// instance exists before serverBLL is checked; only this overload assigns
            /// ServerBLLObject.
            /// </summary>
            public Galbemex_BureauAppSettingsDataManager(ServerBLL serverBLL)
                : this(new MiriVia_DBInfoDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                ServerBLLObject = serverBLL;
            }
            /// <summary>
            /// Lets a caller supply its own IGalbemex_Bureau_DBInfoDataAccess; a null one is
            /// rejected before _dataAccess is set.
            /// </summary>
            public Galbemex_BureauAppSettingsDataManager(IGalbemex_Bureau_DBInfoDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }

            internal bool Load(Galbemex_BureauAppSettings galbemex_BureauAppSettings)
            {
                try
                {
                    // IsDuringLoad stays true while properties are assigned and is reset on both
                    // the success path and the exception path.
                    galbemex_BureauAppSettings.IsDuringLoad = true;
                    List<MiriVia_DBInfo> dbInfoList = _dataAccess.GetGalbemex_Bureau_DBInfos(new CommonParams(this));

                    foreach (MiriVia_DBInfo dbInfo in dbInfoList)
                    {
                        // Each row's Label names a property on the settings object;
                        // AssignPropertyFromLabel skips rows whose label matches no property.
                        AssignPropertyFromLabel(galbemex_BureauAppSettings, dbInfo.Label, dbInfo.Value);
                    }
                    galbemex_BureauAppSettings.IsDuringLoad = false;
                    return true;
                }
                catch (Exception e)
                {
                    galbemex_BureauAppSettings.IsDuringLoad = false;
                    // Any exception from reading rows or from setting a property ends the load
                    // here, and the caller gets false.
                    HandleConnectionException(e);
                    return false;
                }
            }

            private void AssignPropertyFromLabel(object destObject, string propertyName, string value)
            {
                //Reflection, try to assign the value corresponding to the supplied label part 
                //to the corresponding property.

                try
                {
                    PropertyInfo propInfo = destObject.GetType().GetProperty(propertyName);
                    if (propInfo != null)
                    {
                        if (propInfo.PropertyType.Equals(typeof(bool)))
                        {
                            // A bool property becomes true only for "1" or "true" and false for
                            // anything else, including the empty string that SaveChangedSetting
                            // writes for false.
                            propInfo.SetValue(destObject, value.StrEq("1") || value.StrEq("true"), null);
                        }
                        else
                        {
                            // Every non-bool property receives the raw string, so SetValue throws
                            // for a property of another type, and the exception is rethrown to
                            // Load.
                            propInfo.SetValue(destObject, value, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(e);
                    throw e;
                }
            }

            internal void SaveChangedSetting(string propName, object value)
            {
                if (value is bool)
                {
                    // Stored as "1" or an empty string, the two values AssignPropertyFromLabel
                    // reads back as true and false.
                    value = ((bool)value ? "1" : string.Empty);
                }
                _dataAccess.InsertSetting(new CommonParams(this), propName, value);
            }

            public DateTime GetLatestDBUpdateDate(Guid bureauId)
            {
                CommonParams cp = new CommonParams(this, bureauId);
                return _dataAccess.GetLatestDBUpdateDate(cp);
            }

            /// <summary>
            /// Marks all program users TaskNoticeDirty! Only when something changed in something used by the task notice thread!
            /// </summary>
            public void SetTaskNoticeDirty()
            {
                _dataAccess.SetTaskNoticeDirty(new CommonParams(this));
            }

            public bool IsTaskNoticeDirty()
            {
                return _dataAccess.IsTaskNoticeDirty(new CommonParams(this));
            }

            public void ResetTaskNoticeDirty()
            {
                _dataAccess.ResetTaskNoticeDirty(new CommonParams(this));
            }
        }
    }
}
