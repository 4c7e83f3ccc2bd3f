/*
 * Drives a multi-step import wizard. The constructor hands every step control the same
 * GetStartedData object, with one step-5 control per supported application, and then shows the
 * first entry of Steps. Continue validates and runs the visible step, and the StepType it returns
 * decides whether the wizard stays, skips or moves on; Skip jumps ahead by rules that depend on
 * the step. SetVisibleStep is where steps are switched: it sets the skip button, the step chart
 * and focus, and closes the dialog with OK once the index passes the end. Closing before the last
 * step asks for confirmation and can redirect to the last step.
 */
using Bureau.GetStartedWizard;
using Bureau.KlientDLL;
using Bureau.Settings;
using BureauServer.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;

namespace Bureau.Dialogs
{
    public partial class GetStartedWizardDialog : Dialog
    {
        /// <summary>
        /// Read-only view of the backing list that all step navigation indexes into, so the order
        /// of its entries is the order the wizard walks through.
        /// </summary>
        internal List<StepBaseUserControl> Steps => steps;

        public string PrintMessage { get; set; }

        /// <summary>
        /// A single instance passed to every step through Init, so all steps work on the same data
        /// object.
        /// </summary>
        GetStartedData GetStartedData { get; set; }
        /// <summary>
        /// Captured after InitializeComponent; SetVisibleStep restores it on every step change, so
        /// any label a step sets lasts only while that step is shown.
        /// </summary>
        internal string OriginalContinueButtonText { get; set; }
        internal List<ApplEnum> InstalledApplications { get; set; }
        List<StepBaseUserControl> steps = new List<StepBaseUserControl>();

        public GetStartedWizardDialog()
        {
            try
            {
                InitializeComponent();
                // Outside a running application only the XAML content is built; no data, steps or
                // closing handler are set up.
                if (!App.IsRunning) return;


                InstalledApplications = GetInstalledApplications();
                OriginalContinueButtonText = buttonContinue.Content as string;
                GetStartedData = new GetStartedData();

                Step1.Init(this, GetStartedData);
                Step2.Init(this, GetStartedData);
                Step3.Init(this, GetStartedData);
                Step4.Init(this, GetStartedData);

                // Initialize fler för varje applikation som ska importeras
                Step5Admin.Init(this, GetStartedData, ApplEnum.Admin);
                Step5Lon.Init(this, GetStartedData, ApplEnum.LonSpecial);
                Step5Lon600.Init(this, GetStartedData, ApplEnum.Lon600);
                Step5Anlaggning.Init(this, GetStartedData, ApplEnum.Anlaggning);
                Step5Bokslut.Init(this, GetStartedData, ApplEnum.Bokslut);
                Step5Koncern.Init(this, GetStartedData, ApplEnum.Koncern);
                Step5Analys.Init(this, GetStartedData, ApplEnum.Analys);
                Step5Skatt.Init(this, GetStartedData, ApplEnum.Skatt);

                Step6.Init(this, GetStartedData);
                // The handler decides whether the window may actually close, including a close
                // through the window frame.
                Closing += GetStartedWizardDialog_Closing;
                // Initialize the UI
                SetVisibleStep(0);
            }
            catch (Exception exception)
            {
                Debug.ExceptionAlert(exception);
                throw exception;
            }
        }

