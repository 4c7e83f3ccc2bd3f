/*
 * Holds one customer's system description: which program is used for each business area, whether
 * the customer or the bureau runs it, and that program's own settings. Each area section
 * (Accounting, Inventory, Salary, Time, AnnualAccounting) follows one pattern: an App choice, a
 * tri-state HandledByBureau answer, one settings object per possible program, a GetText summary
 * and an internal Validate that reports each missing answer through AddErrorDescriptionDelegate.
 * Only the settings object that matches App is read or validated; the others keep their values but
 * are ignored, so switching App back restores earlier answers. Clone at each level builds a fresh
 * object, fills it by reflection, then swaps in clones of the nested settings objects. A WPF value
 * converter at the end turns an AppIdEnum into "has a real program" for bindings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;

using Util.Object;

namespace Bureau
{
    /// <summary>
    /// Root object for one system description, split into the Info, Accounting, Inventory, Salary,
    /// Time and AnnualAccounting sections plus free text. Each section field is created here, so a
    /// new instance never has a null section. Its static helpers, GetTextHandleBy and
    /// GetAccountingInfoText, combine answers from more than one section into display text.
    /// </summary>
    public class SysDocDefHandler : ICloneable
    {
        #region Definitions
        /// <summary>
        /// Numeric values are stored when saved, so don't renumber them. -1 means no choice has
        /// been made, 0 means the area is not used, and 999 means a program not listed.
        /// VismaBravarelEkonomi and VismaAvendoeEkonomi are two separate programs. The second one is
        /// shown as "Bokföring &amp; Fakturering".
        /// </summary>
        public enum AppIdEnum { NotSelected = -1, NotUsed = 0, VismaAdministration = 1, VismaCompact = 2, VismaBravarelEkonomi = 3, VismaAvendoeEkonomi=4, VismaInventory=6, VismaSalary=7, VismaSalarySpecial=8, VismaTime=9, VismaAnnualAccounting=10, Other = 999 };
        /// <summary>
        /// Tri-state answer for yes/no questions. NotSelected (-1) is the unanswered state that
        /// every Validate method looks for, so a plain bool could not replace it without losing the
        /// "missing" error.
        /// </summary>
        public enum BoolExt { NotSelected = -1, False = 0, True = 1 };

        /// <summary>
        /// Pairs an AppIdEnum value with the label shown for it; each section builds its own list
        /// of these, so the same id (Other, NotUsed) can carry a different label in each area.
        /// </summary>
        public class AppInfo
        {
            public AppInfo(AppIdEnum appId, string appName)
            {
              this.AppId = appId;
              this.AppName = appName;
            }

            public AppIdEnum AppId { get; set; }
            public string AppName { get; set; }
        }

        #endregion

        #region Class Memebers for InfoData

        /// <summary>
        /// Created here so Info is never null for callers that read FiscalYear straight after
        /// construction.
        /// </summary>
        public InfoData Info = new InfoData();

        /// <summary>
        /// Section for the fiscal year; it is the only section with no App choice, so it is always
        /// validated.
        /// </summary>
        public class InfoData : ICloneable
        {

            /// <summary>
            /// InfoData has no nested settings objects, so the reflection fill is all that Clone
            /// does here, unlike the other sections, which also replace their nested objects
            /// afterwards.
            /// </summary>
            public object Clone()
            {
                InfoData newObject = new InfoData();
                ObjectHelper.AssignViaReflection(newObject, this);
                return newObject;
            }

            #region Memebers and Properties
            public string FiscalYear
            {
                get { return fiscalYear; }
                set { fiscalYear = value; }
            }
            #endregion
            #region Private stuff

            /// <summary>
            /// Starts empty rather than null, so a new instance fails Validate with the
            /// missing-year message until a value is set.
            /// </summary>
            private string fiscalYear = string.Empty;
            #endregion

            #region Validation
            /// <summary>
            /// Null and zero length both report under the key "FiscalYear". Only Length is checked,
            /// so a string of spaces passes.
            /// </summary>
            internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate)
            {
                if ((FiscalYear == null) || (FiscalYear.Length == 0))
                {
                    addErrorDescriptionDelegate("FiscalYear", "Uppgift om räkenskapsår saknas.");
                }
            }
            #endregion
        }
        #endregion
        #region Class Memebers for AccoutingData

        /// <summary>
        /// Accounting is the only section whose App starts as NotSelected, so a new description
        /// reports a missing accounting program until one is chosen.
        /// </summary>
        public AccountingData Accounting = new AccountingData();

        #region Data
        /// <summary>
        /// Accounting section. Apart from the common App and HandledByBureau answers it keeps five
        /// settings objects, one for each program value 1 to 4 and one for Other, and answers
        /// questions about which journals and flows exist by switching on App.
        /// </summary>
        public class AccountingData : ICloneable
        {
            #region Supporting Definitions Data
            /// <summary>
            /// Choices offered for this section, in display order; NotSelected is first with an
            /// empty label so an empty choice can be shown. Values 6 to 10 belong to other sections
            /// and are not listed. XmlIgnore keeps the list out of XML serialization, so it is
            /// rebuilt from this initializer on each new object.
            /// </summary>
            [XmlIgnore]
            public List<AppInfo> Apps = new List<AppInfo>()
            {
              new AppInfo(AppIdEnum.NotSelected,  ""),
              new AppInfo(AppIdEnum.VismaAdministration,  "Visma Administration"),
              new AppInfo(AppIdEnum.VismaCompact,  "Visma Compact"),
              new AppInfo(AppIdEnum.VismaBravarelEkonomi, "Visma Bravarel Ekonomi"),
              new AppInfo(AppIdEnum.VismaAvendoeEkonomi,  "Bokföring & Fakturering"),
              new AppInfo(AppIdEnum.Other, "Annat bokföringsprogram"),
              new AppInfo(AppIdEnum.NotUsed, "<Används ej>")
            };
            #endregion
            #region General (all Accounting Apps)

            /// <summary>
            /// Fills a new AccountingData by reflection, then replaces all five settings objects
            /// with their own clones, so changing a setting on the copy does not change the
            /// source's settings object.
            /// </summary>
            public object Clone()
            {
                AccountingData newObject = new AccountingData();
                ObjectHelper.AssignViaReflection(newObject, this);
                newObject.Admin = (VismaAdministrationData)Admin.Clone();
                newObject.Compact = (VismaCompactData)Compact.Clone();
                newObject.BravarelEconomi = (VismaBravarelEconomiData)BravarelEconomi.Clone();
                newObject.BravarelEEconomi = (VismaBravarelEEconomiData)BravarelEEconomi.Clone();
                newObject.OtherAccounting = (OtherAccountingData)OtherAccounting.Clone();
                return newObject;
            }

            #region Members and Properties

            /// <summary>
            /// Setting App does not clear or reset any settings object; the values stored for an
            /// earlier choice stay in place and come back if App is set back.
            /// </summary>
            public AppIdEnum App
            {
                get { return app; }
                set { app = value; }
            }

            /// <summary>
            /// True only for values 1 to 4 and Other. NotSelected, NotUsed and any value from
            /// another section (6 to 10) give false, and Validate then reports the program as
            /// missing.
            /// </summary>
            public bool AppIsSelected
            {
                get
                {
                    return ((app == AppIdEnum.VismaAdministration)  ||
                            (app == AppIdEnum.VismaCompact)         ||
                            (app == AppIdEnum.VismaBravarelEkonomi)   ||
                            (app == AppIdEnum.VismaAvendoeEkonomi)  ||
                            (app == AppIdEnum.Other));
                }
            }

            /// <summary>
            /// For value 2 the arrow depends on Compact.UsesIntegrationAccountsLedgerAndAccounting,
            /// even though UsesFakturaJournal always gives true for that value; every other App
            /// falls through to UsesFakturaJournal. Example: App 2 with the integration flag false
            /// gives false here and true from UsesFakturaJournal.
            /// </summary>
            public bool HasFakturaJournalArrow()
            {
                if (this.App == AppIdEnum.VismaCompact)
                {
                    return Compact.UsesIntegrationAccountsLedgerAndAccounting;
                }
                else
                {
                    return UsesFakturaJournal();
                }
            }


            /// <summary>
            /// For Visma Administration the answer follows the user's journal checkbox. Compact and
            /// both Bravarel variants always count as using the journal. Other, NotUsed and
            /// NotSelected never do.
            /// </summary>
            public bool UsesFakturaJournal()
            {
                switch (this.App)
                {
                    case AppIdEnum.VismaAdministration:
                        return Admin.UsesInvoiceJournal;
                    case AppIdEnum.VismaCompact:
                    case AppIdEnum.VismaBravarelEkonomi:
                    case AppIdEnum.VismaAvendoeEkonomi:
                        return true;
                    case AppIdEnum.NotSelected:
                    case AppIdEnum.NotUsed:
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Same rule as HasFakturaJournalArrow, but for supplier invoices: value 2 follows the
            /// Compact integration flag, the rest follow UsesLevFakturaJournal.
            /// </summary>
            public bool HasLevFakturaJournalArrow()
            {
                if (this.App == AppIdEnum.VismaCompact)
                {
                    return Compact.UsesIntegrationAccountsLedgerAndAccounting;
                }
                else
                {
                    return UsesLevFakturaJournal();
                }
            }

            /// <summary>
            /// Supplier-invoice counterpart of UsesFakturaJournal: value 1 follows
            /// Admin.UsesSupplierInvoiceJournal, values 2 to 4 give true, and Other, NotUsed and
            /// NotSelected give false.
            /// </summary>
            public bool UsesLevFakturaJournal()
            {
                switch (this.App)
                {
                    case AppIdEnum.VismaAdministration:
                        return Admin.UsesSupplierInvoiceJournal;
                    case AppIdEnum.VismaCompact:
                    case AppIdEnum.VismaBravarelEkonomi:
                    case AppIdEnum.VismaAvendoeEkonomi:
                        return true;
                    case AppIdEnum.NotSelected:
                    case AppIdEnum.NotUsed:
                    default:
                        return false;
                }
            }

            /// <summary>
            /// True only when App is value 4 and that program's bank-connection box is set; the
            /// stored flag is ignored for any other App, so a leftover true does not leak into
            /// other choices.
            /// </summary>
            public bool UseBankConnection()
            {
                return ((this.App == AppIdEnum.VismaAvendoeEkonomi) && (BravarelEEconomi.UseBankConnection));
            }
            /// <summary>
            /// Gives the bank name only when UseBankConnection is true; NameOfBank can still be
            /// null here if Validate has not been run, and the caller then gets null.
            /// </summary>
            public string GetBankConnectionText()
            {
                if (UseBankConnection())
                {
                    return BravarelEEconomi.NameOfBank;
                }
                else
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Incoming-payments flow: value 1 follows Admin.UsesPaymentInJournal, values 2 to 4
            /// always give true, and Other, NotUsed and NotSelected give false.
            /// </summary>
            public bool UsesInbetalningar()
            {
                switch (this.App)
                {
                    case AppIdEnum.VismaAdministration:
                        return Admin.UsesPaymentInJournal;
                    case AppIdEnum.VismaCompact:
                    case AppIdEnum.VismaBravarelEkonomi:
                    case AppIdEnum.VismaAvendoeEkonomi:
                        return true;
                    case AppIdEnum.NotSelected:
                    case AppIdEnum.NotUsed:
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Outgoing-payments flow with the same pattern as UsesInbetalningar, using
            /// Admin.UsesPaymentOutJournal for value 1.
            /// </summary>
            public bool UsesUtbetalningar()
            {
                switch (this.App)
                {
                    case AppIdEnum.VismaAdministration:
                        return Admin.UsesPaymentOutJournal;
                    case AppIdEnum.VismaCompact:
                    case AppIdEnum.VismaBravarelEkonomi:
                    case AppIdEnum.VismaAvendoeEkonomi:
                        return true;
                    case AppIdEnum.NotSelected:
                    case AppIdEnum.NotUsed:
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Builds "program name" + space + customer/bureau label. Returns empty straight away
            /// when AppIsSelected is false, so NotUsed and NotSelected show nothing. Unlike the
            /// other sections, which break the line with "\r\n", this one joins with a single
            /// space.
            /// </summary>
            public string GetText()
            {
                string returnStr = string.Empty;
                if (!AppIsSelected)
                    return returnStr;

                switch (app)
                {
                    case AppIdEnum.VismaAdministration:
                        returnStr = "Visma Administration";
                        break;
                    case AppIdEnum.VismaCompact:
                        returnStr = "Visma Compact";
                        break;
                    case AppIdEnum.VismaBravarelEkonomi:
                        returnStr = "Visma Bravarel Ekonomi";
                        break;
                    case AppIdEnum.VismaAvendoeEkonomi:
                        returnStr = "Bokföring & Fakturering";
                        break;
                    case AppIdEnum.Other:
                        // The name comes from the Other settings object; if it is null, the
                        // concatenation below treats it as empty and the result starts with the
                        // space.
                        returnStr = OtherAccounting.NameOfOtherAccountingProgram;
                        break;
                }
                // Example: App Other, name "X", HandledByBureau False gives "X (Kunden)"; with
                // HandledByBureau NotSelected the label is empty and the result is "X " with a
                // trailing space.
                returnStr += " " + GetTextHandleBy(HandledByBureau);
                return returnStr;
            }

            /// <summary>
            /// Short alias for AccountingHandledByBureau; both read and write the same field, so
            /// code that handles every section can use HandledByBureau while validation keys use
            /// the longer name.
            /// </summary>
            public BoolExt HandledByBureau
            {
                get { return AccountingHandledByBureau; }
                set { AccountingHandledByBureau = value; }
            }

            public BoolExt AccountingHandledByBureau
            {
                get { return handledByBureau; }
                set { handledByBureau = value; }
            }
            /// <summary>
            /// The getter gives false unless App is value 1, whatever was stored. The setter stores
            /// the value regardless, so a true set under value 1 comes back when App returns to 1.
            /// </summary>
            public bool UsesVismaKundfaktura
            {
              get
              {
                if (app != AppIdEnum.VismaAdministration)
                  return false;
                return usesVismaKundfaktura;
              }
              set { usesVismaKundfaktura = value; }
            }
            #endregion
            #endregion
            #region Visma Administration

            public VismaAdministrationData Admin
            {
                get { return admin; }
                set { admin = value; }
            }
            #endregion
            #region Visma Compact

            public VismaCompactData Compact
            {
                get { return compact; }
                set { compact = value; }
            }
            #endregion
            #region Visma Bravarel Ekonomi

            public VismaBravarelEconomiData BravarelEconomi
            {
                get { return bravarelEconomi; }
                set { bravarelEconomi = value; }
            }
            #endregion
            #region Visma Bravarel Ekonomi

            public VismaBravarelEEconomiData BravarelEEconomi
            {
                get { return bravarelEEconomi; }
                set { bravarelEEconomi = value; }
            }
            #endregion
            #region Accounting

            public OtherAccountingData OtherAccounting
            {
                get { return otherAccounting; }
                set { otherAccounting = value; }
            }
            #endregion

            #region Private stuff

            /// <summary>
            /// Defaults to NotSelected, unlike the other sections' App fields, which start at 0
            /// (NotUsed).
            /// </summary>
            private AppIdEnum app = AppIdEnum.NotSelected;
            private BoolExt handledByBureau = BoolExt.NotSelected;
            private bool usesVismaKundfaktura;
            /// <summary>
            /// All five settings objects are created eagerly, so the switch-based methods and Clone
            /// can dereference whichever one App points to without a null check.
            /// </summary>
            private VismaAdministrationData admin = new VismaAdministrationData();
            private VismaCompactData compact = new VismaCompactData();
            private VismaBravarelEconomiData bravarelEconomi = new VismaBravarelEconomiData();
            private VismaBravarelEEconomiData bravarelEEconomi = new VismaBravarelEEconomiData();
            private OtherAccountingData otherAccounting = new OtherAccountingData();
            #endregion

            #region Validation
            /// <summary>
            /// Checks nothing when App is NotUsed. Otherwise a missing program gives one error and
            /// stops there; a chosen program adds a missing-HandledByBureau error and then the
            /// checks of the matching settings object. Example: App Other with HandledByBureau
            /// NotSelected and an empty program name gives two errors.
            /// </summary>
            internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate)
            {
                if (this.App != AppIdEnum.NotUsed)
                {
                    if (!AppIsSelected)
                    {
                        addErrorDescriptionDelegate("Accounting.App", "Uppgift om vilket bokföringsprogram som används saknas.");
                    }
                    else
                    {
                        // Only reached when a program is chosen, so an unanswered "who handles it"
                        // is never reported together with a missing program.
                        if (AccountingHandledByBureau == BoolExt.NotSelected)
                        {
                            addErrorDescriptionDelegate("Accounting.AccountingHandledByBureau", "Uppgift om vem som sköter bokföringen saknas.");
                        }

                        // Compact and Bravarel Ekonomi have no checks of their own, so they have no
                        // case here.
                        switch (this.App)
                        {
                            case AppIdEnum.VismaAdministration:
                                Admin.Validate(addErrorDescriptionDelegate, "Accounting.Admin");
                                break;

                            case AppIdEnum.VismaAvendoeEkonomi:
                                BravarelEEconomi.Validate(addErrorDescriptionDelegate, "Accounting.BravarelEEconomi");
                                break;

                            case AppIdEnum.Other:
                                OtherAccounting.Validate(addErrorDescriptionDelegate, "Accounting.OtherAccounting");
                                break;
                        }
                    }
                }
            }
            #endregion


            #region Visma Administration
            /// <summary>
            /// Settings for value 1. It is the only settings class that raises PropertyChanged, so
            /// UI bound to it refreshes on each change. Each journal has a Uses flag plus a BoolExt
            /// detail answer, and the detail is only required while the flag is set.
            /// </summary>
            public class VismaAdministrationData : ICloneable, INotifyPropertyChanged
            {
                public object Clone()
                {
                    VismaAdministrationData newObject = new VismaAdministrationData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region Change notification
                public event PropertyChangedEventHandler PropertyChanged;

                /// <summary>
                /// Reads the event into the null check and the call directly; with no subscribers
                /// nothing is raised.
                /// </summary>
                protected void OnPropertyChanged(string propertyName)
                {
                    if (this.PropertyChanged != null)
                    {
                      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }

                #endregion

                /// <summary>
                /// Maps a BoolExt to the verification phrase for one journal: True gives "en
                /// verifikation per {str}.", False gives "en verifikation per journal." and
                /// NotSelected gives empty. Example: str "faktura" and True give "en verifikation
                /// per faktura.".
                /// </summary>
                private string OneVerPerIText(BoolExt value, string str)
                {
                    return BoolExt2Txt(value, string.Format("en verifikation per {0}.",str), "en verifikation per journal.");
                }

                /// <summary>
                /// General tri-state-to-text helper. NotSelected and any value outside the enum
                /// give empty, so callers get an empty string, not an error, for an unanswered
                /// question. It is public because GetAccountingInfoText on the root class also uses
                /// it.
                /// </summary>
                public string BoolExt2Txt(BoolExt value, string trueText, string falseText)
                {
                    switch (value)
                    {
                        case BoolExt.True:
                            return trueText;
                        case BoolExt.False:
                            return falseText;
                        case BoolExt.NotSelected:
                        default:
                            return string.Empty;
                    }
                }

                #region Fakturajournal
                /// <summary>
                /// The setter raises PropertyChanged on every assignment, also when the value does
                /// not change. Validate treats this flag as the switch that makes
                /// InvoiceJournalOneVerPerI required.
                /// </summary>
                public bool UsesInvoiceJournal
                {
                    get { return usesInvoiceJournal; }
                    set { usesInvoiceJournal = value; OnPropertyChanged("UsesInvoiceJournal"); }
                }

                public BoolExt InvoiceJournalOneVerPerI
                {
                    get { return invoiceJournalOneVerPerI; }
                    set { invoiceJournalOneVerPerI = value; OnPropertyChanged("InvoiceJournalOneVerPerI"); }
                }

                /// <summary>
                /// The prefix is always included, so an unanswered detail still gives
                /// "Kundfakturajournal - " with nothing after the dash.
                /// </summary>
                public string GetInvoiceJournalInfoText()
                {
                    return string.Format("Kundfakturajournal - {0}", OneVerPerIText(InvoiceJournalOneVerPerI, "faktura"));
                }
                #endregion

                #region Inbetalningsjournal

                public bool UsesPaymentInJournal
                {
                    get { return usesPaymentInJournal; }
                    set { usesPaymentInJournal = value; OnPropertyChanged("UsesPaymentInJournal"); }
                }

                public BoolExt PaymentInJournalOneVerPerP
                {
                    get { return paymentInJournalOneVerPerP; }
                    set { paymentInJournalOneVerPerP = value; OnPropertyChanged("PaymentInJournalOneVerPerP"); }
                }

                public string GetPaymentInJournalInfoText()
                {
                    return string.Format("Inbetalningsjournal - {0}",OneVerPerIText(PaymentInJournalOneVerPerP, "händelse"));
                }
                #endregion

                #region Leverantörsfakturajournal

                public bool UsesSupplierInvoiceJournal
                {
                    get { return usesSupplierInvoiceJournal; }
                    set { usesSupplierInvoiceJournal = value; OnPropertyChanged("UsesSupplierInvoiceJournal"); }
                }

                public BoolExt SupplierInvoiceJournalOneVerPerI
                {
                    get { return supplierInvoiceJournalOneVerPerI; }
                    set { supplierInvoiceJournalOneVerPerI = value; OnPropertyChanged("SupplierInvoiceJournalOneVerPerI"); }
                }

                public string GetSupplierInvoiceJournalInfoText()
                {
                    return string.Format("Leverantörsfakturajournal - {0}", OneVerPerIText(SupplierInvoiceJournalOneVerPerI, "faktura"));
                }
                #endregion

                #region Utbetalningsjournal

                public bool UsesPaymentOutJournal
                {
                    get { return usesPaymentOutJournal; }
                    set { usesPaymentOutJournal = value; OnPropertyChanged("UsesPaymentOutJournal"); }
                }

                public BoolExt PaymentOutJournalOneVerPerP
                {
                    get { return paymentOutJournalOneVerPerP; }
                    set { paymentOutJournalOneVerPerP = value; OnPropertyChanged("PaymentOutJournalOneVerPerP"); }
                }

                public string GetPaymentOutJournalInfoText()
                {
                    return string.Format("Utbetalningsjournal - {0}", OneVerPerIText(PaymentOutJournalOneVerPerP, "händelse"));
                }
                #endregion

                #region Bokföringsjournal

                public bool UsesBookKeepingJournal
                {
                    get { return usesBookKeepingJournal; }
                    set { usesBookKeepingJournal = value; OnPropertyChanged("UsesBookKeepingJournal"); }
                }

                public BoolExt BookKeepingJournalAutomatic
                {
                    get { return bookKeepingJournalAutomatic; }
                    set { bookKeepingJournalAutomatic = value; OnPropertyChanged("BookKeepingJournalAutomatic"); }
                }

                /// <summary>
                /// Text for whether journals are posted automatically or by hand; empty while
                /// BookKeepingJournalAutomatic is NotSelected. The result does not depend on
                /// UsesBookKeepingJournal, so callers check that flag themselves.
                /// </summary>
                public string GetBookKeepingJournalInfoText()
                {
                    return BoolExt2Txt(BookKeepingJournalAutomatic, "Automatisk bokföring av journaler tillämpas.","Bokföringen av journaler sker manuellt.");
                }
                #endregion


                #region Inventories Change journal
                public bool UsesInventoriesChangeJournal
                {
                    get { return usesInventoriesChangeJournal; }
                    set { usesInventoriesChangeJournal = value; OnPropertyChanged("UsesInventoriesChangeJournal"); }
                }

                /// <summary>
                /// Returns fixed text whatever UsesInventoriesChangeJournal holds; the caller
                /// decides whether to show it. string.Format with no arguments just returns the
                /// text.
                /// </summary>
                public string GetInventoriesChangeJournalInfoText()
                {
                    return string.Format("Lagerförändringsjournal används.");
                }
                #endregion

                #region VATReport
                public bool UsesVATReportForVATAndEmploymentTaxes
                {
                    get { return usesVATReportForVATAndEmploymentTaxes; }
                    set { usesVATReportForVATAndEmploymentTaxes = value; OnPropertyChanged("UsesVATReportForVATAndEmploymentTaxes"); }
                }

                public string GetUsesVATReportForVATAndEmploymentTaxesJournalInfoText()
                {
                    return string.Format("Momsrapporten används som underlag för skattedeklarationen och genererar transaktioner till bokföringen.");
                }
                #endregion
                #region Automatic Allocation
                public bool UsesAutomaticAllocation
                {
                    get { return usesAutomaticAllocation; }
                    set { usesAutomaticAllocation = value; OnPropertyChanged("UsesAutomaticAllocation"); }
                }

                public string GetAutomaticAllocationJournalInfoText()
                {
                    return string.Format("Automatfördelningar används. Se inställningar för bokföring i  Visma Administration.");
                }
                #endregion
                #region MultipleVerificationSeries
                public bool UsesMultipleVerificationSeries
                {
                    get { return usesMultipleVerificationSeries; }
                    set { usesMultipleVerificationSeries = value; OnPropertyChanged("UsesMultipleVerificationSeries"); }
                }

                public string GetMultipleVerificationSeriesJournalInfoText()
                {
                    return string.Format("Flera verifikationsserier används. Se inställningar för bokföring i Visma Administration.");
                }
                #endregion
                #region AccountdistributionUsedAsInstruction
                public bool UsesAccountdistributionUsedAsInstruction
                {
                    get { return usesAccountdistributionUsedAsInstruction; }
                    set { usesAccountdistributionUsedAsInstruction = value; OnPropertyChanged("UsesAccountdistributionUsedAsInstruction"); }
                }

                public string GetAccountdistributionUsedAsInstructionJournalInfoText()
                {
                    return string.Format("Konteringsinstruktioner i form av konteringsmallar används och finns upplagda i Visma Administration.");
                }
                #endregion
                #region Validation
                /// <summary>
                /// One error per journal whose Uses flag is set while its detail answer is
                /// NotSelected; a journal that is switched off is never checked, so a stale detail
                /// answer is ignored. The key is propPrefix with the property name appended as
                /// given.
                /// </summary>
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (UsesInvoiceJournal && (InvoiceJournalOneVerPerI == BoolExt.NotSelected))
                        addErrorDescriptionDelegate(propPrefix + "InvoiceJournalOneVerPerI", "Uppgift om fakturajournal saknas.");

                    if (UsesPaymentInJournal && (PaymentInJournalOneVerPerP == BoolExt.NotSelected))
                        addErrorDescriptionDelegate(propPrefix + "PaymentInJournalOneVerPerP", "Uppgift om inbetalningsjournal saknas.");

                    if (UsesSupplierInvoiceJournal && (SupplierInvoiceJournalOneVerPerI == BoolExt.NotSelected))
                        addErrorDescriptionDelegate(propPrefix + "SupplierInvoiceJournalOneVerPerI", "Uppgift om leverantörsfakturajournal saknas.");

                    if (UsesPaymentOutJournal && (PaymentOutJournalOneVerPerP == BoolExt.NotSelected))
                        addErrorDescriptionDelegate(propPrefix + "PaymentOutJournalOneVerPerP", "Uppgift om utbetalningsjournal saknas.");

                    if (UsesBookKeepingJournal && (BookKeepingJournalAutomatic == BoolExt.NotSelected))
                        addErrorDescriptionDelegate(propPrefix + "BookKeepingJournalAutomatic", "Uppgift om bokföring av journaler saknas.");
                }
                #endregion

                #region Private members
                private bool usesInvoiceJournal;
                private bool usesPaymentInJournal;
                private bool usesSupplierInvoiceJournal;
                private bool usesPaymentOutJournal;
                private bool usesBookKeepingJournal;
                private bool usesInventoriesChangeJournal;
                private bool usesVATReportForVATAndEmploymentTaxes;
                private bool usesAutomaticAllocation;
                private bool usesMultipleVerificationSeries;
                private bool usesAccountdistributionUsedAsInstruction;
                /// <summary>
                /// All detail answers start as NotSelected, so switching a journal on without
                /// choosing a detail fails Validate.
                /// </summary>
                private BoolExt invoiceJournalOneVerPerI = BoolExt.NotSelected;
                private BoolExt paymentInJournalOneVerPerP = BoolExt.NotSelected;
                private BoolExt supplierInvoiceJournalOneVerPerI = BoolExt.NotSelected;
                private BoolExt paymentOutJournalOneVerPerP = BoolExt.NotSelected;
                private BoolExt bookKeepingJournalAutomatic = BoolExt.NotSelected;

                #endregion
            }
            #endregion
            #region Visma Compact
            /// <summary>
            /// Settings for value 2. It has no Validate because every setting is a plain bool with
            /// no unanswered state; the accounting Validate therefore has no case for this value.
            /// </summary>
            public class VismaCompactData : ICloneable
            {
                public object Clone()
                {
                    VismaCompactData newObject = new VismaCompactData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }
              
                public bool UsesMultipleVerificationSeries { get; set; }

                /// <summary>
                /// Gives text for both true and false, unlike most other info methods here, which
                /// return empty when the flag is off.
                /// </summary>
                public string GetMultipleVerificationSeriesInfoText()
                {
                    if (UsesMultipleVerificationSeries)
                    {
                        return "Flera verifikationsserier används. Se inställningar i Visma Compact.";
                    }
                    return "Endast en verifikationsserie används. Se inställningar i Visma Compact.";
                }

                public bool UsesMiniAccountsLedger { get; set; }

                /// <summary>
                /// Returns empty when the flag is off, so a caller can leave the line out instead
                /// of printing a "not used" sentence.
                /// </summary>
                public string GetMiniAccountsLedgerInfoText()
                {
                    if (UsesMiniAccountsLedger)
                    {
                        return "Minireskontra används. Uppdaterar kund- och leverantörsreskontran.";
                    }
                    return string.Empty;
                }

                /// <summary>
                /// Besides its text, this flag decides whether HasFakturaJournalArrow and
                /// HasLevFakturaJournalArrow show arrows while App is value 2.
                /// </summary>
                public bool UsesIntegrationAccountsLedgerAndAccounting { get; set; }

                public string GetIntegrationAccountsLedgerAndAccountingInfoText()
                {
                    if (UsesIntegrationAccountsLedgerAndAccounting)
                    {
                        return "Integrationen/kopplingen mellan reskontran och redovisningen används.";
                    }
                    return "Integrationen/kopplingen mellan reskontran och redovisningen används ej.";
                }

                public bool UsesInventoriesAccounting { get; set; }

                public string GetInventoriesAccountingInfoText()
                {
                    if (UsesInventoriesAccounting)
                    {
                        return "Lagerbokföring används.";
                    }
                    return string.Empty;
                }

                public bool UsesAutomaticAllocation { get; set; }

                public string GetAutomaticAllocationInfoText()
                {
                    if (UsesAutomaticAllocation)
                    {
                        return "Automatfördelningar används. Se inställningar i  Visma Compact.";
                    }
                    return string.Empty;
                }

                public bool UsesAccrualFunction { get; set; }

                public string GetAccrualFunctionInfoText()
                {
                    if (UsesAccrualFunction)
                    {
                        return "Periodiseringsfunktion används. Se inställningar i Visma Compact.";
                    }
                    return string.Empty;
                }

                public bool UsesAccountdistributionUsedAsInstruction { get; set; }

                public string GetAccountdistributionUsedAsInstructionInfoText()
                {
                    if (UsesAccountdistributionUsedAsInstruction)
                    {
                        return "Konteringsmallar används som konteringsinstruktioner och finns upplagda i Visma Compact.";
                    }
                    return string.Empty;
                }
            }
            #endregion

            #region Visma Bravarel Ekonomi
            /// <summary>
            /// Settings for value 3. All answers are plain bools, there is no Validate, and every
            /// info method returns empty when its flag is off.
            /// </summary>
            public class VismaBravarelEconomiData : ICloneable
            {
                public object Clone()
                {
                    VismaBravarelEconomiData newObject = new VismaBravarelEconomiData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                public bool AutomaticAccountingCustomerInvoiceWhenPrinted { get; set; }

                public string GetAutomaticAccountingCustomerInvoiceWhenPrintedInfoText()
                {
                    if (AutomaticAccountingCustomerInvoiceWhenPrinted)
                    {
                        return "Automatisk bokföring av kundfakturor sker vid utskrift.";
                    }
                    return string.Empty;
                }

                public bool UsesMiniAccountsLedger { get; set; }

                public string GetMiniAccountsLedgerInfoText()
                {
                    if (UsesMiniAccountsLedger)
                    {
                        return "Minireskontra används. Uppdaterar kund- och leverantörsreskontran.";
                    }
                    return string.Empty;
                }

                public bool VATReportUsedAsBaseForVATAndEmploymentTaxes { get; set; }

                public string GetVATReportUsedAsBaseForVATAndEmploymentTaxesInfoText()
                {
                    if (VATReportUsedAsBaseForVATAndEmploymentTaxes)
                    {
                        return "Momsrapporten används som underlag för skattedeklarationen och genererar automatiskt transaktioner till bokföringen.";
                    }
                    return string.Empty;
                }

                public bool UsesAutomaticAllocation { get; set; }

                public string GetUsesAutomaticAllocationInfoText()
                {
                    if (UsesAutomaticAllocation)
                    {
                        return "Automatfördelningar används. Se inställningar för bokföring i  Visma Bravarel Ekonomi.";
                    }
                    return string.Empty;
                }

                public bool UsesAccountdistributionUsedAsInstruction { get; set; }

                public string GetUsesAccountdistributionUsedAsInstructionInfoText()
                {
                    if (UsesAccountdistributionUsedAsInstruction)
                    {
                        return "Konteringsinstruktioner i form av konteringsmallar används och finns upplagda i Visma Bravarel Ekonomi.";
                    }
                    return string.Empty;
                }

                public bool UsesTransferToAccrualSuppport { get; set; }

                public string GetTransferToAccrualSuppportInfoText()
                {
                    if (UsesTransferToAccrualSuppport)
                    {
                        return "Funktionalitet för automatisk periodisering används för utvalda konton.";
                    }
                    return string.Empty;
                }
            }
            #endregion
            #region Visma Bravarel Ekonomi
            /// <summary>
            /// Settings for value 4, the program labelled "Bokföring &amp; Fakturering". Its bank
            /// connection fields are read by AccountingData.UseBankConnection and
            /// GetBankConnectionText, and its Validate requires a bank name once the connection is
            /// switched on.
            /// </summary>
            public class VismaBravarelEEconomiData : ICloneable
            {
                public object Clone()
                {
                    VismaBravarelEEconomiData newObject = new VismaBravarelEEconomiData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                public bool UsesAccountdistributionUsedAsInstruction { get; set; }

                public string GetUsesAccountdistributionUsedAsInstructioInfoText()
                {
                    if (UsesAccountdistributionUsedAsInstruction)
                    {
                        return "Konteringsinstruktioner i form av bokföringsförslag används och finns upplagda i Bokföring & Fakturering.";
                    }
                    return string.Empty;
                }

                /// <summary>
                /// Gates both the bank text and the NameOfBank check in Validate; the stored value
                /// only matters while App is value 4.
                /// </summary>
                public bool UseBankConnection { get; set; }

                public string GetUseBankConnectionInfoText()
                {
                    if (UseBankConnection)
                    {
                        return "Bankkoppling mot kundens internetbank. Automatisk uppläsning av leverantörsfakturor på internetbanken. Kunden måste logga in och godkänna betalningarna. Inkommande och utgående transaktioner på checkkonto och ev. valutakonto läses automatiskt in i Bokföring & Fakturering och bokförs automatiskt då full matchning är möjlig. I övriga fall sker matchning och bokföring manuellt.";
                    }
                    return string.Empty;
                }

                #region NameOfBank
                private string nameOfBank;
                public string NameOfBank
                {
                    get { return nameOfBank; }
                    set { nameOfBank = value; }
                }
                #endregion

                public bool UsesMultipleVerificationSeries { get; set; }

                public string GetMultipleVerificationSeriesInfoText()
                {
                    if (UsesMultipleVerificationSeries)
                    {
                        return "Flera verifikationsserier används. Se inställningar i Bokföring & Fakturering.";
                    }
                    return "Endast en verifikationsserie används. Se inställningar i Bokföring & Fakturering.";
                }

                #region Validation
                /// <summary>
                /// Requires a non-empty NameOfBank only while UseBankConnection is true; a name
                /// left behind after switching the connection off raises nothing.
                /// </summary>
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (UseBankConnection)
                    {
                        if ((NameOfBank == null) || (NameOfBank.Length == 0))
                            addErrorDescriptionDelegate(propPrefix + "NameOfBank", "Uppgift om namn på bank saknas.");
                    }
                }
                #endregion
            }
            #endregion
            #region Visma Other Program
            /// <summary>
            /// Settings used when App is Other: only the free-text program name, which GetText
            /// shows and Validate requires.
            /// </summary>
            public class OtherAccountingData : ICloneable
            {
                public object Clone()
                {
                    OtherAccountingData newObject = new OtherAccountingData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region NameOfOtherProgram
                private string nameOfOtherAccountingProgram;
                public string NameOfOtherAccountingProgram
                {
                    get { return nameOfOtherAccountingProgram; }
                    set { nameOfOtherAccountingProgram = value; }
                }
                #endregion

                #region Validation
                /// <summary>
                /// Null and zero length both give the missing-program error; whitespace passes
                /// because only Length is checked.
                /// </summary>
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if ((NameOfOtherAccountingProgram == null) || (NameOfOtherAccountingProgram.Length == 0))
                        addErrorDescriptionDelegate(propPrefix + "NameOfOtherAccountingProgram", "Uppgift om vilket bokföringsprogram som används saknas.");
                }
                #endregion
            }
            #endregion
        }

        #endregion
        #endregion
        #region Class Memebers for InventoryData

        /// <summary>
        /// Inventory section; it is created here, so Inventory is never null.
        /// </summary>
        public InventoryData Inventory = new InventoryData();

        /// <summary>
        /// Inventory section. It offers value 6 or Other, and both settings objects carry a
        /// tri-state answer on how vouchers reach bookkeeping, which GetInvoiceVoucherSIEText turns
        /// into text.
        /// </summary>
        public class InventoryData : ICloneable
        {
            #region Supporting Definitions Data
            [XmlIgnore]
            public List<AppInfo> Apps = new List<AppInfo>()
            {
              new AppInfo(AppIdEnum.VismaInventory,  "Visma Anläggningsregister"),
              new AppInfo(AppIdEnum.Other, "Annat anläggningsregister"),
              new AppInfo(AppIdEnum.NotUsed, "<Används ej>")
            };
            #endregion
            #region General (all Inventory Apps)

            /// <summary>
            /// Replaces both settings objects after the reflection fill, so the copy has its own
            /// instances.
            /// </summary>
            public object Clone()
            {
                InventoryData newObject = new InventoryData();
                ObjectHelper.AssignViaReflection(newObject, this);
                newObject.VismaInventory = (VismaInventoryData)VismaInventory.Clone();
                newObject.OtherInventory = (OtherInventoryData)OtherInventory.Clone();
                return newObject;
            }

            #region Members and Properties

            public AppIdEnum App
            {
                get { return app; }
                set { app = value; }
            }

            /// <summary>
            /// Alias of InventoriesHandledByBureau; both use one field.
            /// </summary>
            public BoolExt HandledByBureau
            {
                get { return InventoriesHandledByBureau; }
                set { InventoriesHandledByBureau = value; }
            }
            public BoolExt InventoriesHandledByBureau
            {
                get { return handledByBureau; }
                set { handledByBureau = value; }
            }

            /// <summary>
            /// True only for value 6 and Other. NotUsed, NotSelected and other sections' ids count
            /// as not selected.
            /// </summary>
            public bool AppIsSelected
            {
                get { return ((app == AppIdEnum.VismaInventory) || (app == AppIdEnum.Other)); }
            }

            /// <summary>
            /// Same shape as the accounting GetText but with "\r\n" between name and label.
            /// Example: App 6 and HandledByBureau True give the two-line program name, "\r\n", then
            /// "(Byrån)".
            /// </summary>
            public string GetText()
            {
                string returnStr = string.Empty;
                if (!AppIsSelected)
                    return returnStr;

                switch (app)
                {
                    case AppIdEnum.VismaInventory:
                        returnStr = "Visma\r\nAnläggningsregister";
                        break;
                    case AppIdEnum.Other:
                        returnStr = OtherInventory.NameOfOtherInventoryProgram;
                        break;
                }
                returnStr += "\r\n" + GetTextHandleBy(HandledByBureau);
                return returnStr;
            }

            /// <summary>
            /// Picks the voucher answer from the settings object matching App and maps True to "-
            /// SI-fil", False to "- manuellt" and NotSelected to empty.
            /// </summary>
            public string GetInvoiceVoucherSIEText()
            {
                BoolExt invoiceVoucherSIE = BoolExt.False;

                // Any App other than value 6, NotUsed and NotSelected included, reads from
                // OtherInventory; callers that must show nothing for those values check
                // AppIsSelected first.
                if (this.App == AppIdEnum.VismaInventory)
                {
                  invoiceVoucherSIE = VismaInventory.InvoiceVoucherSIE;
                }
                else
                {
                  invoiceVoucherSIE = OtherInventory.InvoiceVoucherSIE;
                }
                switch (invoiceVoucherSIE)
                {
                    case BoolExt.NotSelected:
                        return string.Empty;
                    case BoolExt.False:
                        return "Bokföringsorder - manuellt";
                    case BoolExt.True:
                        return "Bokföringsorder - SI-fil";
                }
                return string.Empty;
            }
            #endregion
            #endregion
            #region Visma Anläggningsregister
            public VismaInventoryData VismaInventory
            {
                get { return vismaInventory; }
                set { vismaInventory = value; }
            }
            #endregion
            #region Other Anläggningsregister

            public OtherInventoryData OtherInventory
            {
                get { return otherInventory; }
                set { otherInventory = value; }
            }
            #endregion

            #region Private stuff

            /// <summary>
            /// Left at the enum default 0, which is NotUsed, so a new InventoryData validates with
            /// no errors until App is set.
            /// </summary>
            private AppIdEnum app;
            private BoolExt handledByBureau = BoolExt.NotSelected;
            private VismaInventoryData vismaInventory = new VismaInventoryData();
            private OtherInventoryData otherInventory = new OtherInventoryData();
            #endregion

            #region Validation
            /// <summary>
            /// Same flow as the accounting Validate: NotUsed skips all checks, a missing program
            /// stops after one error, and a chosen program adds the HandledByBureau check and then
            /// the checks of its settings object.
            /// </summary>
            internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate)
            {
                if (this.App != AppIdEnum.NotUsed)
                {
                    if (!AppIsSelected)
                    {
                        addErrorDescriptionDelegate("Inventory.App", "Uppgift om vilket anlägggningsregister som används saknas.");
                    }
                    else
                    {
                        if (InventoriesHandledByBureau == BoolExt.NotSelected)
                        {
                            addErrorDescriptionDelegate("Inventory.InventoriesHandledByBureau", "Uppgift om vem som sköter anläggningsregistret saknas.");
                        }

                        switch (this.App)
                        {
                            case AppIdEnum.VismaInventory:
                                VismaInventory.Validate(addErrorDescriptionDelegate, "Inventory.VismaInventory");
                                break;

                            case AppIdEnum.Other:
                                OtherInventory.Validate(addErrorDescriptionDelegate, "Inventory.OtherInventory");
                                break;
                        }
                    }
                }
            }
            #endregion


            #region Visma Anläggningsregister
            /// <summary>
            /// Settings when App is value 6: a single tri-state voucher answer that Validate
            /// requires.
            /// </summary>
            public class VismaInventoryData : ICloneable
            {
                public object Clone()
                {
                    VismaInventoryData newObject = new VismaInventoryData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                public BoolExt InvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                /// <summary>
                /// Second name for the same field as InvoiceVoucherSIE; writing either changes
                /// both. Validate and its error key use this longer name.
                /// </summary>
                public BoolExt VismaInventoryInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region Validation
                /// <summary>
                /// NotSelected is the only failing value; both True and False count as answered.
                /// </summary>
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (VismaInventoryInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "VismaInventoryInvoiceVoucherSIE", "Uppgift om hur bokföringsorder överförs till bokföringssystemet saknas.");
                }
                #endregion
            }
            #endregion
            #region Other Anläggningsregister
            /// <summary>
            /// Settings when App is Other: the program name plus the same voucher answer; both are
            /// required by Validate.
            /// </summary>
            public class OtherInventoryData : ICloneable
            {
                public object Clone()
                {
                    OtherInventoryData newObject = new OtherInventoryData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                /// <summary>
                /// Forwards to OtherInventoryInvoiceVoucherSIE, so both names share one field.
                /// </summary>
                public BoolExt InvoiceVoucherSIE
                {
                    get { return OtherInventoryInvoiceVoucherSIE; }
                    set { OtherInventoryInvoiceVoucherSIE = value; }
                }
                public BoolExt OtherInventoryInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region NameOfOtherProgram
                private string nameOfOtherInventoryProgram;
                public string NameOfOtherInventoryProgram
                {
                    get { return nameOfOtherInventoryProgram; }
                    set { nameOfOtherInventoryProgram = value; }
                }
                #endregion

                #region Validation
                /// <summary>
                /// Checks the name and the voucher answer separately, so an Other program with
                /// neither answered gives two errors.
                /// </summary>
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if ((NameOfOtherInventoryProgram == null) || (NameOfOtherInventoryProgram.Length == 0))
                        addErrorDescriptionDelegate(propPrefix + "NameOfOtherInventoryProgram", "Uppgift om vilket anläggningsregister som används saknas.");

                    if (OtherInventoryInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "OtherInventoryInvoiceVoucherSIE", "Uppgift om hur bokföringsorder överförs till bokföringssystemet saknas.");
                }
                #endregion
            }
            #endregion
        }
        #endregion
        #region Class Memebers for SalaryData

        public SalaryData Salary = new SalaryData();

        /// <summary>
        /// Salary section; it offers values 7 and 8 and Other, each with its own settings object
        /// carrying a required voucher answer.
        /// </summary>
        public class SalaryData : ICloneable
        {
            #region Supporting Definitions Data
            [XmlIgnore]
            public List<AppInfo> Apps = new List<AppInfo>()
            {
              new AppInfo(AppIdEnum.VismaSalary,  "Visma Lön 100/300/600"),
              new AppInfo(AppIdEnum.VismaSalarySpecial,  "Visma Lön Special"),
              new AppInfo(AppIdEnum.Other, "Annat löneprogram"),
              new AppInfo(AppIdEnum.NotUsed, "<Används ej>")
            };
            #endregion

            #region General (all Salary Apps)

            public object Clone()
            {
                SalaryData newObject = new SalaryData();
                ObjectHelper.AssignViaReflection(newObject, this);
                newObject.VismaSalary = (VismaSalaryData)VismaSalary.Clone();
                newObject.VismaSalarySpecial = (VismaSalarySpecialData)VismaSalarySpecial.Clone();
                newObject.OtherSalary = (OtherSalaryData)OtherSalary.Clone();
                return newObject;
            }

            #region Members and Properties

            public AppIdEnum App
            {
                get { return app; }
                set { app = value; }
            }

            public BoolExt HandledByBureau
            {
                get { return SalariesHandledByBureau; }
                set { SalariesHandledByBureau = value; }
            }
            public BoolExt SalariesHandledByBureau
            {
                get { return handledByBureau; }
                set { handledByBureau = value; }
            }

            public bool AppIsSelected
            {
                get { return ((app == AppIdEnum.VismaSalary) || (app == AppIdEnum.VismaSalarySpecial) || (app == AppIdEnum.Other)); }
            }

            /// <summary>
            /// Example: App 8 with HandledByBureau False gives "Visma Lön Special\r\n(Kunden)".
            /// Value 7's name itself has a line break, so it spans two lines before the label.
            /// </summary>
            public string GetText()
            {
                string returnStr = string.Empty;
                if (!AppIsSelected)
                    return returnStr;

                switch (app)
                {
                    case AppIdEnum.VismaSalary:
                        returnStr = "Visma Lön\r\n100/300/600";
                        break;
                    case AppIdEnum.VismaSalarySpecial:
                        returnStr = "Visma Lön Special";
                        break;
                    case AppIdEnum.Other:
                        returnStr = OtherSalary.NameOfOtherSalaryProgram;
                        break;
                }
                returnStr += "\r\n" + GetTextHandleBy(HandledByBureau);
                return returnStr;
            }

            /// <summary>
            /// Voucher text chosen the same way as in the inventory section, with one more branch
            /// for value 8.
            /// </summary>
            public string GetInvoiceVoucherSIEText()
            {
                BoolExt invoiceVoucherSIE = BoolExt.False;

                // Values 7 and 8 read their own settings; every other App, NotUsed and NotSelected
                // included, falls to OtherSalary.
                if (this.App == AppIdEnum.VismaSalary)
                {
                    invoiceVoucherSIE = VismaSalary.InvoiceVoucherSIE;
                }
                else if (this.App == AppIdEnum.VismaSalarySpecial)
                {
                    invoiceVoucherSIE = VismaSalarySpecial.InvoiceVoucherSIE;
                }
                else
                {
                    invoiceVoucherSIE = OtherSalary.InvoiceVoucherSIE;
                }
                switch (invoiceVoucherSIE)
                {
                    case BoolExt.NotSelected:
                        return string.Empty;
                    case BoolExt.False:
                        return "Bokföringsorder - manuellt";
                    case BoolExt.True:
                        return "Bokföringsorder - SI-fil";
                }
                return string.Empty;
            }
            #endregion
            #endregion
            #region Visma Lön
            public VismaSalaryData VismaSalary
            {
                get { return vismaSalary; }
                set { vismaSalary = value; }
            }
            #endregion
            #region Visma Lön Special
            public VismaSalarySpecialData VismaSalarySpecial
            {
                get { return vismaSalarySpecial; }
                set { vismaSalarySpecial = value; }
            }
            #endregion
            #region Other Löneprogram

            public OtherSalaryData OtherSalary
            {
                get { return otherSalary; }
                set { otherSalary = value; }
            }
            #endregion

            #region Private stuff

            /// <summary>
            /// Defaults to 0 (NotUsed), so validation is skipped until App is set.
            /// </summary>
            private AppIdEnum app;
            private BoolExt handledByBureau = BoolExt.NotSelected;
            private VismaSalaryData vismaSalary = new VismaSalaryData();
            private VismaSalarySpecialData vismaSalarySpecial = new VismaSalarySpecialData();
            private OtherSalaryData otherSalary = new OtherSalaryData();
            #endregion

            #region Validation
            /// <summary>
            /// NotUsed skips all checks; otherwise a missing program stops after one error, and a
            /// chosen program is checked for HandledByBureau and then by its own settings object.
            /// </summary>
            internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate)
            {
                if (this.App != AppIdEnum.NotUsed)
                {
                    if (!AppIsSelected)
                    {
                        addErrorDescriptionDelegate("Salary.App", "Uppgift om vilket löneprogram som används saknas.");
                    }
                    else
                    {
                        if (SalariesHandledByBureau == BoolExt.NotSelected)
                        {
                            addErrorDescriptionDelegate("Salary.SalariesHandledByBureau", "Uppgift om vem som sköter lönerna saknas.");
                        }

                        switch (this.App)
                        {
                            case AppIdEnum.VismaSalary:
                                VismaSalary.Validate(addErrorDescriptionDelegate, "Salary.VismaSalary");
                                break;
                            case AppIdEnum.VismaSalarySpecial:
                                VismaSalarySpecial.Validate(addErrorDescriptionDelegate, "Salary.VismaSalarySpecial");
                                break;
                            case AppIdEnum.Other:
                                OtherSalary.Validate(addErrorDescriptionDelegate, "Salary.OtherSalary");
                                break;
                        }
                    }
                }
            }
            #endregion

            #region Visma Lön
            /// <summary>
            /// Settings for value 7: two bool options with no unanswered state, and the voucher
            /// answer, which is the only thing Validate checks.
            /// </summary>
            public class VismaSalaryData : ICloneable
            {
                public object Clone()
                {
                    VismaSalaryData newObject = new VismaSalaryData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                /// <summary>
                /// Neither this nor UsesVismaTravelClaim is read by any method in this class; they
                /// are only stored and cloned.
                /// </summary>
                public bool UsesVismaTimeStamp { get; set; }

                public bool UsesVismaTravelClaim { get; set; }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                public BoolExt InvoiceVoucherSIE
                {
                    get { return VismaSalaryInvoiceVoucherSIE; }
                    set { VismaSalaryInvoiceVoucherSIE = value; }
                }
                public BoolExt VismaSalaryInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region Validation
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (VismaSalaryInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "VismaSalaryInvoiceVoucherSIE", "Uppgift om hur bokföringsorder överförs till bokföringssystemet saknas.");
                }
                #endregion
            }
            #endregion
            #region Visma Lön Special
            public class VismaSalarySpecialData : ICloneable
            {
                public object Clone()
                {
                    VismaSalarySpecialData newObject = new VismaSalarySpecialData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                public BoolExt InvoiceVoucherSIE
                {
                    get { return VismaSalarySpecialInvoiceVoucherSIE; }
                    set { VismaSalarySpecialInvoiceVoucherSIE = value; }
                }
                public BoolExt VismaSalarySpecialInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region Validation
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (VismaSalarySpecialInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "VismaSalarySpecialInvoiceVoucherSIE", "Uppgift om hur bokföringsorder överförs till bokföringssystemet saknas.");
                }
                #endregion
            }
            #endregion
            #region Other Löneprogram
            /// <summary>
            /// Settings when the salary App is Other: the voucher answer and the program name, both
            /// required.
            /// </summary>
            public class OtherSalaryData : ICloneable
            {
                public object Clone()
                {
                    OtherSalaryData newObject = new OtherSalaryData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                public BoolExt InvoiceVoucherSIE
                {
                    get { return OtherSalaryInvoiceVoucherSIE; }
                    set { OtherSalaryInvoiceVoucherSIE = value; }
                }
                public BoolExt OtherSalaryInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region NameOfOtherProgram
                private string nameOfOtherSalaryProgram;
                public string NameOfOtherSalaryProgram
                {
                    get { return nameOfOtherSalaryProgram; }
                    set { nameOfOtherSalaryProgram = value; }
                }
                #endregion

                #region Validation
                /// <summary>
                /// Reports the voucher answer before the program name, the opposite order to the
                /// inventory and annual-accounting Other checks; callers that list errors in order
                /// see that difference.
                /// </summary>
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (OtherSalaryInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "OtherSalaryInvoiceVoucherSIE", "Uppgift om hur bokföringsorder överförs till bokföringssystemet saknas.");

                    if ((NameOfOtherSalaryProgram == null) || (NameOfOtherSalaryProgram.Length == 0))
                        addErrorDescriptionDelegate(propPrefix + "NameOfOtherSalaryProgram", "Uppgift om vilket löneprogram som används saknas.");
                }
                #endregion
            }
            #endregion
        }
        #endregion
        #region Class Memebers for TimeData

        public TimeData Time = new TimeData();

        /// <summary>
        /// Time section. Unlike the other areas it has no voucher answer; it has transfer flags
        /// instead, read through the UsesTransfer methods, which return false when App does not
        /// have the matching settings.
        /// </summary>
        public class TimeData : ICloneable
        {
            #region Supporting Definitions Data
            [XmlIgnore]
            public List<AppInfo> Apps = new List<AppInfo>()
            {
              new AppInfo(AppIdEnum.VismaTime,  "Visma Tid"),
              new AppInfo(AppIdEnum.Other, "Annat tidsredovisningsprogram"),
              new AppInfo(AppIdEnum.NotUsed, "<Används ej>")
            };
            #endregion
            #region General (all Time Apps)

            public object Clone()
            {
                TimeData newObject = new TimeData();
                ObjectHelper.AssignViaReflection(newObject, this);
                newObject.VismaTime = (VismaTimeData)VismaTime.Clone();
                newObject.OtherTime = (OtherTimeData)OtherTime.Clone();
                return newObject;
            }

            #region Members and Properties

            public AppIdEnum App
            {
                get { return app; }
                set { app = value; }
            }

            public BoolExt HandledByBureau
            {
                get { return TimeHandledByBureau; }
                set { TimeHandledByBureau = value; }
            }
            public BoolExt TimeHandledByBureau
            {
                get { return handledByBureau; }
                set { handledByBureau = value; }
            }

            public bool AppIsSelected
            {
                get { return ((app == AppIdEnum.VismaTime) || (app == AppIdEnum.Other)); }
            }

            public string GetText()
            {
                string returnStr = string.Empty;
                if (!AppIsSelected)
                    return returnStr;

                switch (app)
                {
                    case AppIdEnum.VismaTime:
                        returnStr = "Visma Tid";
                        break;
                    case AppIdEnum.Other:
                        returnStr = OtherTime.NameOfOtherTimeProgram;
                        break;
                }
                returnStr += "\r\n" + GetTextHandleBy(HandledByBureau);
                return returnStr;
            }

            /// <summary>
            /// Value 9 and Other each have a TransferInvoice flag; any other App gives false.
            /// </summary>
            public bool UsesTransferInvoice()
            {
                switch (app)
                {
                    case AppIdEnum.VismaTime:
                        return VismaTime.TransferInvoice;
                    case AppIdEnum.Other:
                        return OtherTime.TransferInvoice;
                }
                return false;
            }

            /// <summary>
            /// Only value 9 stores a TransferInvoiceVoucher flag, so Other and every remaining App
            /// give false.
            /// </summary>
            public bool UsesTransferInvoiceVoucher()
            {
                if (app == AppIdEnum.VismaTime)
                {
                    return VismaTime.TransferInvoiceVoucher;
                }
                return false;
            }

            /// <summary>
            /// Same dispatch as UsesTransferInvoice, using each settings object's
            /// TransferSalaryVoucher flag.
            /// </summary>
            public bool UsesTransferSalaryVoucher()
            {
                switch (app)
                {
                    case AppIdEnum.VismaTime:
                        return VismaTime.TransferSalaryVoucher;
                    case AppIdEnum.Other:
                        return OtherTime.TransferSalaryVoucher;
                }
                return false;
            }
            #endregion
            #endregion
            #region Visma Tid

            public VismaTimeData VismaTime
            {
                get { return vismaTime; }
                set { vismaTime = value; }
            }
            #endregion
            #region Other Tidsredovisningsprogram

            public OtherTimeData OtherTime
            {
                get { return otherTime; }
                set { otherTime = value; }
            }
            #endregion

            #region Private stuff

            private AppIdEnum app;
            private BoolExt handledByBureau = BoolExt.NotSelected;
            private VismaTimeData vismaTime = new VismaTimeData();
            private OtherTimeData otherTime = new OtherTimeData();
            #endregion

            #region Validation
            /// <summary>
            /// Value 9 has no checks of its own, so once HandledByBureau is answered only an Other
            /// program can add errors.
            /// </summary>
            internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate)
            {
                if (this.App != AppIdEnum.NotUsed)
                {
                    if (!AppIsSelected)
                    {
                        addErrorDescriptionDelegate("Time.App", "Uppgift om vilket tidsredovisningsprogram som används saknas.");
                    }
                    else
                    {
                        if (TimeHandledByBureau == BoolExt.NotSelected)
                        {
                            addErrorDescriptionDelegate("Time.TimeHandledByBureau", "Uppgift om vem som sköter tidsredovisningen saknas.");
                        }

                        // Only Other needs a program name; value 9's settings are all bools with
                        // no unanswered state.
                        if (this.App == AppIdEnum.Other)
                        {
                            OtherTime.Validate(addErrorDescriptionDelegate, "Time.OtherTime");
                        }
                    }
                }
            }
            #endregion

            #region Visma Tid
            /// <summary>
            /// Settings for value 9: four bool options with no validation; UsesVismaWebbTime is not
            /// read by any method in this class.
            /// </summary>
            public class VismaTimeData : ICloneable
            {
                public object Clone()
                {
                    VismaTimeData newObject = new VismaTimeData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                public bool UsesVismaWebbTime { get; set; }

                public bool TransferInvoice { get; set; }

                public bool TransferInvoiceVoucher { get; set; }

                public bool TransferSalaryVoucher { get; set; }
            }
            #endregion
            #region Other Tidsredovisningsprogram
            /// <summary>
            /// Settings when the time App is Other: the program name, required by Validate, and two
            /// transfer flags read by TimeData.
            /// </summary>
            public class OtherTimeData : ICloneable
            {
                public object Clone()
                {
                    OtherTimeData newObject = new OtherTimeData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region NameOfOtherProgram
                private string nameOfOtherTimeProgram;
                public string NameOfOtherTimeProgram
                {
                    get { return nameOfOtherTimeProgram; }
                    set { nameOfOtherTimeProgram = value; }
                }
                #endregion

                public bool TransferInvoice { get; set; }

                public bool TransferSalaryVoucher { get; set; }

                #region Validation
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if ((NameOfOtherTimeProgram == null) || (NameOfOtherTimeProgram.Length == 0))
                        addErrorDescriptionDelegate(propPrefix + "NameOfOtherTimeProgram", "Uppgift om vilket tidsredovisningsprogram som används saknas.");
                }
                #endregion
            }
            #endregion
        }
        #endregion
        #region Class Memebers for AnnualAccountingData

        public AnnualAccountingData AnnualAccounting = new AnnualAccountingData();

        /// <summary>
        /// Annual accounting section; it has the same structure as the inventory section, but its
        /// voucher texts speak of closing transactions instead of bookkeeping orders.
        /// </summary>
        public class AnnualAccountingData : ICloneable
        {
            #region Supporting Definitions Data
            [XmlIgnore]
            public List<AppInfo> Apps = new List<AppInfo>()
            {
              new AppInfo(AppIdEnum.VismaAnnualAccounting,  "Visma Bokslut"),
              new AppInfo(AppIdEnum.Other, "Annat bokslutsprogram"),
              new AppInfo(AppIdEnum.NotUsed, "<Används ej>")
            };
            #endregion
            #region General (all AnnualAccounting Apps)

            public object Clone()
            {
                AnnualAccountingData newObject = new AnnualAccountingData();
                ObjectHelper.AssignViaReflection(newObject, this);
                newObject.VismaAnnualAccounting = (VismaAnnualAccountingData)VismaAnnualAccounting.Clone();
                newObject.OtherAnnualAccounting = (OtherAnnualAccountingData)OtherAnnualAccounting.Clone();
                return newObject;
            }

            #region Members and Properties

            public AppIdEnum App
            {
                get { return app; }
                set { app = value; }
            }

            public BoolExt HandledByBureau
            {
                get { return AnnualAccountingHandledByBureau; }
                set { AnnualAccountingHandledByBureau = value; }
            }
            public BoolExt AnnualAccountingHandledByBureau
            {
                get { return handledByBureau; }
                set { handledByBureau = value; }
            }

            public bool AppIsSelected
            {
                get { return ((app == AppIdEnum.VismaAnnualAccounting) || (app == AppIdEnum.Other)); }
            }

            public string GetText()
            {
                string returnStr = string.Empty;
                if (!AppIsSelected)
                    return returnStr;

                switch (app)
                {
                    case AppIdEnum.VismaAnnualAccounting:
                        returnStr = "Visma Bokslut";
                        break;
                    case AppIdEnum.Other:
                        returnStr = OtherAnnualAccounting.NameOfOtherAnnualAccountingProgram;
                        break;
                }
                returnStr += "\r\n" + GetTextHandleBy(HandledByBureau);
                return returnStr;
            }

            /// <summary>
            /// Any App other than value 10 reads from OtherAnnualAccounting, so callers that must
            /// show nothing for NotUsed check AppIsSelected first. True gives the "- SI-fil" text,
            /// False "- manuellt" and NotSelected empty.
            /// </summary>
            public string GetInvoiceVoucherSIEText()
            {
                BoolExt invoiceVoucherSIE = BoolExt.False;

                if (this.App == AppIdEnum.VismaAnnualAccounting)
                {
                    invoiceVoucherSIE = VismaAnnualAccounting.InvoiceVoucherSIE;
                }
                else
                {
                    invoiceVoucherSIE = OtherAnnualAccounting.InvoiceVoucherSIE;
                }
                switch (invoiceVoucherSIE)
                {
                    case BoolExt.NotSelected:
                        return string.Empty;
                    case BoolExt.False:
                        return "Bokslutstransaktioner - manuellt";
                    case BoolExt.True:
                        return "Bokslutstransaktioner - SI-fil";
                }
                return string.Empty;
            }
            #endregion
            #endregion
            #region Visma Bokslut
            public VismaAnnualAccountingData VismaAnnualAccounting
            {
                get { return vismaAnnualAccounting; }
                set { vismaAnnualAccounting = value; }
            }
            #endregion
            #region Other Bokslutsprogram

            public OtherAnnualAccountingData OtherAnnualAccounting
            {
                get { return otherAnnualAccounting; }
                set { otherAnnualAccounting = value; }
            }
            #endregion

            #region Private stuff

            private AppIdEnum app;
            private BoolExt handledByBureau = BoolExt.NotSelected;
            private VismaAnnualAccountingData vismaAnnualAccounting = new VismaAnnualAccountingData();
            private OtherAnnualAccountingData otherAnnualAccounting = new OtherAnnualAccountingData();
            #endregion

            #region Validation
            /// <summary>
            /// NotUsed skips all checks; a chosen program is checked for HandledByBureau and then
            /// by its own settings object.
            /// </summary>
            internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate)
            {
                if (this.App != AppIdEnum.NotUsed)
                {
                    if (!AppIsSelected)
                    {
                        addErrorDescriptionDelegate("AnnualAccounting.App", "Uppgift om vilket bokslutsprogram som används saknas.");
                    }
                    else
                    {
                        if (AnnualAccountingHandledByBureau == BoolExt.NotSelected)
                        {
                            addErrorDescriptionDelegate("AnnualAccounting.AnnualAccountingHandledByBureau", "Uppgift om vem som sköter bokslutet saknas.");
                        }

                        switch (this.App)
                        {
                            case AppIdEnum.VismaAnnualAccounting:
                                VismaAnnualAccounting.Validate(addErrorDescriptionDelegate, "AnnualAccounting.VismaAnnualAccounting");
                                break;

                            case AppIdEnum.Other:
                                OtherAnnualAccounting.Validate(addErrorDescriptionDelegate, "AnnualAccounting.OtherAnnualAccounting");
                                break;
                        }
                    }
                }
            }
            #endregion


            #region Visma Bokslut
            /// <summary>
            /// Settings for value 10: one tri-state answer, required by Validate, on how closing
            /// transactions reach bookkeeping.
            /// </summary>
            public class VismaAnnualAccountingData : ICloneable
            {
                public object Clone()
                {
                    VismaAnnualAccountingData newObject = new VismaAnnualAccountingData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                public BoolExt InvoiceVoucherSIE
                {
                    get { return AnnualAccountingInvoiceVoucherSIE; }
                    set { AnnualAccountingInvoiceVoucherSIE = value; }
                }
                public BoolExt AnnualAccountingInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region Validation
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if (AnnualAccountingInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "AnnualAccountingInvoiceVoucherSIE", "Uppgift om hur bokslutstransaktioner överförs till bokföringssystemet saknas.");
                }
                #endregion
            }
            #endregion
            #region Other Bokslutsprogram
            /// <summary>
            /// Settings when the App is Other: the program name and the transfer answer, each
            /// reported separately when missing.
            /// </summary>
            public class OtherAnnualAccountingData : ICloneable
            {
                public object Clone()
                {
                    OtherAnnualAccountingData newObject = new OtherAnnualAccountingData();
                    ObjectHelper.AssignViaReflection(newObject, this);
                    return newObject;
                }

                #region InvoiceVoucherSIE
                private BoolExt invoiceVoucherSIE = BoolExt.NotSelected;
                public BoolExt InvoiceVoucherSIE
                {
                    get { return OtherAnnualAccountingInvoiceVoucherSIE; }
                    set { OtherAnnualAccountingInvoiceVoucherSIE = value; }
                }
                public BoolExt OtherAnnualAccountingInvoiceVoucherSIE
                {
                    get { return invoiceVoucherSIE; }
                    set { invoiceVoucherSIE = value; }
                }
                #endregion

                #region NameOfOtherProgram
                private string nameOfOtherAnnualAccountingProgram;
                public string NameOfOtherAnnualAccountingProgram
                {
                    get { return nameOfOtherAnnualAccountingProgram; }
                    set { nameOfOtherAnnualAccountingProgram = value; }
                }
                #endregion

                #region Validation
                internal void Validate(AddErrorDescriptionDelegate addErrorDescriptionDelegate, string propPrefix)
                {
                    if ((NameOfOtherAnnualAccountingProgram == null) || (NameOfOtherAnnualAccountingProgram.Length == 0))
                        addErrorDescriptionDelegate(propPrefix + "NameOfOtherAnnualAccountingProgram", "Uppgift om vilket bokslutsprogram som används saknas.");

                    if (OtherAnnualAccountingInvoiceVoucherSIE == BoolExt.NotSelected)
                        addErrorDescriptionDelegate(propPrefix + "OtherAnnualAccountingInvoiceVoucherSIE", "Uppgift om hur bokslutstransaktioner överförs till bokföringssystemet saknas.");
                }
                #endregion
            }
            #endregion
        }
        #endregion

        #region AdditionalTextDataInformation
        /// <summary>
        /// Free text kept with the description; it starts empty, not null, and no Validate checks
        /// it.
        /// </summary>
        private string extraText = string.Empty;

        public string ExtraText
        {
            get { return extraText; }
            set { extraText = value; }
        }

        /// <summary>
        /// Plain stored strings that Clone copies along with the rest; nothing in this class sets
        /// or reads them.
        /// </summary>
        public string SavedByApplication { get; set; }
        public string SavedByVersion { get; set; }
        #endregion

        /// <summary>
        /// Fills a new root object by reflection, then replaces all six sections with their own
        /// clones, which in turn clone their settings objects, so the copy shares no section or
        /// settings object with the source.
        /// </summary>
        public object Clone()
        {
            SysDocDefHandler newObject = new SysDocDefHandler();
            ObjectHelper.AssignViaReflection(newObject, this);
            newObject.Info = (InfoData)Info.Clone();
            newObject.Accounting = (AccountingData)Accounting.Clone();
            newObject.Inventory = (InventoryData)Inventory.Clone();
            newObject.Salary = (SalaryData)Salary.Clone();
            newObject.Time = (TimeData)Time.Clone();
            newObject.AnnualAccounting = (AnnualAccountingData)AnnualAccounting.Clone();
            return newObject;
        }

        #region AppInfo

        /// <summary>
        /// True only for an explicit NotUsed; NotSelected and every program value give false.
        /// </summary>
        public bool IsAccountingAppNotUsed
        {
            get { return (Accounting.App == AppIdEnum.NotUsed); }
        }
        #endregion

        /// <summary>
        /// Callback that each Validate calls once per missing answer, with a dotted property key
        /// and a message. Validate returns nothing itself, so a run with no callback calls means
        /// every required answer is present.
        /// </summary>
        internal delegate void AddErrorDescriptionDelegate(string propertyName, string errorText);

        /// <summary>
        /// Shared by every section's GetText: False gives "(Kunden)", True gives "(Byrån)", and
        /// NotSelected or any value outside the enum gives empty, which leaves GetText with a
        /// trailing separator.
        /// </summary>
        public static string GetTextHandleBy(BoolExt handledBy)
        {
            switch (handledBy)
            {
                case BoolExt.NotSelected:
                    return string.Empty;
                case BoolExt.False:
                    return "(Kunden)";
                case BoolExt.True:
                    return "(Byrån)";
            }
            return string.Empty;
        }

        /// <summary>
        /// Text for how accounting transactions are posted, keyed on Accounting.App. For value 1 it
        /// is empty unless the bookkeeping journal is used; otherwise adminBookKeepingJournal is
        /// put at the front. Example: 5 with BookKeepingJournalAutomatic True gives "5 Utskrift av
        /// journaler -&gt;\r\nautomatisk bokföring.", and NotSelected gives empty through
        /// BoolExt2Txt.
        /// </summary>
        internal string GetAccountingInfoText(int adminBookKeepingJournal)
        {
            switch (Accounting.App)
            {
                case AppIdEnum.VismaAdministration:
                    if (Accounting.Admin.UsesBookKeepingJournal)
                    {
                        return Accounting.Admin.BoolExt2Txt(Accounting.Admin.BookKeepingJournalAutomatic, $"{adminBookKeepingJournal} Utskrift av journaler ->\r\nautomatisk bokföring.", $"{adminBookKeepingJournal} Utskrift av journaler ->\r\nmanuell bokföring.");
                    }
                    else
                    {
                        return string.Empty;
                    }

                // Values 2 and 3 share the same text.
                case AppIdEnum.VismaCompact:
                    return "Transaktioner bokförs automatiskt.";
                case AppIdEnum.VismaBravarelEkonomi:
                    return "Transaktioner bokförs automatiskt.";
                // Bokföring & Fakturering posts directly, while Compact and Bravarel Ekonomi post
                // automatically. The two texts differ on purpose; don't merge these cases.
                case AppIdEnum.VismaAvendoeEkonomi:
                    return "Transaktioner bokförs direkt.";
                case AppIdEnum.Other:
                    return string.Empty;
                case AppIdEnum.NotSelected:
                default:
                    return string.Empty;
            }
        }


        #region Converters
        /// <summary>
        /// Static shared instance of the converter below, so bindings can point at one object
        /// instead of each creating its own.
        /// </summary>
        public static AppIdEnumBoolConverter AppIdEnumBool = new AppIdEnumBoolConverter();

        /// <summary>
        /// One-way converter for bindings: it tells whether an AppIdEnum names an actual program.
        /// </summary>
        [ValueConversion(typeof(AppIdEnum), typeof(bool))]
        public class AppIdEnumBoolConverter : IValueConverter
        {
            /// <summary>
            /// True for every AppIdEnum except NotSelected and NotUsed, Other and other sections'
            /// ids included. A value that is not an AppIdEnum, null or a plain int for example,
            /// gives false.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo cultureDontUse)
            {
                if (value is AppIdEnum)
                {
                    AppIdEnum appId = (AppIdEnum)value;
                    return ((appId != AppIdEnum.NotSelected) && (appId != AppIdEnum.NotUsed));
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Hands the bound value back unchanged and does not turn a bool back into an
            /// AppIdEnum.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureDontUse)
            {
                return value;
            }
        }
        #endregion
    }
}
