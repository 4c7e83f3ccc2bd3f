/*
 * Base class for the pages of the system-document dialog. Init binds the application combo and
 * records the handler and the owning dialog. Validate is an empty hook for subclasses, and errors
 * go into the dialog's shared list.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Bureau.Dialogs;
using Util.DataClasses;

namespace Bureau.Base
{
    public class SysDocDefPageBase : UserControl
    {
        public SysDocDefHandler SysDocDef { get; set; }
        protected SysDocDefDialog mainDialog;

        /// <summary>
        /// Must run before AddErrorDescription, which dereferences mainDialog. The combo displays
        /// AppName, and its SelectedValue is the AppId.
        /// </summary>
        internal void Init(SysDocDefHandler sysDocDefHandler, ComboBox appCombo, List<SysDocDefHandler.AppInfo> apps, SysDocDefDialog mainDialog)
        {
            SysDocDef = sysDocDefHandler;
            this.mainDialog = mainDialog;
            appCombo.ItemsSource = apps;
            appCombo.SelectedValuePath = "AppId";
            appCombo.DisplayMemberPath = "AppName";
        }


        internal virtual void Validate()
        {

        }

        protected void AddErrorDescription(string propertyName, string errorText)
        {
            mainDialog.ErrorDescriptions.Add(new ErrorDescription(propertyName, ErrorDescription.ErrorSeverity.Error, errorText));
        }

        internal void SetFocusToFirstControl()
        {
            // Exceptions from layout or focus movement are swallowed, so a page that cannot take
            // focus simply stays unfocused.
            try
            {
                UpdateLayout();
                MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
            }
            catch
            {

            }
        }
    }
}