        private void GetStartedWizardDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) return;


        }

        /// <summary>
        /// Fixed list of the eight applications the wizard can import from;
        /// GetInstalledApplications filters it and keeps this order.
        /// </summary>
        public static List<ApplEnum> GetSupportedApplications()
        {
            return new List<ApplEnum>
            {
                 ApplEnum.Admin
                ,ApplEnum.LonSpecial
                ,ApplEnum.Lon600
                ,ApplEnum.Anlaggning
                ,ApplEnum.Bokslut
                ,ApplEnum.Koncern
                ,ApplEnum.Analys
                ,ApplEnum.Skatt
            };
        }

        /// <summary>
        /// An application counts as installed when the registry gives a non-empty exe path for it,
        /// and Admin is kept only while the ImportAdminEnabled flag is set. Example: Admin and
        /// Skatt registered with the flag off gives a list holding only Skatt.
        /// </summary>
        public static List<ApplEnum> GetInstalledApplications()
        {
            List<ApplEnum> installedApplications = new List<ApplEnum>();
            foreach (ApplEnum applId in GetSupportedApplications())
            {
                if (!StringExtension.IsEmpty(PathSettings.GetExePathFromRegistry(applId)))
                {
                    if (applId != ApplEnum.Admin ||
                        GetStartedData.ImportAdminEnabled)
                    {
                        installedApplications.Add(applId);
                    }
                }
            }

            return installedApplications;
        }

        /// <summary>
        /// Shows the step at the index and hides the others. The step's skip settings and the
        /// original label of the continue button apply, the step prepares itself, the step chart
        /// follows and focus is placed. Going past the last step finishes the wizard.
        /// </summary>
        private void SetVisibleStep(int index)
        {
            // Example: with 10 steps, index 10 finishes the wizard with an OK result instead of
            // indexing past the end.
            if (index >= Steps.Count)
            {
                CloseDialog(DialogResult.OK);
                return;
            }
            // A negative index is ignored, leaving the current step shown.
            if (index < 0)
                return;

            // Exactly one step ends up visible, which GetVisibleStepIx relies on to find the
            // current step.
            for (int i = 0; i < Steps.Count; i++)
            {
                Steps[i].Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
            }

            StepBaseUserControl step = Steps[index];
            buttonContinue.Content = OriginalContinueButtonText;
            buttonSkip.Visibility = step.SkipButtonVisibility;
            buttonSkip.IsEnabled = step.IsSkipable;
            // Skip settings are applied before the step prepares itself, and HandleFocus runs
            // last, after the chart is updated.
            step.PrepareStep();
            HandleStepChart();
            step.HandleFocus();
        }

        /// <summary>
        /// Returns null only when the dialog itself is not visible, since WPF reports IsVisible
        /// false for every child of a hidden window; a visible dialog with no visible step throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private StepBaseUserControl GetVisibleStep()
        {
            int index = GetVisibleStepIx();
            if (index != -1)
            {
                return Steps[index];
            }

            if (Visibility != Visibility.Visible)
            {
                return null;
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Returns the index of the first step whose IsVisible is true, or -1 when none is, as
        /// happens before the window is shown.
        /// </summary>
        private int GetVisibleStepIx()
        {
            int index = -1;
            for (int i = 0; i < Steps.Count; i++)
            {
                if (Steps[i].IsVisible)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private bool ValidateCurrentStep()
        {
            return GetVisibleStep().Validate();
        }

        public void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Validation is left to the visible step, and a false result keeps the wizard where it
            // is.
            if (!ValidateCurrentStep()) return;

            int index = GetVisibleStepIx();
            if (index != -1)
            {
                // NoStep keeps the current step shown, Skip reuses the skip-button rules, and any
                // other result falls through to the next index.
                var stepType = GetVisibleStep().DoStep();

                if (StepBaseUserControl.StepType.NoStep == stepType)
                    return;

                if (StepBaseUserControl.StepType.Skip == stepType)
                {
                    Skip_Click(buttonSkip, new RoutedEventArgs());
                    return;
                }
            }

            // When no step was visible the index is -1, so this shows the first step.
            SetVisibleStep(index + 1);
        }

        /// <summary>
        /// Highlights the chart button of the current step in light blue and greys out the earlier
        /// ones. The match is on the exact control type, so Step2 and Step3 share chart button 2,
        /// and a type not listed leaves the chart unchanged.
        /// </summary>
        private void HandleStepChart()
        {
            if (GetVisibleStep() == null)
            {
                return;
            }

            if (GetVisibleStep().GetType().Equals(typeof(Step1UserControl)))
            {
                ButtonStep1.Background = Brushes.LightBlue;
                ButtonStep1.Foreground = Brushes.Black;
            }
            else if (GetVisibleStep().GetType().Equals(typeof(Step2UserControl)) ||
                     GetVisibleStep().GetType().Equals(typeof(Step3UserControl)))
            {
                ButtonStep1.Background = Brushes.LightGray;
                ButtonStep1.Foreground = Brushes.Gray;
                ButtonStep2.Background = Brushes.LightBlue;
                ButtonStep2.Foreground = Brushes.Black;
            }
            else if (GetVisibleStep().GetType().Equals(typeof(Step4UserControl)))
            {
                ButtonStep1.Background = Brushes.LightGray;
                ButtonStep2.Background = Brushes.LightGray;
                ButtonStep1.Foreground = Brushes.Gray;
                ButtonStep2.Foreground = Brushes.Gray;
                ButtonStep3.Background = Brushes.LightBlue;
                ButtonStep3.Foreground = Brushes.Black;
            }
            else if (GetVisibleStep().GetType().Equals(typeof(Step5UserControl)))
            {
                ButtonStep1.Background = Brushes.LightGray;
                ButtonStep2.Background = Brushes.LightGray;
                ButtonStep3.Background = Brushes.LightGray;
                ButtonStep1.Foreground = Brushes.Gray;
                ButtonStep2.Foreground = Brushes.Gray;
                ButtonStep3.Foreground = Brushes.Gray;
                ButtonStep4.Background = Brushes.LightBlue;
                ButtonStep4.Foreground = Brushes.Black;
            }
            else if (GetVisibleStep().GetType().Equals(typeof(Step6UserControl)))
            {
                ButtonStep1.Background = Brushes.LightGray;
                ButtonStep2.Background = Brushes.LightGray;
                ButtonStep3.Background = Brushes.LightGray;
                ButtonStep4.Background = Brushes.LightGray;
                ButtonStep5.Background = Brushes.LightBlue;
                ButtonStep1.Foreground = Brushes.Gray;
                ButtonStep2.Foreground = Brushes.Gray;
                ButtonStep3.Foreground = Brushes.Gray;
                ButtonStep4.Foreground = Brushes.Gray;
                ButtonStep5.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// From Step2 at index i the wizard lands on i + 2. From Step4 the index becomes Count - 2,
        /// so with 12 steps index 11, the last step, is shown next. From any other step it moves
        /// one ahead.
        /// </summary>
        private void Skip_Click(object sender, RoutedEventArgs e)
        {
            int index = GetVisibleStepIx();

            StepBaseUserControl stepUserControl = GetVisibleStep();
            if (stepUserControl == Step2)
            {
                ++index;
            }
            else if (stepUserControl == Step4)
            {
                index = Steps.Count - 2;
            }

            SetVisibleStep(index + 1);
        }

        private void GetStartedWizardDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is allowed by default and is blocked only when a step other than the last is
            // showing.
            e.Cancel = false;
            int index = GetVisibleStepIx();
            if (index != -1 &&
                index != Steps.Count - 1)
            {
                // Answering No skips the block below and reaches e.Cancel = true, so the wizard
                // stays open.
                if (Message.Query("Vill du avsluta programdataimporten?", MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    buttonCancel.IsEnabled = false;

                    // The TextBlock is only a target for PrintLog and is never added to the
                    // window; only whether the returned log text is empty matters here.
                    TextBlock textBlock = new TextBlock();
                    GetVisibleStep().CancelStep();
                    if (!StringExtension.IsEmpty(GetStartedData.LogHandler.PrintLog(textBlock)))
                    {
                        // A non-empty log moves the wizard to its last step, and the close is
                        // cancelled below, leaving the wizard open there.
                        int visibleStepIndex = Steps.Count - 1;
                        SetVisibleStep(visibleStepIndex);
                        HandleStepChart();
                    }
                    else
                    {
                        // An empty log returns with e.Cancel still false, so the window closes.
                        return;
                    }
                }

                e.Cancel = true;
            }
        }


        #region Updating fields

        /// <summary>
        /// Förfrågan om byte av PL
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            return base.PLQueryChange(sender, e);
        }

        /// <summary>
        /// Förändring i useren gjord
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            // The visible step receives the change before the base dialog; while the dialog is
            // hidden GetVisibleStep returns null and only the base runs.
            var stepUserControl = GetVisibleStep();
            if (null != stepUserControl)
            {
                stepUserControl.PLChangeStep(sender, e);
            }

            base.PLChange(sender, e);
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }

        #endregion

        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintLogMessage();
        }

        /// <summary>
        /// Builds a tab-separated settings string holding the company name, organisation number and
        /// a header, then prints PrintMessage through LogPrint; it returns true whatever the print
        /// does.
        /// </summary>
        public bool PrintLogMessage()
        {
            StringBuilder builder = new StringBuilder();
            Print.AddCompanyNameAndOrgNoToSettings(ref builder);
            Print.StrAppendWithSep(builder, '\t', "PrintDataHeader=" + "Logg från import");

            LogPrint logPrint = new LogPrint(PrintMessage);

            logPrint.DoPrintObject(builder.ToString(), Print.OutputDeviceEnum.Printer, true, "Logg från import");
            return true;
        }

        /// <summary>
        /// Print subclass that draws the text passed to its constructor as the whole print body, in
        /// Arial at size 11.
        /// </summary>
        public class LogPrint : Print
        {
            public LogPrint(string data)
            {
                stringData = data;
            }

            string stringData { get; set; }

            public override bool PrintData(int printInfo)
            {
                LPMLDrawTextWithoutFixEscapeCodes(stringData, "Arial", 11, 0, 87);

                return true;
            }
        }
    }
}
