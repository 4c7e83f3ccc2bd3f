/*
 * Gives a check box the IErrorSupport state. HasError is a dependency property, so styles and
 * triggers can react to it. The warning flag, error text, source name and stored tool tip are
 * plain properties.
 */
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Validation;

namespace WPFUtil.DBFieldSupport
{
	/// <summary>
	/// Check box bound to a database field; DBFieldName is the path of its IsChecked binding.
	/// </summary>
	public class DBFieldCheckBox : CheckBox, IErrorSupport
	{
		public DBFieldCheckBox()
		{
		}

		private string _dbFieldName;
		public string DBFieldName
		{
			get { return _dbFieldName; }
			set { _dbFieldName = value; }
		}

		#region IErrorSupport Members

		/// <summary>
		/// It is registered as attached with DBFieldCheckBox as owner and no change callback.
		/// </summary>
		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.RegisterAttached("HasError",
			typeof(bool), typeof(DBFieldCheckBox),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		public bool HasError
		{
			get { return (bool)GetValue(HasErrorProperty); }
			set { SetValue(HasErrorProperty, value); }
		}

		public bool HasWarning { get; set; }

		public string ErrorText { get; set; }

		public string SourcePropertyName { get; set; }

		public object ToolTipNormalStoredDuringError { get; set; }

		#endregion
	}
}
