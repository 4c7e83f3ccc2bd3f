using System.Net.Mail;
using System.Printing.IndexedProperties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Bureau.Info;
using Bureau.Integration.Sie;
using Bureau.Lon;
using Bureau.Microsoft;
using Bureau.Mucs;
using Bureau.UserControls;
using Bureau.vService;
using BureauDB40;
using BureauInterop;
using BureauOnlineServices;
using BureauUserManagement.Util;
using BureauXchange.Util;
using KlientDLL;
using KlientDLL.Kund;
using KlientDLL.OnlineServices.LoginToken;
using KlientDLL.vo.common;
using Microsoft.Win32;
using Notes;
using Util;
using Visma.Online.Bureau.vCustomer.Misc;
using Visma.Online.Comm;
using VismaWordMailMerge;
using WPFUtil.Controls;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.General;
using WPFUtil.WindowSupport;
using WPFUtil.Wordprocessing;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for CustomerFormSuc.xaml
    /// </summary>
    public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, IDragDropSupport
    {
        // Header
        internal System.Windows.Controls.Grid SurroundingGrid;
        /// <summary>
        /// The fields below hold the named elements of the form layout. Each one must keep the same
        /// name as its element in the layout, or it stays null and the event wiring in
        /// ConnectLayoutEvents fails.
        /// </summary>
        internal System.Windows.Controls.DockPanel HeaderTabDockPanel;
        internal System.Windows.Controls.Label hdrCustName;
        internal WPFUtil.Controls.ImageButton smsBtn;
        internal WPFUtil.Controls.ImageButton emailBtn;
        internal System.Windows.Controls.Label hdrPhoneLabel;
        internal System.Windows.Controls.Label hdrPhone;
        internal System.Windows.Controls.DockPanel HeaderTab2DockPanel;
        internal System.Windows.Controls.Label hdrCustRespLabel;
        internal System.Windows.Controls.Label hdrCustResp;
        internal WPFUtil.Controls.ImageButton custRespSmsBtn;
        internal WPFUtil.Controls.ImageButton custRespEmailBtn;
        internal System.Windows.Controls.Label hdrContactLabel;
        internal System.Windows.Controls.Label hdrContact;
        internal WPFUtil.Controls.ImageButton contactNameSmsBtn;
        internal WPFUtil.Controls.ImageButton contactNameEmailBtn;
        internal System.Windows.Controls.TabControl tabControlCustomer;

        // Status tab
        internal System.Windows.Controls.TabItem custStatusTabItem;
        internal System.Windows.Controls.Grid custStatusSurroundingGrid;

        // Basic info tab
        internal System.Windows.Controls.TabItem custBasicInfoTabItem;
        internal System.Windows.Controls.Grid custBasicInfoSurroundingGrid;
        internal System.Windows.Controls.StackPanel ExpandersGrid;
        internal System.Windows.Controls.GroupBox GroupBoxCustBasicInfo;
        internal System.Windows.Controls.Grid GridCustSurroundingBasic;
        internal System.Windows.Controls.Grid GridCustBasicInfo1;
        /// <summary>
        /// The DBField controls are the inputs bound to customer database fields. The plain Labels
        /// beside them only caption them.
        /// </summary>
        internal DBFieldTextBox CustomerNo;
        internal System.Windows.Controls.Label CompanyNameLabel;
        /// <summary>
        /// CompanyLabelCompulsory and LastNameLabelCompulsory mark the two name fields that must be
        /// filled in.
        /// </summary>
        internal System.Windows.Controls.Label CompanyLabelCompulsory;
        internal DBFieldTextBox CompanyName;
        /// <summary>
        /// OrgNoLabel and PersonalNoLabel both caption the single OrgNo box.
        /// </summary>
        internal System.Windows.Controls.Label OrgNoLabel;
        internal System.Windows.Controls.Label PersonalNoLabel;
        internal DBFieldTextBox OrgNo;
        internal System.Windows.Controls.Label FirstNameLabel;
        internal DBFieldTextBox FirstName;
        internal System.Windows.Controls.Label LastNameLabel;
        internal System.Windows.Controls.Label LastNameLabelCompulsory;
        internal DBFieldTextBox LastName;
        internal System.Windows.Controls.Grid GridCustBasicInfo2;
        internal System.Windows.Controls.Label StatusLabel;
        internal DBFieldComboDialog CustomerStatus;
        internal System.Windows.Controls.Label CustomerTypeLabel;
        internal DBFieldComboDialog CustomerType;
        internal System.Windows.Controls.Label CustRespLabel;
        internal DBFieldComboDialog CustomerResp;

        // Address
        internal System.Windows.Controls.Expander AddressExpander;
        internal System.Windows.Controls.Grid GridCustSurroundingAddress;
        internal System.Windows.Controls.Grid GridCustAddressInfo;
        internal System.Windows.Controls.Label AddressLabel;
        internal DBFieldTextBox Address;
        internal System.Windows.Controls.Label Address2Label;
        internal DBFieldTextBox Address2;
        internal System.Windows.Controls.Label VisitingAddressLabel;
        internal DBFieldTextBox VisitingAddress;
        internal System.Windows.Controls.Label ZipCodeLabel;
        internal System.Windows.Controls.Grid GridCustCity;
        internal DBFieldTextBox ZipCode;
        internal System.Windows.Controls.Label CityLabel;
        internal DBFieldTextBox City;
        internal System.Windows.Controls.Label CountryLabel;
        internal DBFieldComboDialog Country;
        internal System.Windows.Controls.Grid GridCustAddressInfo2;
        internal System.Windows.Controls.Label PhoneLabel;
        internal DBFieldTextBox Phone;
        internal System.Windows.Controls.Label Phone2Label;
        internal DBFieldTextBox Phone2;
        internal System.Windows.Controls.Label PhoneMobileLabel;
        internal DBFieldTextBox PhoneMobile;
        internal System.Windows.Controls.Label FaxLabel;
        internal DBFieldTextBox Fax;
        internal System.Windows.Controls.Label EmailLabel;
        internal DBFieldTextBox Email;
        internal System.Windows.Controls.Label HomePageLabel;
        internal DBFieldTextBox HomePage;

        // Other info
        internal System.Windows.Controls.Expander MoreExpander;
        internal System.Windows.Controls.Grid GridCustSurroundingOtherInfo;
        internal System.Windows.Controls.Grid GridCustOtherInfo;
        internal System.Windows.Controls.Label CustCatLabel;
        internal DBFieldComboDialog CustomerCategory;
        internal System.Windows.Controls.Label LineOfTradeIdLabel;
        internal DBFieldComboDialog LineOfTrade;
        internal System.Windows.Controls.Label SortKeyLabel;
        internal DBFieldTextBox SortKey;
        internal System.Windows.Controls.Label ShortNameLabel;
        internal DBFieldTextBox ShortName;
        internal System.Windows.Controls.Label DistrictCodeLabel;
        internal DBFieldTextBox DistrictCode;
        internal System.Windows.Controls.Grid GridCustOtherInfo2;
        internal System.Windows.Controls.Label VATLabel;
        internal DBFieldTextBox VAT;
        internal System.Windows.Controls.Label CreditLimitLabel;
        internal DBFieldTextBox CreditLimit;
        internal System.Windows.Controls.Label BGLabel;
        internal DBFieldTextBox BG;
        internal System.Windows.Controls.Label PGLabel;
        internal DBFieldTextBox PG;
        internal System.Windows.Controls.Label EANLabel;
        internal DBFieldTextBox EAN;
        internal System.Windows.Controls.Expander Integration;
        internal DBFieldCheckBox UpdateAdminCheckBox;
        internal DBFieldCheckBox UpdateTidCheckBox;

        // More tab
        internal System.Windows.Controls.TabItem custMoreTabItem;
        internal System.Windows.Controls.DockPanel custMoreSurroundingDockPanel;
        internal System.Windows.Controls.Expander CustomerInformation;
        internal System.Windows.Controls.Grid GridCustSurroundingBasicVU;
        internal System.Windows.Controls.Grid GridCustBasicInfo1VU;
        internal System.Windows.Controls.Label FiscalYearLabel;
        internal System.Windows.Controls.Grid GridFiscalYear;
        /// <summary>
        /// These two rows are named so that code can reach the fiscal year layout by name.
        /// </summary>
        internal System.Windows.Controls.RowDefinition GridFiscalYearRow_1;
        internal System.Windows.Controls.RowDefinition GridFiscalYearRow_2;
        /// <summary>
        /// The fiscal year start and end are shown in text boxes next to FiscalYearBtn, which is
        /// wired to Handle_FiscalYearBtn.
        /// </summary>
        internal DBFieldTextBox DisplayFiscalYearStart;
        internal DBFieldTextBox DisplayFiscalYearEnd;
        internal System.Windows.Controls.Button FiscalYearBtn;
        internal System.Windows.Controls.Label VATPeriodLabel;
        internal DBFieldComboDialog VATPeriod;
        internal System.Windows.Controls.Label PeriodicSummaryPeriodLabel;
        internal DBFieldComboDialog PeriodicSummaryPeriod;
        internal System.Windows.Controls.Label GroupParentLabel;
        internal System.Windows.Controls.TextBlock GroupParentText;
        internal DBFieldComboDialog GroupParentCustomer;
        internal System.Windows.Controls.Label CivilStatusLabel;
        internal DBFieldComboDialog CivilStatus;
        internal System.Windows.Controls.Label SpousePNoLabel;
        internal DBFieldTextBox SpousePNo;
        internal System.Windows.Controls.Label DeathYearLabel;
        internal DBFieldTextBox DeathYear;
        internal System.Windows.Controls.Label NoOfEmployeesLabel;
        internal System.Windows.Controls.Label FemaleEmplLabel;
        /// <summary>
        /// FemaleEmpl, MaleEmpl and SumOfEmployees are separate DBField boxes. Nothing in this file
        /// ties the sum to the other two.
        /// </summary>
        internal DBFieldTextBox FemaleEmpl;
        internal System.Windows.Controls.Label MaleEmplLabel;
        internal DBFieldTextBox MaleEmpl;
        internal System.Windows.Controls.Label SumOfEmployeesLabel;
        internal DBFieldTextBox SumOfEmployees;
        internal System.Windows.Controls.Button BoardCommission;
        internal System.Windows.Controls.Label StocksLabel;
        internal System.Windows.Controls.Grid GridStocks;
        internal System.Windows.Controls.Label NoOfStocksLabel;
        internal System.Windows.Controls.Label VoteStocksLabel;
        internal System.Windows.Controls.Label QuoteStocksLabel;
        internal System.Windows.Controls.Label AStocksLabel;
        internal System.Windows.Controls.Grid GridAStocks;
        /// <summary>
        /// The share grid has one row per share class, A and B. Each row holds the number of
        /// shares, the votes and the nominal value.
        /// </summary>
        internal DBFieldTextBox StocksA;
        internal DBFieldTextBox VotesA;
        internal DBFieldTextBox NomValueA;
        internal System.Windows.Controls.Label BStocksLabel;
        internal System.Windows.Controls.Grid GridBStocks;
        internal DBFieldTextBox StocksB;
        internal DBFieldTextBox VotesB;
        internal DBFieldTextBox NomValueB;
        internal System.Windows.Controls.Grid GridCustBasicInfo2VU;
        internal System.Windows.Controls.Label MotherOrgNoLabel;
        internal System.Windows.Controls.Grid GridMotherOrgNo;
        internal DBFieldComboDialog MotherOrgNo;
        internal System.Windows.Controls.Button MotherDaughterBtn;
        internal System.Windows.Controls.Label BoardSiteLabel;
        internal DBFieldTextBox BoardSite;
        internal System.Windows.Controls.Expander userFieldExpander;
        internal UserFieldsUserControl userFieldsUserControl;

        // Missions tab
        internal System.Windows.Controls.TabItem custMissionsTabItem;
        internal System.Windows.Controls.Grid custMissionsSurroundingGrid;
        internal CustomerMissionsUserControl customerMissionsUC;

        // Start tab (applications and online services)
        internal System.Windows.Controls.TabItem custStartTabItem;
        internal System.Windows.Controls.Grid custStartSurroundingGrid;
        /// <summary>
        /// Some applications have a check box and a radio button. The ones from cbAnlaggning onward
        /// have only a check box.
        /// </summary>
        internal DBFieldCheckBox cbAdmin;
        internal DBFieldRadioButton rbAdmin;
        internal System.Windows.Controls.Button adminBtn;
        internal DBFieldCheckBox cbBravarel;
        internal DBFieldRadioButton rbBravarel;
        internal System.Windows.Controls.Button bravarelBtn;
        internal DBFieldCheckBox cbCompact;
        internal DBFieldRadioButton rbCompact;
        internal System.Windows.Controls.Button compactBtn;
        internal DBFieldCheckBox cbFirma;
        internal DBFieldRadioButton rbFirma;
        internal System.Windows.Controls.Button firmaBtn;
        internal DBFieldCheckBox cbLon600;
        internal DBFieldRadioButton rbLon600;
        internal System.Windows.Controls.Button lon600Btn;
        internal DBFieldCheckBox cbLonSpecial;
        internal DBFieldRadioButton rbLonSpecial;
        internal System.Windows.Controls.Button lonSpecialBtn;
        internal DBFieldCheckBox cbAnlaggning;
        internal System.Windows.Controls.Button anlaggningBtn;
        internal DBFieldCheckBox cbBokslut;
        internal System.Windows.Controls.Button bokslutBtn;
        internal DBFieldCheckBox cbKoncern;
        internal System.Windows.Controls.Button koncernBtn;
        internal DBFieldCheckBox cbAnalys;
        internal System.Windows.Controls.Button analysBtn;
        internal DBFieldCheckBox cbRevision;
        internal System.Windows.Controls.Button revisionBtn;
        internal DBFieldCheckBox cbSkatt;
        internal System.Windows.Controls.Button skattBtn;
        /// <summary>
        /// The online services are numbered 1 to 9. Each has a label, a read-more link, a text box,
        /// an application button and an invite button.
        /// </summary>
        internal System.Windows.Controls.Label lblOnlineService1;
        internal HyperLinkTextBlock tblReadMoreTegner;
        internal System.Windows.Controls.TextBox txbOnlineService1;
        internal System.Windows.Controls.Button tegnerBtn;
        internal System.Windows.Controls.Button tegnerBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService2;
        internal HyperLinkTextBlock tblReadMoreeEFakturering;
        internal System.Windows.Controls.TextBox txbOnlineService2;
        internal System.Windows.Controls.Button eEFaktureringBtn;
        internal System.Windows.Controls.Button eEFaktureringBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService3;
        internal HyperLinkTextBlock tblReadMoreEkonomioversikt;
        internal System.Windows.Controls.TextBox txbOnlineService3;
        internal System.Windows.Controls.Button ekonomioversiktBtn;
        internal System.Windows.Controls.Button ekonomioversiktBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService4;
        internal HyperLinkTextBlock tblReadMoreResaStampla;
        internal System.Windows.Controls.TextBox txbOnlineService4;
        internal System.Windows.Controls.Button resaStamplaBtn;
        internal System.Windows.Controls.Button resaStamplaBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService5;
        internal HyperLinkTextBlock tblReadMoreCompanyExpense;
        internal System.Windows.Controls.TextBox txbOnlineService5;
        internal System.Windows.Controls.Button companyExpenseBtn;
        internal System.Windows.Controls.Button companyExpenseBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService6;
        internal HyperLinkTextBlock tblAutoInvoice;
        internal System.Windows.Controls.TextBox txbOnlineService6;
        internal System.Windows.Controls.Button autoInvoiceBtn;
        internal System.Windows.Controls.Button autoInvoiceBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService7;
        internal HyperLinkTextBlock tblReadMoreMobilScanner;
        internal System.Windows.Controls.TextBox txbOnlineService7;
        internal System.Windows.Controls.Button mobilScannerBtn;
        internal System.Windows.Controls.Button mobilScannerBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService8;
        internal HyperLinkTextBlock tblReadMoreKundfaktura;
        internal System.Windows.Controls.TextBox txbOnlineService8;
        internal System.Windows.Controls.Button kundfakturaBtn;
        internal System.Windows.Controls.Button kundfakturaBjudInBtn;
        internal System.Windows.Controls.Label lblOnlineService9;
        internal HyperLinkTextBlock tblReadMoreWebbfaktura;
        internal System.Windows.Controls.TextBox txbOnlineService9;
        internal System.Windows.Controls.Button webbfakturaBtn;
        internal System.Windows.Controls.Button webbfakturaBjudInBtn;
        internal HyperLinkTextBlock tblBringUpCollaborationList;

        // Contacts tab
        internal System.Windows.Controls.TabItem custContactsTabItem;
        internal System.Windows.Controls.Grid custContactsSurroundingGrid;
        internal CustomerPersonsUserControl customerPersonsUC;

        // Notes tab
        internal System.Windows.Controls.TabItem custNotesTabItem;
        internal System.Windows.Controls.Grid custNotesSurroundingGrid;
        internal NoteUserControl noteUC;

        // SMS and e-mail tabs
        internal System.Windows.Controls.TabItem custSMSTabItem;
        internal System.Windows.Controls.Grid custSMSSurroundingGrid;
        internal System.Windows.Controls.TabItem custEmailTabItem;
        internal System.Windows.Controls.Grid custEmailSurroundingGrid;

        // Documents tab
        internal System.Windows.Controls.TabItem custDocumentTabItem;
        internal System.Windows.Controls.Grid custDocumentSurroundingGrid;
        internal WPFUtil.Controls.ImageButton newDocument;
        internal WPFUtil.Controls.ImageButton newDirectory;
        internal WPFUtil.Controls.ImageButton sendDocument;
        internal System.Windows.Controls.ScrollViewer foldersScrollViewer;
        internal System.Windows.Controls.TreeView foldersTree;
        internal System.Windows.Controls.GridSplitter gridSplitter;
        internal WPFUtil.Controls.ImageButton imgCurrentFolder;
        internal System.Windows.Controls.Label CurrentFolder;
        internal ExtDataGrid filesGrid;
        internal System.Windows.Controls.MenuItem menuInFileNewDocument;
        internal System.Windows.Controls.MenuItem menuOpenSelectedFile;
        internal System.Windows.Controls.MenuItem menuSendDocument;
        internal System.Windows.Controls.MenuItem menuEditFileName;
        internal System.Windows.Controls.MenuItem menuDeleteDokument;
        internal System.Windows.Controls.MenuItem menuCutFile;
        internal System.Windows.Controls.MenuItem menuCopyFile;
        internal System.Windows.Controls.MenuItem menuPasteFile;
        /// <summary>
        /// btnSave is declared here but gets no handler in ConnectLayoutEvents.
        /// </summary>
        internal System.Windows.Controls.Button btnSave;

        /// <summary>
        /// Attaches the event handlers declared by the form layout.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            // The form has no CLR Scroll event, so the routed ScrollBar.ScrollEvent is caught here
            // as it bubbles up from any scroll bar inside the form. Because handledEventsToo is
            // not passed, a scroll that a child control has already marked as handled never
            // reaches FormSucBase_Scroll.
            AddHandler(System.Windows.Controls.Primitives.ScrollBar.ScrollEvent,
                new System.Windows.Controls.Primitives.ScrollEventHandler(FormSucBase_Scroll));

            // The header SMS and e-mail buttons come in three pairs: the customer, the responsible
            // person and the contact. Each pair has its own handlers, so the right phone number or
            // address is used for each one.
            smsBtn.Click += PhoneMobileBtn_Click;
            emailBtn.Click += EmailBtn_Click;
            custRespSmsBtn.Click += CustRespPhoneMobileBtn_Click;
            custRespEmailBtn.Click += CustRespEmailBtn_Click;
            contactNameSmsBtn.Click += ContactNamePhoneMobileBtn_Click;
            contactNameEmailBtn.Click += ContactNameEmailBtn_Click;

            // The responsible person's SMS and e-mail buttons sit next to hdrCustResp. A change of
            // selection here is the point where that header part can be brought up to date.
            CustomerResp.SelectionChanged += CustomerResp_SelectionChanged;

            FiscalYearBtn.Click += Handle_FiscalYearBtn;
            // The Preview variant runs before keyboard focus leaves the combo. A handler that sets
            // Handled on it cancels the focus change, so the user can be kept in the field until
            // the entry is accepted.
            GroupParentCustomer.PreviewLostKeyboardFocus += GroupParentCustomer_PreviewLostKeyboardFocus;
            BoardCommission.Click += Handle_BoardCommissionBtn;
            MotherDaughterBtn.Click += Handle_MotherDaughterBtn;

            // All twelve application buttons share one handler. It has to tell them apart by the
            // sender, so a button added here needs a matching case there.
            adminBtn.Click += applicationButton_Click;
            bravarelBtn.Click += applicationButton_Click;
            compactBtn.Click += applicationButton_Click;
            firmaBtn.Click += applicationButton_Click;
            lon600Btn.Click += applicationButton_Click;
            lonSpecialBtn.Click += applicationButton_Click;
            anlaggningBtn.Click += applicationButton_Click;
            bokslutBtn.Click += applicationButton_Click;
            koncernBtn.Click += applicationButton_Click;
            analysBtn.Click += applicationButton_Click;
            revisionBtn.Click += applicationButton_Click;
            skattBtn.Click += applicationButton_Click;

            // PreviewMouseLeftButtonDown tunnels. It reaches the handler before the
            // HyperLinkTextBlock does its own mouse handling, so the click is seen even if that
            // control marks the event handled. All nine read-more links share one handler and are
            // told apart by the sender.
            tblReadMoreTegner.PreviewMouseLeftButtonDown += readMoreLink_Click;
            // Each online service row is wired the same way: a read-more link, an application
            // button and an invite button. The application and invite buttons share the handlers
            // used by every other row.
            tegnerBtn.Click += applicationButton_Click;
            tegnerBjudInBtn.Click += inviteButton_Click;
            tblReadMoreeEFakturering.PreviewMouseLeftButtonDown += readMoreLink_Click;
            eEFaktureringBtn.Click += applicationButton_Click;
            eEFaktureringBjudInBtn.Click += inviteButton_Click;
            tblReadMoreEkonomioversikt.PreviewMouseLeftButtonDown += readMoreLink_Click;
            ekonomioversiktBtn.Click += applicationButton_Click;
            ekonomioversiktBjudInBtn.Click += inviteButton_Click;
            tblReadMoreResaStampla.PreviewMouseLeftButtonDown += readMoreLink_Click;
            resaStamplaBtn.Click += applicationButton_Click;
            resaStamplaBjudInBtn.Click += inviteButton_Click;
            tblReadMoreCompanyExpense.PreviewMouseLeftButtonDown += readMoreLink_Click;
            companyExpenseBtn.Click += applicationButton_Click;
            companyExpenseBjudInBtn.Click += inviteButton_Click;
            // This row's link is named tblAutoInvoice rather than tblReadMore…, but it is wired to
            // the same read-more handler as the other rows.
            tblAutoInvoice.PreviewMouseLeftButtonDown += readMoreLink_Click;
            autoInvoiceBtn.Click += applicationButton_Click;
            autoInvoiceBjudInBtn.Click += inviteButton_Click;
            tblReadMoreMobilScanner.PreviewMouseLeftButtonDown += readMoreLink_Click;
            mobilScannerBtn.Click += applicationButton_Click;
            mobilScannerBjudInBtn.Click += inviteButton_Click;
            tblReadMoreKundfaktura.PreviewMouseLeftButtonDown += readMoreLink_Click;
            kundfakturaBtn.Click += applicationButton_Click;
            kundfakturaBjudInBtn.Click += inviteButton_Click;
            tblReadMoreWebbfaktura.PreviewMouseLeftButtonDown += readMoreLink_Click;
            webbfakturaBtn.Click += applicationButton_Click;
            webbfakturaBjudInBtn.Click += inviteButton_Click;
            // The collaboration list link has its own handler and is not one of the numbered
            // service rows.
            tblBringUpCollaborationList.PreviewMouseLeftButtonDown += bringUpCollaborationListLink_Click;

            // GotKeyboardFocus is a bubbling routed event. It fires on the tab item each time
            // focus moves to any element inside the documents tab, not only the first time the tab
            // is opened. Work done in the handler therefore repeats unless the handler guards
            // against it.
            custDocumentTabItem.GotKeyboardFocus += CustDocumentTabItem_GotKeyboardFocus;
            foldersTree.SelectedItemChanged += foldersTree_SelectedItemChanged;
            // The Preview event arrives before the TreeView acts on the right click. This lets the
            // handler deal with the node under the mouse before any context menu opens.
            foldersTree.PreviewMouseRightButtonDown += FoldersTree_PreviewMouseRightButtonDown;
            filesGrid.SelectionChanged += filesGrid_SelectionChanged;
            // Both drag events are the tunnelling Preview forms. The grid sees them before its
            // cells and rows do, so FilesDragOver can set the drop effect and FilesDrop can take
            // the data even where a child element would otherwise handle the drag.
            filesGrid.PreviewDragOver += FilesDragOver;
            filesGrid.PreviewDrop += FilesDrop;
        }
    }
}
