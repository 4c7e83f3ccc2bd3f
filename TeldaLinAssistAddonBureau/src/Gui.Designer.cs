namespace TeldaLin.Assist.Addon.Bureau {
    /// <summary>
    ///   En strongly-typed resursklass för att leta upp lokaliserade strängar osv.
    /// </summary>
    // Den här klassen har skapats automatiskt av StronglyTypedResourceBuilder
    // -klass via ett verktyg som t.ex. ResGen eller Visual Studio.
    // För att lägga till eller ta bort en medlem, redigera .ResX-filen och kör sedan ResGen
    // igen med alternativet /str, eller skapa om VS-projektet.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class GUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GUI() {
        }
        
        /// <summary>
        ///   Returnerar den cachade ResourceManager-instans som används av denna klass.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TeldaLin.Assist.Addon.Bureau.GUI", typeof(GUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Åsidosätter den aktuella trådens CurrentUICulture-egenskap för alla
        ///   resursuppslagningar som använder den här strongly typed resursklassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Description for the bureaudata SMB share..
        /// </summary>
        internal static string BureauDataShareDescription {
            get {
                return ResourceManager.GetString("BureauDataShareDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Name for the bureaudata SMB share..
        /// </summary>
        internal static string BureauDataShareName {
            get {
                return ResourceManager.GetString("BureauDataShareName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Description for the client data SMB share..
        /// </summary>
        internal static string ClientInstallShareDescription {
            get {
                return ResourceManager.GetString("ClientInstallShareDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Name for the client data SMB share..
        /// </summary>
        internal static string ClientInstallShareName {
            get {
                return ResourceManager.GetString("ClientInstallShareName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Do you agree on sending general data about your workstation to Galbemex Software AB? This information helps us to ensure a problem-free service and allows us to better help you if a problem occurs..
        /// </summary>
        internal static string DataCollectionApprovalMessage {
            get {
                return ResourceManager.GetString("DataCollectionApprovalMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server installed..
        /// </summary>
        internal static string FinishTextClient {
            get {
                return ResourceManager.GetString("FinishTextClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server installed. Note: The SQL instance name can not contain your computer name, in combination with the database name..
        /// </summary>
        internal static string FinishTextInvalidInstance {
            get {
                return ResourceManager.GetString("FinishTextInvalidInstance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server installed. Note: Only SQL Server 2005 and up are supported..
        /// </summary>
        internal static string FinishTextInvalidSqlServerVersion {
            get {
                return ResourceManager.GetString("FinishTextInvalidSqlServerVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Pending reboot due to installation..
        /// </summary>
        internal static string FinishTextRebootNeeded {
            get {
                return ResourceManager.GetString("FinishTextRebootNeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar \n\nAccounts Server installed @{0} Copy the license files to the folder and logon on each workstation..
        /// </summary>
        internal static string FinishTextServer {
            get {
                return ResourceManager.GetString("FinishTextServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server + Client installed. The data folder is shared as @BureauData and you can logon locally on the server and the folder @BureauData will be the data folder. 
        ///Copy the license files to the following folder and logon to each workstation:.
        /// </summary>
        internal static string FinishTextStandaloneAndServer {
            get {
                return ResourceManager.GetString("FinishTextStandaloneAndServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Note: Only SQL Server 2005 Express and higher editions are supported..
        /// </summary>
        internal static string FinishTextUnsupportedSqlEdition {
            get {
                return ResourceManager.GetString("FinishTextUnsupportedSqlEdition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server installed. Note: The user account can&apos;t be the same as the computer&apos;s name, please change to another user account..
        /// </summary>
        internal static string FinishTextUserEqualsMachineName {
            get {
                return ResourceManager.GetString("FinishTextUserEqualsMachineName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server firewall rule UDP 1433 (MSDE instance).
        /// </summary>
        internal static string OldFirewallPort1433RuleName {
            get {
                return ResourceManager.GetString("OldFirewallPort1433RuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Accounts Server firewall rule UDP 1434 (MSDE instance).
        /// </summary>
        internal static string OldFirewallPort1434RuleName {
            get {
                return ResourceManager.GetString("OldFirewallPort1434RuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Galbemex Server.
        /// </summary>
        internal static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Base test.
        /// </summary>
        internal static string SectionBaseTest {
            get {
                return ResourceManager.GetString("SectionBaseTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar COM server.
        /// </summary>
        internal static string SectionCOMServer {
            get {
                return ResourceManager.GetString("SectionCOMServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Database configuration.
        /// </summary>
        internal static string SectionDatabase {
            get {
                return ResourceManager.GetString("SectionDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar File configuration.
        /// </summary>
        internal static string SectionFile {
            get {
                return ResourceManager.GetString("SectionFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Finish configuration.
        /// </summary>
        internal static string SectionFinishConfiguration {
            get {
                return ResourceManager.GetString("SectionFinishConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Network configuration.
        /// </summary>
        internal static string SectionNetwork {
            get {
                return ResourceManager.GetString("SectionNetwork", resourceCulture);
            }
        }

        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Repair.
        /// </summary>
        internal static string SectionRepair {
            get {
                return ResourceManager.GetString("SectionRepair", resourceCulture);
            }
        }

        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar SQL backup deletion.
        /// </summary>
        internal static string SectionSqlBackupDelete {
            get {
                return ResourceManager.GetString("SectionSqlBackupDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Support information.
        /// </summary>
        internal static string SectionSupportBase {
            get {
                return ResourceManager.GetString("SectionSupportBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Support file &apos;Server&apos;.
        /// </summary>
        internal static string SectionSupportFileInfo {
            get {
                return ResourceManager.GetString("SectionSupportFileInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Support log files.
        /// </summary>
        internal static string SectionSupportLogs {
            get {
                return ResourceManager.GetString("SectionSupportLogs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Support settings.
        /// </summary>
        internal static string SectionSupportSettings {
            get {
                return ResourceManager.GetString("SectionSupportSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar System configuration and test.
        /// </summary>
        internal static string SectionSystem {
            get {
                return ResourceManager.GetString("SectionSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Product upgrading.
        /// </summary>
        internal static string SectionUpgrade {
            get {
                return ResourceManager.GetString("SectionUpgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Configuration.
        /// </summary>
        internal static string TaskNameConfigure {
            get {
                return ResourceManager.GetString("TaskNameConfigure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Installation.
        /// </summary>
        internal static string TaskNameInstall {
            get {
                return ResourceManager.GetString("TaskNameInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Preparation.
        /// </summary>
        internal static string TaskNamePreInstall {
            get {
                return ResourceManager.GetString("TaskNamePreInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Preparing for uninstallation.
        /// </summary>
        internal static string TaskNamePreuninstall {
            get {
                return ResourceManager.GetString("TaskNamePreuninstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Repair.
        /// </summary>
        internal static string TaskNameRepair {
            get {
                return ResourceManager.GetString("TaskNameRepair", resourceCulture);
            }
        }

        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar SQL backup deletion.
        /// </summary>
        internal static string TaskNameSqlBackupDelete {
            get {
                return ResourceManager.GetString("TaskNameSqlBackupDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Support information.
        /// </summary>
        internal static string TaskNameSupport {
            get {
                return ResourceManager.GetString("TaskNameSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar System pre-control.
        /// </summary>
        internal static string TaskNameSysPreControl {
            get {
                return ResourceManager.GetString("TaskNameSysPreControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad sträng som liknar Uninstall.
        /// </summary>
        internal static string TaskNameUninstall {
            get {
                return ResourceManager.GetString("TaskNameUninstall", resourceCulture);
            }
        }
    }
}
