/*
 * Hooks the customer form's named layout elements to their handlers in one method. These elements
 * include a form-wide scroll handler, SMS and email buttons for three contact fields, customer and
 * group controls, and a row of application buttons. They also include per-product read-more links
 * and invite buttons, plus the document tab's folder tree and file grid with drag and drop. Every
 * hookup uses +=, so calling the method a second time would make each handler run twice per event.
 */
using System.Net.Mail;
using System.Printing.IndexedProperties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Bureau.Mucs;
using Bureau.UserControls;
using BureauInterop;
using Microsoft.Win32;
using Util;
using Galbemex.Online.Comm;
using WPFUtil.Controls;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.WindowSupport;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for CustomerFormSuc.xaml
    /// </summary>
    public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, IDragDropSupport
    {
        // The named elements of the form are declared by CustomerFormSuc.xaml; the constructor calls
        // ConnectLayoutEvents once, right after InitializeComponent.

        /// <summary>
        /// Attaches the event handlers declared by the form layout.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            // ScrollBar.ScrollEvent is a bubbling routed event, so registering it on the form
            // catches scrolling from any scroll bar among its descendants without naming each one.
            AddHandler(System.Windows.Controls.Primitives.ScrollBar.ScrollEvent,
                new System.Windows.Controls.Primitives.ScrollEventHandler(FormSucBase_Scroll));

            // Each contact field has its own SMS and email handlers: the unprefixed pair, the
            // CustResp pair and the ContactName pair. The SMS buttons go to the handlers named
            // after the mobile phone field.
            smsBtn.Click += PhoneMobileBtn_Click;
            emailBtn.Click += EmailBtn_Click;
            custRespSmsBtn.Click += CustRespPhoneMobileBtn_Click;
            custRespEmailBtn.Click += CustRespEmailBtn_Click;
            contactNameSmsBtn.Click += ContactNamePhoneMobileBtn_Click;
            contactNameEmailBtn.Click += ContactNameEmailBtn_Click;

            CustomerResp.SelectionChanged += CustomerResp_SelectionChanged;

            FiscalYearBtn.Click += Handle_FiscalYearBtn;
            GroupParentCustomer.PreviewLostKeyboardFocus += GroupParentCustomer_PreviewLostKeyboardFocus;
            BoardCommission.Click += Handle_BoardCommissionBtn;
            MotherDaughterBtn.Click += Handle_MotherDaughterBtn;

            // All application buttons share one handler, which receives nothing per button beyond
            // the sender and the event arguments.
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

            // Each product gets three elements here: a read-more text block, an application button
            // and a BjudIn button. All three handler kinds are shared across products. The text
            // blocks use PreviewMouseLeftButtonDown, which tunnels, so the press reaches the block
            // before any child element handles it.
            tblReadMoreTegner.PreviewMouseLeftButtonDown += readMoreLink_Click;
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
            // The collaboration-list link has its own handler instead of the shared read-more one.
            tblBringUpCollaborationList.PreviewMouseLeftButtonDown += bringUpCollaborationListLink_Click;

            custDocumentTabItem.GotKeyboardFocus += CustDocumentTabItem_GotKeyboardFocus;
            foldersTree.SelectedItemChanged += foldersTree_SelectedItemChanged;
            // Right-button presses on the folder tree are taken on the tunneling preview phase,
            // before the tree items process them.
            foldersTree.PreviewMouseRightButtonDown += FoldersTree_PreviewMouseRightButtonDown;
            filesGrid.SelectionChanged += filesGrid_SelectionChanged;
            // PreviewDragOver and PreviewDrop tunnel, so these handlers see file drags on the grid
            // before any element inside it can mark the event handled.
            filesGrid.PreviewDragOver += FilesDragOver;
            filesGrid.PreviewDrop += FilesDrop;
        }
    }
}
