/*
 * Customizes the backup base class for this client. It lists customers that have a given mission
 * and refreshes client-side read-only caches and the current bureau after a restore. For bureaus
 * using the online service, it detaches every user from online collaborations before a restore
 * goes ahead. The overrides share App.CurrentSession and App.BureauServerAPI, and they signal
 * refusal by returning false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BureauServer.BusinessObjects;
using Util.Diagnostics;
using WPFUtil.Message;
using IDictionary = System.Collections.IDictionary;
using IList = System.Collections.IList;
using BureauBO = BureauServer.BusinessObjects;

namespace Bureau.KlientDLL
{
    public class Backup : Alsavan.ManagedBackup.BackupWrapper
    {
        public Backup(Alsavan.ManagedBackup.eBackupType backupType)
            : base(backupType)
        {

        }

        /// <summary>
        /// Returns one "CustomerId&lt;TAB&gt;CustomerNo" string per matching customer. Only the
        /// mission code "BL" is mapped, to accounting in the Firma application; any other code
        /// yields an empty list without a server call.
        /// </summary>
        public override List<string> GetCustomersWithMission(string customerNo, string mission)
        {
            List<string> detailsList = new List<string>();

            MissionEnum missionIndex = MissionEnum.NotUsed;
            ApplEnum applIndex = ApplEnum.Unknown;

            if (mission == "BL")
            {
                missionIndex = MissionEnum.Accounting;
                applIndex = ApplEnum.Firma;
            }
            else
                return detailsList;

            var details = App.BureauServerAPI.Customers.GetCustomersWithMission(customerNo, missionIndex, applIndex);

            foreach (Customer cust in details)
                detailsList.Add(string.Format("{0}\t{1}", cust.CustomerId, cust.CustomerNo));

            return detailsList;
        }

        /// <summary>
        /// The restored Missions and Countries tables are read-only caches in the client, so they
        /// are reset, and the session's bureau object is reloaded. Any exception makes the method
        /// return false rather than propagate.
        /// </summary>
        public override Boolean OnAllTablesRestored()
        {
            try
            {
                //Tabellen Missions är enbart för läsning. Måste fräschas upp i klienten för att undvika felmeddelanden.
                Mission.ResetMissions();
                //På samma vis ska tabellen Countries fräschas upp.
                Country.ResetCountries();
                App.CurrentSession.Bureau = App.BureauServerAPI.Bureaus.Get(Guid.Empty);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Metoden nollställer alla Online användare hos byrån samt hos alla kunder i byrån efter en återställning
        /// </summary>
        public override Boolean RemoveOnlineCollaborationUsers()
        {
            // Bureaus that do not use the online service skip every check and get true.
            if (App.CurrentSession.Bureau.UsesOnline)
            {
                if (App.CurrentSession.OnlineStatus == BureauServer.OnlineAccessStatus.InAccessible)
                {
                    Message.Error(@"Kontakten med Vismas internettjänster är bruten. Kan därför inte återställa säkerhetskopia. Försök igen när kontakten är återupprättad.");
                    return false;
                }

                // The connection check comes first so the user is never asked to confirm a restore
                // that cannot proceed. Cancel is the default button, and choosing it aborts with
                // false.
                if (Message.Query(@"Alla medarbetare kommer att tas bort från alla samarbeten vad gäller Vismas internettjänster. Första gången ni loggar in i den återställda Byrån bör ni välja 'Kommando/Synkronisera' för att uppdatera kopplingen mot Vismas internettjänster.",
                    MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                    return false;

                if (!Bureau.BureauUtil.OnlineUtil.ConnectUsersToCollaborationService(true))
                {
                    Message.Error(@"Kontakten med Vismas internettjänster är bruten. Återställningen avbryts.");
                    return false;
                }
            }

            return true;
        }
    }
}
