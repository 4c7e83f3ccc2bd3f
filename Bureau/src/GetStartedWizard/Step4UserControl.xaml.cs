#region

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Bureau.Dialogs;
using BureauServer.BusinessObjects;
using WPFUtil.Cursor;
using WPFUtil.DBFieldSupport;
using Application = System.Windows.Application;

#endregion

namespace Bureau.GetStartedWizard
{
    /// <summary>
    /// Interaction logic for Step4UserControl.xaml
    /// </summary>
    public partial class Step4UserControl
    {
        #region Constructor

        public Step4UserControl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw;
            }
        }

        #endregion



        #region Methods override StepBaseUserControl

        internal override bool IsSkipable
        {
            get
            {
                return true;
            }
        }

        internal override void PrepareStep()
        {
            using (new WaitCursor())
            {
                SetupCheckBoxes();

                if (GetStartedData.Customers.Count == 0)
                {
                    // Data is not fetched yet, which is needed for this user control.
                    GetStartedData.GetDataFromDataBase();
                }
            }
        }

        internal override StepType DoStep()
        {
            return StepType.Step;
        }

        internal override bool Validate()
        {
            return true;
        }

        #endregion

        #region Standard methods

        public override void HandleFocus()
        {
            base.HandleFocus();
        }

        public override void PLChangeStep(object sender, RoutedEventArgs e)
        {
            mainDialog.buttonContinue.IsEnabled = GetStartedData.ImportAdmin || GetStartedData.ImportLon
                                                                              || GetStartedData.ImportLon600
                                                                              || GetStartedData.ImportAnlaggning ||
                                                                              GetStartedData.ImportBokslut
                                                                              || GetStartedData.ImportKoncern ||
                                                                              GetStartedData.ImportAnalys
                                                                              || GetStartedData.ImportSkatt;
        }

        public DBFieldCheckBox GetCheckBox(ApplEnum applEnum)
        {
            switch (applEnum)
            {
                case ApplEnum.Admin:
                    return ImportAdmin;

                case ApplEnum.LonSpecial:
                    return ImportLon;

                case ApplEnum.Lon600:
                    return ImportLon600;

                case ApplEnum.Anlaggning:
                    return ImportAnlaggning;

                case ApplEnum.Bokslut:
                    return ImportBokslut;

                case ApplEnum.Koncern:
                    return ImportKoncern;

                case ApplEnum.Analys:
                    return ImportAnalys;

                case ApplEnum.Skatt:
                    return ImportSkatt;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetImportProperty(ApplEnum applEnum, bool import)
        {
            switch (applEnum)
            {
                case ApplEnum.Admin:
                    GetStartedData.ImportAdmin = import;
                    break;

                case ApplEnum.LonSpecial:
                    GetStartedData.ImportLon = import;
                    break;

                case ApplEnum.Lon600:
                    GetStartedData.ImportLon600 = import;
                    break;

                case ApplEnum.Anlaggning:
                    GetStartedData.ImportAnlaggning = import;
                    break;

                case ApplEnum.Bokslut:
                    GetStartedData.ImportBokslut = import;
                    break;

                case ApplEnum.Koncern:
                    GetStartedData.ImportKoncern = import;
                    break;

                case ApplEnum.Analys:
                    GetStartedData.ImportAnalys = import;
                    break;
                
                case ApplEnum.Skatt:
                    GetStartedData.ImportSkatt = import;
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        [Conditional("DEBUG")]
        private void EnableLon600CheckBoxInDebug(DBFieldCheckBox cb)
        {
            cb.IsEnabled = true;
        }

        private bool ImportAdminEnabled => GetStartedData.ImportAdminEnabled;

        private Visibility ImportAdminVisibility => GetStartedData.ImportAdminVisibility;

        private void SetupCheckBoxes()
        {
            foreach (ApplEnum applEnum in GetStartedWizardDialog.GetSupportedApplications())
            {
                bool applEnabled = mainDialog.InstalledApplications.Contains(applEnum);
                SetImportProperty(applEnum, applEnabled);
                if (applEnum == ApplEnum.Lon600 && (!applEnabled))
                {
                    DBFieldCheckBox cb = GetCheckBox(applEnum);
                    cb.IsEnabled = false;
                    ToolTipService.SetShowOnDisabled(cb, true);
                    cb.ToolTip = "Import av data från Lön 100/300/600 kräver att programmet är installerat.";
#if DEBUG
                    EnableLon600CheckBoxInDebug(ImportLon600);
#endif
                }
                if (applEnabled && applEnum == ApplEnum.Admin && !ImportAdminEnabled)
                {
                    SetImportProperty(applEnum, false);
                    GetCheckBox(applEnum).IsEnabled = false;
                }
            }
        }

        #endregion Standard methods
    }
}
