/*
 * Edits the alternatives of a user field definition, which are stored as one semicolon-separated
 * string. A trailing ';' stands for an extra empty alternative and is mapped to a checkbox. The
 * alternatives are shown one per line. PLChange rebuilds the default-value combobox from the lines
 * in the text box and enables OK. OK_Click writes the trimmed, non-empty alternatives and the
 * chosen default back into the same definition object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BureauServer.BusinessObjects;

using Util;
using Util.Diagnostics;
using Util.DataTypeExtension;
using WPFUtil;
using WPFUtil.Dialog;
using WPFUtil.Enums;

using DLL = Bureau.KlientDLL;

namespace Bureau.Dialogs
{
	public partial class UserFieldDefinitionAlternativesDialog
	{		
		/// <summary>
		/// Handles the Loaded event of the UserField control. 
		/// Initiate all controls. 
		/// </summary>
		private void UserFieldDefinitionAlternativesDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (!App.IsRunning)
				return;

			this.tbAlternatives.Focus();
		}
	}

	/// <summary>
	/// Interaction logic for UserFieldDefinitionAlternativesDialog.xaml
	/// </summary>
	public partial class UserFieldDefinitionAlternativesDialog : Dialog
	{
		/// <summary>
		/// Kept by reference and changed in place, so the caller sees the edits only when OK is
		/// pressed.
		/// </summary>
		private BureauServer.BusinessObjects.UserFieldDefinition UserFieldDefinition { get; set; }


		public UserFieldDefinitionAlternativesDialog(UserFieldDefinition userFieldDefinition)
		{
			try
			{
				this.InitializeComponent();

				if (!App.IsRunning)
					return;

				this.UserFieldDefinition = userFieldDefinition;
				string alternativeString = this.UserFieldDefinition.Alternatives;

				// For example, "A;B;" becomes "A;B" with the checkbox checked, and the text box
				// shows "A\nB".
				if (alternativeString.Length > 0 && alternativeString[alternativeString.Length - 1].Equals(';'))
				{
					alternativeString = alternativeString.SubstringSafe(0, alternativeString.Length - 1);
					this.emptyAlternative.IsChecked = true;
				}
				else
				{
					this.emptyAlternative.IsChecked = false;
				}

				this.tbAlternatives.Text = alternativeString.Replace(';', '\n');
				// The XAML title is used as a format string, with the field name inserted.
				this.Title = string.Format(this.Title, this.UserFieldDefinition.Name);
				// Called directly to fill the combobox before the stored default is selected.
				// Because this call enables OK, OK is disabled again afterwards.
				this.PLChange(this.tbAlternatives, new RoutedEventArgs());
				this.defaultAlternative.SelectedItem = this.UserFieldDefinition.DefaultValue;
				this.buttonOK.IsEnabled = false;
			}
			catch (Exception exception)
			{
				Debug.ExceptionAlert(exception);
				throw(exception);
			}
		}


		/// <summary>
		/// Handles the Click event of the button OK control. 
		/// Close dialog with DialogResult OK. 
		/// </summary>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// For example, " A \r\n\r\nB" becomes " A ;;B", which is split, trimmed and stripped
			// of empty entries to give "A;B". If the checkbox is checked, this becomes "A;B;".
			this.tbAlternatives.Text = this.tbAlternatives.Text.Replace("\r\n", "\n");
			this.UserFieldDefinition.Alternatives = this.tbAlternatives.Text.Replace('\n', ';');

			string[] alternatives = this.UserFieldDefinition.Alternatives.Split(';');
			this.UserFieldDefinition.Alternatives = string.Empty;
			foreach (var item in alternatives)
			{
				string tmp = item.Trim();
				if (!tmp.IsEmpty())
				{
					if (!this.UserFieldDefinition.Alternatives.IsEmpty())
						this.UserFieldDefinition.Alternatives += ";";
					this.UserFieldDefinition.Alternatives += tmp;
				}
			}

			if (this.emptyAlternative.IsChecked.HasValue)
			{
				if (this.emptyAlternative.IsChecked.Value)
					this.UserFieldDefinition.Alternatives += ";";
			}
			
			this.UserFieldDefinition.DefaultValue = (this.defaultAlternative.SelectedItem as string).Trim();
			this.CloseDialog(DialogResult.OK);
		}



		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			if (!base.PLQueryChange(sender, e))
				return false;

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e)
		{
			if (sender == this.tbAlternatives
				|| sender == this.emptyAlternative)
			{
				// Update default alternative combobox with current values.
				string currentSelection = this.defaultAlternative.SelectedItem as string;
				List<string> alternatives = new List<string>();
				// Lines are not trimmed here, so blank lines show up as empty combobox entries
				// even though OK_Click drops them.
				string[] tbAlternatives = this.tbAlternatives.Text.Replace("\r\n", "\n").Split('\n');
				foreach (string aletenative in tbAlternatives)
				{
					alternatives.Add(aletenative);
				}
				if (this.emptyAlternative.IsChecked.HasValue)
				{
					if (this.emptyAlternative.IsChecked.Value)
					{
						// Adds the empty alternative as an extra choice, so it can be picked as
						// the default.
						alternatives.Add("");
					}
				}

				this.defaultAlternative.ItemsSource = alternatives;
				// Restores the previous choice. If that choice is no longer in the list, the first
				// entry is selected instead.
				this.defaultAlternative.SelectedItem = currentSelection;
				if (this.defaultAlternative.SelectedItem == null && this.defaultAlternative.Items.Count > 0)
				{
					this.defaultAlternative.SelectedIndex = 0;
				}
			}

			// Any change enables OK, including changes from senders other than the two inputs.
			this.buttonOK.IsEnabled = true;

			base.PLChange(sender, e);
		}

		public override void PLRecalc(object sender, EventArgs e)
		{

		}
	}
}
