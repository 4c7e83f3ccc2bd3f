/*
 * Defines the application's named UI commands as static properties that each hand out a
 * CustomRoutedUICommand. The labels and key gestures come from a static table of descriptions. The
 * CommandId enum names each command, the table pairs an id with its text and optional key, and
 * each property only forwards its id to GetCommand. GetCommand builds a command the first time its
 * id is asked for and stores it in a static dictionary keyed by CommandId. Every later read of the
 * same id returns that stored object. No instance state exists, and all access goes through static
 * members.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace WPFUtil.Command
{
    /// <summary>
    /// Adding a command takes three coordinated edits: an enum member, a table row carrying that
    /// id, and a property that forwards the id to GetCommand. Without the row, the property yields
    /// null instead of a command.
    /// </summary>
    public class CustomCommands
    {
        /// <summary>
        /// Members have implicit values that follow declaration order from 0, so New is 0 and Copy
        /// is 1. These values are the dictionary keys and the first argument given to each command,
        /// so reordering or inserting members changes every value that follows.
        /// </summary>
        public enum CommandId
        {
            New,
            Copy,
            Edit,
            OpenForm,
            Save,
            Delete,
            DeleteDocument,
            DeleteDirectory,
            Help,
            OpenBureau,
            BureauSettings,
            BureauInformation,
            DocumentTemplate,
            UserFieldDefinition,
            CreateBureau,
            DeleteBureau,
            RespiteDate,
            PersonalSettings,
            ProgramPaths,
            ChangePassword,
            CheckOut,
            CheckIn,
            RestoreCheckOut,
            UpdateCheckOut,
            ImportCustomersFromAdmin,
            ImportCustomersFromBureau,
            ImportCustomersFromFile,
            Backup,
            Restore,
            DisplayStartPage,
            DisplayListUpFormDown,
            DisplayListLeftFormRight,
            DisplayListOnly,
            DisplayFormOnly,
            DisplayCustomers,
            DisplayCustomerCategory,
            DisplayCheckLists,
            EditCheckLists,
            RespiteClaiming,
            TaskNotice,
            IncomeTaxSend,
            AnnualReportSend,
            DisplayProgramUsers,
            DisplayPersons,
            DisplayNotes,
            NewNote,
            DisplayLinesOfTrade,
            DisplayPosts,
            DisplayAccountsChart,
            UpdateInfoFilesFromServer,
            GroupList,
            DisplayPopUpForm,
            DisplayWebPage,
            Close,
            SendToGroup,
            Print,
            PrintPreview,
            PrinterSettings,
            PrintBinderLabel,
            VersionNews,
            GotoRecordAtVCRIndex,
            GotoCustomer,
            GotoCustomerCustomer,
            SetCellActiveNotActive,
            CheckListDataGridDeleteCell,
            SyncGalbemexOnline,
            AdvancedGalbemexOnline,
            SendSMSGalbemexOnline,
            SendEmail,
            DeleteNote,
            FirstRecord,
            PreviousRecord,
            NextRecord,
            LastRecord,
            CaptureImage,
            ViewImage,
            Search,
            Email,
            Open,
            CustomHelp,
            EditCustomHelp,
            Refresh,
            Cancel,
            NewDirectory,
            NewDocument,
            OpenExplorer,
            Run,
            Send,
            Receive,
            Test081109,
            EditFileName,
            EditDirectoryName,
            ToggleRekoActiveFlag,
            ExportCustomers,
            ExportCustomersAndPersons,
            MigrateAdmin,
            Exit,
            About,
            SearchHelp,
            BraneliaSupport,
            StartGalbemexTime,
            New2,
            ColumnSettings,
            RestoreColumnSettings,
            FileCopy,
            FileCut,
            FilePaste,
            CopyToExcel,
            GetStartedWizard,
            GetStartedLog,
            OpenHelp,
            LocalHelp,
            // The names the record browsing code uses for the same commands.
            BrowseHome = FirstRecord,
            /// <summary>
            /// An alias has the same underlying number as its target. FirstRecord counts out to 70,
            /// so BrowseHome is 70 as well, and GetCommand(CommandId.BrowseHome) matches the
            /// FirstRecord row and returns the same cached command.
            /// </summary>
            BrowsePrevious = PreviousRecord,
            BrowseNext = NextRecord,
            /// <summary>
            /// Keep the aliases after every regular member. A member declared after an explicitly
            /// assigned one counts on from it, so a new member placed after BrowseEnd (73) would
            /// get 74 and collide with CaptureImage.
            /// </summary>
            BrowseEnd = LastRecord,
        }

        /// <summary>
        /// Holds no state; the getters and GetCommand are static, so an instance is never needed to
        /// reach a command.
        /// </summary>
        public CustomCommands()
        {
        }

        /// <summary>
        /// One row of the command table: the id it describes, its label, and the key, modifiers and
        /// display text used to build its single KeyGesture. Fields a row leaves unset keep their
        /// defaults: empty strings for Text and DisplayString, and Key.None and ModifierKeys.None
        /// for the key fields.
        /// </summary>
        private class CustomCommandDescription
        {
            /// <summary>
            /// GetCommand compares this against the requested id. The table is scanned in order and
            /// the first equal row wins, so a second row with the same id would never be read.
            /// </summary>
            public CommandId CommandId { get; set; }

            private string _text = string.Empty;
            /// <summary>
            /// Passed as the command's text when the command is built. Rows that never set it, such
            /// as the pop-up form and web page rows, produce commands whose text is an empty
            /// string.
            /// </summary>
            public string Text
            {
                get { return _text; }
                set { _text = value; }
            }

            private Key _inputKey;
            /// <summary>
            /// Combined with ModifierKeys into the command's KeyGesture. Several rows share a key:
            /// the document and directory delete rows both use Delete with no modifier, and Close
            /// and Exit both use F4, told apart only by Ctrl versus Alt.
            /// </summary>
            public Key InputKey
            {
                get { return _inputKey; }
                set { _inputKey = value; }
            }

            private ModifierKeys _modifierKeys;
            /// <summary>
            /// A ModifierKeys flag value. The record navigation rows pair Ctrl with Home, Prior,
            /// Next and End, and rows with no key leave this at None.
            /// </summary>
            public ModifierKeys ModifierKeys
            {
                get { return _modifierKeys; }
                set { _modifierKeys = value; }
            }

            private string _displayString = string.Empty;
            /// <summary>
            /// Handed to the KeyGesture as its display text. It is not derived from InputKey or
            /// ModifierKeys, so it has to be kept in step with them by hand. Rows that set a key
            /// but no display string, such as Refresh, Exit and the clipboard rows, pass an empty
            /// string.
            /// </summary>
            public string DisplayString
            {
                get { return _displayString; }
                set { _displayString = value; }
            }
        }

        /// <summary>
        /// The command table, filled once when the type is initialised. Its order need not follow
        /// the enum because GetCommand searches by id. Lookup cost grows with a row's position,
        /// though, since the scan is linear and runs on every property read.
        /// </summary>
        private static List<CustomCommandDescription> commandDescriptionList = new List<CustomCommandDescription>()
                               { 
                                   new CustomCommandDescription(){CommandId = CommandId.New, Text = "Skapa en ny post", InputKey = Key.N, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+N"},
                                   new CustomCommandDescription(){CommandId = CommandId.Copy, Text = "Skapa en kopia av aktuell post"},
                                   new CustomCommandDescription(){CommandId = CommandId.Edit, Text = "Ändra aktuell post"},
                                   new CustomCommandDescription(){CommandId = CommandId.OpenForm, Text = "Öppna aktuell post"},
                                   new CustomCommandDescription(){CommandId = CommandId.Save, Text = "Spara aktuell post", InputKey = Key.S, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+S"},
                                   new CustomCommandDescription(){CommandId = CommandId.DeleteDocument, Text = "Ta bort aktuell fil", InputKey = Key.Delete, ModifierKeys = ModifierKeys.None, DisplayString="Delete"},
                                   new CustomCommandDescription(){CommandId = CommandId.DeleteDirectory, Text = "Ta bort aktuell mapp", InputKey = Key.Delete, ModifierKeys = ModifierKeys.None, DisplayString="Delete"},
                                   new CustomCommandDescription(){CommandId = CommandId.Delete, Text = "Ta bort aktuell post", InputKey = Key.T, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+T"},
                                   new CustomCommandDescription(){CommandId = CommandId.Help, Text = "Hjälp", InputKey = Key.F1, ModifierKeys = ModifierKeys.None, DisplayString="F1"},
                                   new CustomCommandDescription(){CommandId = CommandId.OpenHelp, Text = "Sök i hjälpen"},
                                   new CustomCommandDescription(){CommandId = CommandId.OpenBureau, Text = "Öppna byrå"},
                                   new CustomCommandDescription(){CommandId = CommandId.BureauSettings, Text = "Byråinställningar"},
                                   new CustomCommandDescription(){CommandId = CommandId.BureauInformation, Text = "Byråuppgifter"},
                                   new CustomCommandDescription(){CommandId = CommandId.DocumentTemplate, Text = "Dokumentmallar"},
                                   new CustomCommandDescription(){CommandId = CommandId.UserFieldDefinition, Text = "Egna uppgifter"},
                                   new CustomCommandDescription(){CommandId = CommandId.CreateBureau, Text = "Skapa byrå"},
                                   new CustomCommandDescription(){CommandId = CommandId.DeleteBureau, Text = "Radera byrå byrå"},
                                   new CustomCommandDescription(){CommandId = CommandId.RespiteDate, Text = "Inlämningsdatum"},
                                   new CustomCommandDescription(){CommandId = CommandId.PersonalSettings, Text = "Personliga inställningar"},
                                   new CustomCommandDescription(){CommandId = CommandId.ProgramPaths, Text = "Programinställningar"},
                                   new CustomCommandDescription(){CommandId = CommandId.ChangePassword, Text = "Byt lösenord"},
                                   new CustomCommandDescription(){CommandId = CommandId.CheckOut, Text = "Checka ut"},
                                   new CustomCommandDescription(){CommandId = CommandId.CheckIn, Text = "Checka in"},
                                   new CustomCommandDescription(){CommandId = CommandId.RestoreCheckOut, Text = "Reparera utcheckning"},
                                   new CustomCommandDescription(){CommandId = CommandId.UpdateCheckOut, Text = "Uppdatera kunduppgifter från server"},
                                   new CustomCommandDescription(){CommandId = CommandId.ImportCustomersFromAdmin, Text = "Importera kundregister från Galbemex Administration"},
                                   new CustomCommandDescription(){CommandId = CommandId.ImportCustomersFromBureau, Text = "Importera kundregister från Galbemex Byråstöd"},
                                   new CustomCommandDescription(){CommandId = CommandId.ImportCustomersFromFile, Text = "Importera kundregister från annan datakälla"},
                                   new CustomCommandDescription(){CommandId = CommandId.ExportCustomers, Text = "Exportera kundregister"},
                                   new CustomCommandDescription(){CommandId = CommandId.ExportCustomersAndPersons, Text = "Exportera kund- och kiontaktregister"},
                                   new CustomCommandDescription(){CommandId = CommandId.MigrateAdmin, Text = "Migrera Galbemex Administration till Bokföring & Fakturering"},
                                   new CustomCommandDescription(){CommandId = CommandId.Backup, Text = "Säkerhetskopiera"},
                                   new CustomCommandDescription(){CommandId = CommandId.Restore, Text = "Återställ säkerhetskopia"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayStartPage, Text = "Visa startsida", InputKey = Key.F2, ModifierKeys = ModifierKeys.None, DisplayString="F2"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayListUpFormDown, Text = "Visa delad sida"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayListLeftFormRight, Text = "Visa sida vid sida"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayListOnly, Text = "Visa lista"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayFormOnly, Text = "Visa formulär"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayCustomers, Text = "Arbeta med kunder", InputKey = Key.K, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+K"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayCheckLists, Text = "Arbeta med bevakningslistor", InputKey = Key.B, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+B"},
                                   new CustomCommandDescription(){CommandId = CommandId.EditCheckLists, Text = "Anpassa bevakningslistor"},
                                   new CustomCommandDescription(){CommandId = CommandId.RespiteClaiming, Text = "Anstånd"},
                                   new CustomCommandDescription(){CommandId = CommandId.TaskNotice, Text = "Uppdragsanmälan"},
                                   new CustomCommandDescription(){CommandId = CommandId.IncomeTaxSend, Text = "Deklarationer"},
                                   new CustomCommandDescription(){CommandId = CommandId.AnnualReportSend, Text = "Årsredovisningar"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayProgramUsers, Text = "Arbeta med medarbetare", InputKey = Key.M, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+M"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayPersons, Text = "Arbeta med kontakter", InputKey = Key.O, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+O"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayNotes, Text = "Arbeta med mina anteckningar", InputKey = Key.I, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+I"},
                                   new CustomCommandDescription(){CommandId = CommandId.NewNote, Text = "Skapa ny anteckning"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayLinesOfTrade, Text = "Arbeta med branscher"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayCustomerCategory, Text = "Arbeta med kundkategorier"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayAccountsChart, Text = "Arbeta med kopplingstabeller", InputKey = Key.L, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+L"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayPosts, Text = "Arbeta med befattningar"},
                                   new CustomCommandDescription(){CommandId = CommandId.GroupList, Text = "Gruppera lista"},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayPopUpForm},
                                   new CustomCommandDescription(){CommandId = CommandId.DisplayWebPage},
                                   new CustomCommandDescription(){CommandId = CommandId.Close, Text = "Stäng aktuell sida", InputKey = Key.F4, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+F4"},
                                   new CustomCommandDescription(){CommandId = CommandId.SendToGroup},
                                   new CustomCommandDescription(){CommandId = CommandId.Print, Text = "Skriv ut", InputKey = Key.P, ModifierKeys = ModifierKeys.Control, DisplayString="Ctrl+P"},
                                   new CustomCommandDescription(){CommandId = CommandId.PrintPreview},
                                   new CustomCommandDescription(){CommandId = CommandId.PrinterSettings},
                                   new CustomCommandDescription(){CommandId = CommandId.PrintBinderLabel},
                                   new CustomCommandDescription(){CommandId = CommandId.VersionNews},
                                   new CustomCommandDescription(){CommandId = CommandId.GotoRecordAtVCRIndex},
                                   new CustomCommandDescription(){CommandId = CommandId.GotoCustomer},
                                   new CustomCommandDescription(){CommandId = CommandId.GotoCustomerCustomer},
                                   new CustomCommandDescription(){CommandId = CommandId.SetCellActiveNotActive},
                                   new CustomCommandDescription(){CommandId = CommandId.CheckListDataGridDeleteCell},
                                   new CustomCommandDescription(){CommandId = CommandId.SyncGalbemexOnline},
                                   new CustomCommandDescription(){CommandId = CommandId.AdvancedGalbemexOnline},
                                   new CustomCommandDescription(){CommandId = CommandId.SendSMSGalbemexOnline},
                                   new CustomCommandDescription(){CommandId = CommandId.SendEmail},
                                   new CustomCommandDescription(){CommandId = CommandId.DeleteNote},
                                   new CustomCommandDescription(){CommandId = CommandId.FirstRecord, Text = "Gå till första posten", InputKey = Key.Home, ModifierKeys = ModifierKeys.Control, DisplayString=" "},
                                   new CustomCommandDescription(){CommandId = CommandId.PreviousRecord, Text = "Gå till föregående post", InputKey = Key.Prior, ModifierKeys = ModifierKeys.Control, DisplayString=" "},
                                   new CustomCommandDescription(){CommandId = CommandId.NextRecord, Text = "Gå till nästa post", InputKey = Key.Next, ModifierKeys = ModifierKeys.Control, DisplayString=" "},
                                   new CustomCommandDescription(){CommandId = CommandId.LastRecord, Text = "Gå till sista posten", InputKey = Key.End, ModifierKeys = ModifierKeys.Control, DisplayString=" "},
                                   new CustomCommandDescription(){CommandId = CommandId.CaptureImage},
                                   new CustomCommandDescription(){CommandId = CommandId.ViewImage},
                                   new CustomCommandDescription(){CommandId = CommandId.Search},
                                   new CustomCommandDescription(){CommandId = CommandId.Email},
                                   new CustomCommandDescription(){CommandId = CommandId.Open},
                                   new CustomCommandDescription(){CommandId = CommandId.CustomHelp},
                                   new CustomCommandDescription(){CommandId = CommandId.EditCustomHelp},
                                   new CustomCommandDescription(){CommandId = CommandId.Refresh, Text = "Uppdatera sida", InputKey = Key.F5},
                                   new CustomCommandDescription(){CommandId = CommandId.Cancel},
                                   new CustomCommandDescription(){CommandId = CommandId.NewDirectory, Text = "Skapa mapp"},
                                   new CustomCommandDescription(){CommandId = CommandId.NewDocument, Text = "Skapa dokument"},
                                   new CustomCommandDescription(){CommandId = CommandId.OpenExplorer, Text = "Öppna mapp i utforskaren"},
                                   new CustomCommandDescription(){CommandId = CommandId.Run, Text = "Starta program"},
                                   new CustomCommandDescription(){CommandId = CommandId.Send, Text = "Skicka"},
                                   new CustomCommandDescription(){CommandId = CommandId.Receive, Text = "Ta emot"},
                                   new CustomCommandDescription(){CommandId = CommandId.Test081109, Text = "Test081109#Bort", InputKey = Key.F3, ModifierKeys = ModifierKeys.None, DisplayString="F2"},
                                   new CustomCommandDescription(){CommandId = CommandId.UpdateInfoFilesFromServer, Text = "Uppdatera skattekontor och inlämningsdatum"},
                                   new CustomCommandDescription(){CommandId = CommandId.Exit, Text = "Avsluta", InputKey = Key.F4, ModifierKeys = ModifierKeys.Alt},
                                   new CustomCommandDescription(){CommandId = CommandId.EditFileName, Text = "Byt namn på den  aktuella filen"},
                                   new CustomCommandDescription(){CommandId = CommandId.EditDirectoryName, Text = "Byt namn på den aktuella mappen"},
                                   new CustomCommandDescription(){CommandId = CommandId.ToggleRekoActiveFlag, Text = "Växla mellan 'Ej aktuell' och 'Aktuell'"},
                                   new CustomCommandDescription(){CommandId = CommandId.About, Text = "Om Galbemex Byråstöd"},
                                   new CustomCommandDescription(){CommandId = CommandId.SearchHelp, Text = "Sök hjälp om..."},
                                   new CustomCommandDescription(){CommandId = CommandId.BraneliaSupport, Text = "Ralverel Support"},
                                   new CustomCommandDescription(){CommandId = CommandId.StartGalbemexTime, Text = "Starta Galbemex Tid"},
                                   new CustomCommandDescription(){CommandId = CommandId.New2, Text = "Skapa ny (2)"},
                                   new CustomCommandDescription(){CommandId = CommandId.ColumnSettings, Text = "Kolumninställningar..."},
                                   new CustomCommandDescription(){CommandId = CommandId.RestoreColumnSettings, Text = "Återställ kolumner..."},
                                   new CustomCommandDescription(){CommandId = CommandId.FileCut, Text = "Klipp ut", InputKey = Key.X, ModifierKeys = ModifierKeys.Control},
                                   new CustomCommandDescription(){CommandId = CommandId.FileCopy, Text = "Kopiera", InputKey = Key.C, ModifierKeys = ModifierKeys.Control},
                                   new CustomCommandDescription(){CommandId = CommandId.FilePaste, Text = "Klistra in", InputKey = Key.V, ModifierKeys = ModifierKeys.Control},
                                   new CustomCommandDescription(){CommandId = CommandId.CopyToExcel, Text = "Kopiera till Excel"},
                                   new CustomCommandDescription(){CommandId = CommandId.GetStartedWizard, Text = "Importera programdata"},
                                   new CustomCommandDescription(){CommandId = CommandId.GetStartedLog, Text = "Visa loggning från import"},
                                   new CustomCommandDescription(){CommandId = CommandId.LocalHelp, Text = "Lokalt installerad hjälp"}
                               }
                            ;

        /// <summary>
        /// Cache of built commands keyed by CommandId, filled lazily by GetCommand. Nothing removes
        /// entries, so once built, an id maps to one command object for the rest of the process.
        /// </summary>
        private static Dictionary<CommandId, CustomRoutedUICommand> commandDictionary = new Dictionary<CommandId, CustomRoutedUICommand>();

        /// <summary>
        /// Returns the shared command for an id and builds it on first request. It finds the id's
        /// row first and only then consults the cache, so even cached reads pay for the linear
        /// scan. If no row matches, the loop finishes and null is returned rather than an
        /// exception. Example: the first read of Save finds its row at index 4, misses the cache,
        /// builds a command with a Ctrl+S gesture and stores it; the second read finds the same
        /// row, hits the cache and returns the stored instance.
        /// </summary>
        private static CustomRoutedUICommand GetCommand(CommandId commandId)
        {
            // Stays null unless a matching row is found. On a cache miss, TryGetValue sets it back
            // to default (null) before the new command is assigned.
            CustomRoutedUICommand c = null;
            foreach (CustomCommandDescription d in commandDescriptionList)
            {
                // Enum Equals compares the underlying values, so an alias such as BrowseNext
                // matches the NextRecord row.
                if (d.CommandId.Equals(commandId))
                {
                    // A command is built only on a cache miss, so it is never recreated. A command
                    // binding set up with one read of a property and a menu item using another
                    // read refer to the same object.
                    if (!commandDictionary.TryGetValue(d.CommandId, out c))
                    {
                        // Each command gets exactly one gesture, taken from its row, including
                        // rows that define no key.
                        InputGestureCollection input = new InputGestureCollection();
                        // The display text is passed through unchanged. For example, the Delete
                        // row builds this gesture from Key.T with Ctrl and shows it as Ctrl+T.
                        input.Add(new KeyGesture(d.InputKey, d.ModifierKeys, d.DisplayString));
                        // The command receives the CommandId itself along with the row's text,
                        // this class as owner type, and the one-gesture collection.
                        c = new CustomRoutedUICommand(d.CommandId, d.Text, typeof(CustomCommands), input);
                        // The row's id equals the requested id here. Because TryGetValue just
                        // missed, the key is absent and Add does not meet a duplicate.
                        commandDictionary.Add(d.CommandId, c);
                    }
                    // Stops at the first matching row, so later rows with the same id are ignored.
                    break;
                }
            }
            // Null when the id has no row in the table, otherwise the cached or newly built
            // command.
            return c;
        }

        /// <summary>
        /// Built with Ctrl+N from its row, and the same object comes back on every read after the
        /// first.
        /// </summary>
        public static CustomRoutedUICommand New
        {
            get { return GetCommand(CommandId.New); }
        }

        /// <summary>
        /// Its row sets text but no key, so the gesture is built from Key.None with no modifiers
        /// and an empty display string.
        /// </summary>
        public static CustomRoutedUICommand Copy
        {
            get { return GetCommand(CommandId.Copy); }
        }

        public static CustomRoutedUICommand Edit
        {
            get { return GetCommand(CommandId.Edit); }
        }

        public static CustomRoutedUICommand OpenForm
        {
            get { return GetCommand(CommandId.OpenForm); }
        }

        /// <summary>
        /// Ctrl+S, with the display string spelled out to match in its row.
        /// </summary>
        public static CustomRoutedUICommand Save
        {
            get { return GetCommand(CommandId.Save); }
        }

        /// <summary>
        /// Bound to Ctrl+T, not the Delete key, which the document and directory rows use instead.
        /// </summary>
        public static CustomRoutedUICommand Delete
        {
            get { return GetCommand(CommandId.Delete); }
        }

        /// <summary>
        /// Shares the unmodified Delete gesture with DeleteDirectory; the two gestures are
        /// identical, so the key alone does not tell these commands apart.
        /// </summary>
        public static CustomRoutedUICommand DeleteDocument
        {
            get { return GetCommand(CommandId.DeleteDocument); }
        }

        public static CustomRoutedUICommand DeleteDirectory
        {
            get { return GetCommand(CommandId.DeleteDirectory); }
        }

        /// <summary>
        /// F1 with no modifier. OpenHelp, SearchHelp and LocalHelp have their own rows and no key.
        /// </summary>
        public static CustomRoutedUICommand Help
        {
            get { return GetCommand(CommandId.Help); }
        }

        public static CustomRoutedUICommand OpenHelp
        {
            get { return GetCommand(CommandId.OpenHelp); }
        }

        public static CustomRoutedUICommand OpenBureau
        {
            get { return GetCommand(CommandId.OpenBureau); }
        }

        public static CustomRoutedUICommand BureauSettings
        {
            get { return GetCommand(CommandId.BureauSettings); }
        }

        public static CustomRoutedUICommand BureauInformation
        {
            get { return GetCommand(CommandId.BureauInformation); }
        }

        public static CustomRoutedUICommand DocumentTemplate
        {
            get { return GetCommand(CommandId.DocumentTemplate); }
        }

        public static CustomRoutedUICommand UserFieldDefinition
        {
            get { return GetCommand(CommandId.UserFieldDefinition); }
        }

        public static CustomRoutedUICommand CreateBureau
        {
            get { return GetCommand(CommandId.CreateBureau); }
        }

        public static CustomRoutedUICommand DeleteBureau
        {
            get { return GetCommand(CommandId.DeleteBureau); }
        }

        public static CustomRoutedUICommand RespiteDate
        {
            get { return GetCommand(CommandId.RespiteDate); }
        }

        public static CustomRoutedUICommand PersonalSettings
        {
            get { return GetCommand(CommandId.PersonalSettings); }
        }

        public static CustomRoutedUICommand ProgramPaths
        {
            get { return GetCommand(CommandId.ProgramPaths); }
        }

        public static CustomRoutedUICommand ChangePassword
        {
            get { return GetCommand(CommandId.ChangePassword); }
        }

        /// <summary>
        /// Text only in its row; CheckIn and RestoreCheckOut are likewise keyless.
        /// </summary>
        public static CustomRoutedUICommand CheckOut
        {
            get { return GetCommand(CommandId.CheckOut); }
        }

        public static CustomRoutedUICommand CheckIn
        {
            get { return GetCommand(CommandId.CheckIn); }
        }

        public static CustomRoutedUICommand RestoreCheckOut
        {
            get { return GetCommand(CommandId.RestoreCheckOut); }
        }

        public static CustomRoutedUICommand UpdateCheckOut
        {
            get { return GetCommand(CommandId.UpdateCheckOut); }
        }

        public static CustomRoutedUICommand ImportCustomersFromAdmin
        {
            get { return GetCommand(CommandId.ImportCustomersFromAdmin); }
        }

        public static CustomRoutedUICommand ImportCustomersFromBureau
        {
            get { return GetCommand(CommandId.ImportCustomersFromBureau); }
        }

        public static CustomRoutedUICommand ImportCustomersFromFile
        {
            get { return GetCommand(CommandId.ImportCustomersFromFile); }
        }

        public static CustomRoutedUICommand ExportCustomers
        {
            get { return GetCommand(CommandId.ExportCustomers); }
        }

        public static CustomRoutedUICommand ExportCustomersAndPersons
        {
            get { return GetCommand(CommandId.ExportCustomersAndPersons); }
        }

        public static CustomRoutedUICommand MigrateAdmin
        {
            get { return GetCommand(CommandId.MigrateAdmin); }
        }

        public static CustomRoutedUICommand Backup
        {
            get { return GetCommand(CommandId.Backup); }
        }

        public static CustomRoutedUICommand Restore
        {
            get { return GetCommand(CommandId.Restore); }
        }

        /// <summary>
        /// F2 with no modifier, the only plain function key among the display commands.
        /// </summary>
        public static CustomRoutedUICommand DisplayStartPage
        {
            get { return GetCommand(CommandId.DisplayStartPage); }
        }

        public static CustomRoutedUICommand DisplayListUpFormDown
        {
            get { return GetCommand(CommandId.DisplayListUpFormDown); }
        }

        public static CustomRoutedUICommand DisplayListLeftFormRight
        {
            get { return GetCommand(CommandId.DisplayListLeftFormRight); }
        }

        public static CustomRoutedUICommand DisplayListOnly
        {
            get { return GetCommand(CommandId.DisplayListOnly); }
        }

        public static CustomRoutedUICommand DisplayFormOnly
        {
            get { return GetCommand(CommandId.DisplayFormOnly); }
        }

        /// <summary>
        /// Ctrl+K. The other list views with shortcuts are check lists (Ctrl+B), program users
        /// (Ctrl+M), persons (Ctrl+O), notes (Ctrl+I) and accounts chart (Ctrl+L).
        /// </summary>
        public static CustomRoutedUICommand DisplayCustomers
        {
            get { return GetCommand(CommandId.DisplayCustomers); }
        }

        public static CustomRoutedUICommand DisplayCheckLists
        {
            get { return GetCommand(CommandId.DisplayCheckLists); }
        }

        public static CustomRoutedUICommand EditCheckLists
        {
            get { return GetCommand(CommandId.EditCheckLists); }
        }

        public static CustomRoutedUICommand RespiteClaiming
        {
            get { return GetCommand(CommandId.RespiteClaiming); }
        }

        public static CustomRoutedUICommand TaskNotice
        {
            get { return GetCommand(CommandId.TaskNotice); }
        }

        public static CustomRoutedUICommand IncomeTaxSend
        {
            get { return GetCommand(CommandId.IncomeTaxSend); }
        }

        public static CustomRoutedUICommand AnnualReportSend
        {
            get { return GetCommand(CommandId.AnnualReportSend); }
        }

        public static CustomRoutedUICommand DisplayProgramUsers
        {
            get { return GetCommand(CommandId.DisplayProgramUsers); }
        }

        public static CustomRoutedUICommand DisplayPersons
        {
            get { return GetCommand(CommandId.DisplayPersons); }
        }

        public static CustomRoutedUICommand DisplayNotes
        {
            get { return GetCommand(CommandId.DisplayNotes); }
        }

        public static CustomRoutedUICommand NewNote
        {
            get { return GetCommand(CommandId.NewNote); }
        }

        public static CustomRoutedUICommand DisplayLinesOfTrade
        {
            get { return GetCommand(CommandId.DisplayLinesOfTrade); }
        }

        public static CustomRoutedUICommand DisplayCustomerCategory
        {
            get { return GetCommand(CommandId.DisplayCustomerCategory); }
        }

        /// <summary>
        /// Its row sits near the end of the table, far from its enum position. That placement only
        /// lengthens the scan before it is found.
        /// </summary>
        public static CustomRoutedUICommand UpdateInfoFilesFromServer
        {
            get { return GetCommand(CommandId.UpdateInfoFilesFromServer); }
        }

        public static CustomRoutedUICommand DisplayPosts
        {
            get { return GetCommand(CommandId.DisplayPosts); }
        }

        public static CustomRoutedUICommand GroupList
        {
            get { return GetCommand(CommandId.GroupList); }
        }

        /// <summary>
        /// Its row sets only the id, so the command has empty text and a gesture with no key; the
        /// web page row is the same.
        /// </summary>
        public static CustomRoutedUICommand DisplayPopUpForm
        {
            get { return GetCommand(CommandId.DisplayPopUpForm); }
        }

        public static CustomRoutedUICommand DisplayWebPage
        {
            get { return GetCommand(CommandId.DisplayWebPage); }
        }

        public static CustomRoutedUICommand DisplayAccountsChart
        {
            get { return GetCommand(CommandId.DisplayAccountsChart); }
        }

        /// <summary>
        /// Ctrl+F4. Exit uses the same key with Alt instead.
        /// </summary>
        public static CustomRoutedUICommand Close
        {
            get { return GetCommand(CommandId.Close); }
        }

        public static CustomRoutedUICommand SendToGroup
        {
            get { return GetCommand(CommandId.SendToGroup); }
        }

        /// <summary>
        /// Ctrl+P. The rows for PrintPreview, PrinterSettings and PrintBinderLabel set only their
        /// ids.
        /// </summary>
        public static CustomRoutedUICommand Print
        {
            get { return GetCommand(CommandId.Print); }
        }

        public static CustomRoutedUICommand PrintPreview
        {
            get { return GetCommand(CommandId.PrintPreview); }
        }

        public static CustomRoutedUICommand PrinterSettings
        {
            get { return GetCommand(CommandId.PrinterSettings); }
        }

        public static CustomRoutedUICommand PrintBinderLabel
        {
            get { return GetCommand(CommandId.PrintBinderLabel); }
        }

        public static CustomRoutedUICommand VersionNews
        {
            get { return GetCommand(CommandId.VersionNews); }
        }

        public static CustomRoutedUICommand GotoRecordAtVCRIndex
        {
            get { return GetCommand(CommandId.GotoRecordAtVCRIndex); }
        }

        public static CustomRoutedUICommand GotoCustomer
        {
            get { return GetCommand(CommandId.GotoCustomer); }
        }

        public static CustomRoutedUICommand GotoCustomerCustomer
        {
            get { return GetCommand(CommandId.GotoCustomerCustomer); }
        }

        public static CustomRoutedUICommand SetCellActiveNotActive
        {
            get { return GetCommand(CommandId.SetCellActiveNotActive); }
        }

        public static CustomRoutedUICommand CheckListDataGridDeleteCell
        {
            get { return GetCommand(CommandId.CheckListDataGridDeleteCell); }
        }

        public static CustomRoutedUICommand SyncGalbemexOnline
        {
            get { return GetCommand(CommandId.SyncGalbemexOnline); }
        }

        /// <summary>
        /// Looks up a different enum member from the one this property's name suggests: the member
        /// whose row sits between the sync row and the SMS row. It therefore returns that member's
        /// cached command, and no CommandId carries this property's own name.
        /// </summary>
        public static CustomRoutedUICommand ResetGalbemexOnlineGuid
        {
            get { return GetCommand(CommandId.AdvancedGalbemexOnline); }
        }

        public static CustomRoutedUICommand SendSMSGalbemexOnline
        {
            get { return GetCommand(CommandId.SendSMSGalbemexOnline); }
        }

        public static CustomRoutedUICommand SendEmail
        {
            get { return GetCommand(CommandId.SendEmail); }
        }

        public static CustomRoutedUICommand DeleteNote
        {
            get { return GetCommand(CommandId.DeleteNote); }
        }

        /// <summary>
        /// Ctrl+Home. It is also reachable as BrowseHome through the enum alias, which yields the
        /// same cached object. Its display string is a single space rather than empty.
        /// </summary>
        public static CustomRoutedUICommand FirstRecord
        {
            get { return GetCommand(CommandId.FirstRecord); }
        }

        /// <summary>
        /// Ctrl+Prior, which is Ctrl+Page Up, since Key.Prior and Key.PageUp share a value.
        /// </summary>
        public static CustomRoutedUICommand PreviousRecord
        {
            get { return GetCommand(CommandId.PreviousRecord); }
        }

        /// <summary>
        /// Ctrl+Next, which is Ctrl+Page Down for the same reason.
        /// </summary>
        public static CustomRoutedUICommand NextRecord
        {
            get { return GetCommand(CommandId.NextRecord); }
        }

        /// <summary>
        /// Ctrl+End, also reached through BrowseEnd.
        /// </summary>
        public static CustomRoutedUICommand LastRecord
        {
            get { return GetCommand(CommandId.LastRecord); }
        }

        public static CustomRoutedUICommand CaptureImage
        {
            get { return GetCommand(CommandId.CaptureImage); }
        }

        public static CustomRoutedUICommand ViewImage
        {
            get { return GetCommand(CommandId.ViewImage); }
        }

        public static CustomRoutedUICommand Search
        {
            get { return GetCommand(CommandId.Search); }
        }

        public static CustomRoutedUICommand Email
        {
            get { return GetCommand(CommandId.Email); }
        }

        public static CustomRoutedUICommand Open
        {
            get { return GetCommand(CommandId.Open); }
        }

        public static CustomRoutedUICommand CustomHelp
        {
            get { return GetCommand(CommandId.CustomHelp); }
        }

        public static CustomRoutedUICommand EditCustomHelp
        {
            get { return GetCommand(CommandId.EditCustomHelp); }
        }

        /// <summary>
        /// F5 with no modifier; its row leaves DisplayString empty.
        /// </summary>
        public static CustomRoutedUICommand Refresh
        {
            get { return GetCommand(CommandId.Refresh); }
        }

        public static CustomRoutedUICommand Cancel
        {
            get { return GetCommand(CommandId.Cancel); }
        }

        public static CustomRoutedUICommand NewDirectory
        {
            get { return GetCommand(CommandId.NewDirectory); }
        }

        public static CustomRoutedUICommand NewDocument
        {
            get { return GetCommand(CommandId.NewDocument); }
        }

        public static CustomRoutedUICommand OpenExplorer
        {
            get { return GetCommand(CommandId.OpenExplorer); }
        }

        public static CustomRoutedUICommand Run
        {
            get { return GetCommand(CommandId.Run); }
        }

        public static CustomRoutedUICommand Send
        {
            get { return GetCommand(CommandId.Send); }
        }

        public static CustomRoutedUICommand Receive
        {
            get { return GetCommand(CommandId.Receive); }
        }

        public static CustomRoutedUICommand Test081109
        {
            get { return GetCommand(CommandId.Test081109); }
        }

        /// <summary>
        /// Alt+F4, built with an empty display string.
        /// </summary>
        public static CustomRoutedUICommand Exit
        {
            get { return GetCommand(CommandId.Exit); }
        }

        public static CustomRoutedUICommand EditFileName
        {
            get { return GetCommand(CommandId.EditFileName); }
        }

        public static CustomRoutedUICommand EditDirectoryName
        {
            get { return GetCommand(CommandId.EditDirectoryName); }
        }

        public static CustomRoutedUICommand ToggleRekoActiveFlag
        {
            get { return GetCommand(CommandId.ToggleRekoActiveFlag); }
        }

        public static CustomRoutedUICommand About
        {
            get { return GetCommand(CommandId.About); }
        }

        public static CustomRoutedUICommand SearchHelp
        {
            get { return GetCommand(CommandId.SearchHelp); }
        }

        /// <summary>
        /// Its row is the last in the table, so every lookup scans past all the other rows before
        /// finding it.
        /// </summary>
        public static CustomRoutedUICommand LocalHelp
        {
            get { return GetCommand(CommandId.LocalHelp); }
        }

        public static CustomRoutedUICommand BraneliaSupport
        {
            get { return GetCommand(CommandId.BraneliaSupport); }
        }

        public static CustomRoutedUICommand StartGalbemexTime
        {
            get { return GetCommand(CommandId.StartGalbemexTime); }
        }

        /// <summary>
        /// Has its own id and row, separate from New, with no key; it shares neither New's Ctrl+N
        /// gesture nor its cached instance.
        /// </summary>
        public static CustomRoutedUICommand New2
        {
            get { return GetCommand(CommandId.New2); }
        }

        /// <summary>
        /// Text only; RestoreColumnSettings is likewise keyless.
        /// </summary>
        public static CustomRoutedUICommand ColumnSettings
        {
            get { return GetCommand(CommandId.ColumnSettings); }
        }

        public static CustomRoutedUICommand RestoreColumnSettings
        {
            get { return GetCommand(CommandId.RestoreColumnSettings); }
        }

        /// <summary>
        /// Ctrl+C. Its row follows FileCut's, unlike the enum order, which has no effect because
        /// lookup is by id.
        /// </summary>
        public static CustomRoutedUICommand FileCopy
        {
            get { return GetCommand(CommandId.FileCopy); }
        }

        /// <summary>
        /// Ctrl+X with an empty display string.
        /// </summary>
        public static CustomRoutedUICommand FileCut
        {
            get { return GetCommand(CommandId.FileCut); }
        }

        /// <summary>
        /// Ctrl+V with an empty display string.
        /// </summary>
        public static CustomRoutedUICommand FilePaste
        {
            get { return GetCommand(CommandId.FilePaste); }
        }

        public static CustomRoutedUICommand CopyToExcel
        {
            get { return GetCommand(CommandId.CopyToExcel); }
        }

        /// <summary>
        /// Text only; no key or modifiers are set in its row.
        /// </summary>
        public static CustomRoutedUICommand GetStartedWizard
        {
            get { return GetCommand(CommandId.GetStartedWizard); }
        }

        /// <summary>
        /// Text only; its row is second to last, just before LocalHelp.
        /// </summary>
        public static CustomRoutedUICommand GetStartedLog
        {
            get { return GetCommand(CommandId.GetStartedLog); }
        }
    }
}
