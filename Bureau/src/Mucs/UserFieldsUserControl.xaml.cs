/*
 * Builds a grid for editing user-defined fields at runtime. InitUserFieldData adds one 23-pixel
 * row per definition, with a label ending in a colon in column 0. Column 1 gets a combo box, date
 * picker or text box chosen by the definition's type, two-way bound to the matching entry of a
 * UserFields collection under the given binding prefix. PLRecalcableHelper must be set before that
 * call, because the editors get its standard handlers and the combo boxes call it on click or
 * drop-down. GetColDefs later reads the grid's column widths to describe the same data for export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Bureau.BureauUtil;
using BureauServer.BusinessObjects;
using WPFUtil.DBFieldSupport;
using WPFUtil.Message;
using WPFUtil.PLRecalcableSupport;
using Util.DataClasses;
using Util.DataTypeExtension;
using WPFUtil.ValueConverters;
using DecimalConverter = WPFUtil.ValueConverters.DecimalConverter;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DefinitionClass = BureauServer.BusinessObjects.UserFieldDefinition;
using System.ComponentModel;
using Util.Diagnostics;

namespace Bureau.Mucs
{
    /// <summary>
    /// Interaction logic for UserFieldsUserControl.xaml
    /// </summary>
    public partial class UserFieldsUserControl : UserControl
    {

        /// <summary>
        /// Must be assigned before InitUserFieldData runs with any definitions and before a combo
        /// box is clicked, since both paths dereference it without a null check.
        /// </summary>
        public WPFUtil.PLRecalcableSupport.PLRecalcableHelper PLRecalcableHelper { get; set; }

        /// <summary>
        /// NameWidth is the minimum width of the label column and ValueWidth the fixed width of the
        /// editor column. Both are read only when InitUserFieldData builds the columns, so set them
        /// first.
        /// </summary>
        public double NameWidth { get; set; }
        public double ValueWidth { get; set; }

        public UserFieldsUserControl()
        {
            // Any exception from loading the XAML is reported through Debug.ExceptionAlert and
            // then rethrown, so construction still fails for the caller.
            try
            {
                InitializeComponent();

                if (App.IsRunning)
                {
                    var doneBefore = HelpUtil.IsDuringGenerateHelpIdFile;
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw;
            }
        }


        /// <summary>
        /// bindingPrefix is the path from the DataContext to the object holding UserFields. Row N
        /// of the grid binds to UserFields[N], so that list must be in the same order as the
        /// definitions. A null handler, null list or empty list leaves the grid with no children.
        /// </summary>
        public void InitUserFieldData(BureauServer.BusinessObjects.UserFieldDefinitionHandler userFieldDefinitionHandler, String bindingPrefix)
        {
            ColumnDefinition colDefinition;

            surroundingGrid.Children.Clear();

            //UF check
            if (userFieldDefinitionHandler != null && userFieldDefinitionHandler.UserFieldDefinitions != null && userFieldDefinitionHandler.UserFieldDefinitions.Count > 0)
            {
                // Each definition gets one fixed 23-pixel row, so 5 definitions give a grid 115
                // pixels high.
                for (int rowNo = 0; rowNo < userFieldDefinitionHandler.UserFieldDefinitions.Count; rowNo++)
                {
                    RowDefinition rowDefinition = new RowDefinition();
                    rowDefinition.Height = new GridLength(23);
                    surroundingGrid.RowDefinitions.Add(rowDefinition);
                }

                // Column 0 sizes to the longest label but never below NameWidth, column 1 has the
                // fixed ValueWidth, and column 2 sizes to content up to 300 pixels. GetColDefs
                // reads these three columns by index.
                colDefinition = new ColumnDefinition();
                colDefinition.MinWidth = this.NameWidth;
                colDefinition.Width = GridLength.Auto;
                this.surroundingGrid.ColumnDefinitions.Add(colDefinition);
                
                colDefinition = new ColumnDefinition();
                colDefinition.Width = new GridLength(this.ValueWidth);
                this.surroundingGrid.ColumnDefinitions.Add(colDefinition);

                colDefinition = new ColumnDefinition();
                colDefinition.MaxWidth = 300;
                colDefinition.Width = GridLength.Auto;
                this.surroundingGrid.ColumnDefinitions.Add(colDefinition);

                int row = 0;
                // Styles are looked up once from application resources before the loop. A missing
                // key yields null, and the control then keeps its default look.
                Style labelStyle = (Style)Application.Current.Resources["TextLabelStyle"];
                Style textBoxStyle = (Style)Application.Current.Resources["TextBoxDefaultStyle"];
                Style comboBoxStyle = (Style)Application.Current.Resources["ComboBoxDefaultStyle"];
                Style textBlockStyle = (Style)Application.Current.Resources["TextBlockDefaultStyle"];

                foreach (BureauServer.BusinessObjects.UserFieldDefinition ufDef in userFieldDefinitionHandler.UserFieldDefinitions)
                {
                    Label label = new Label();

                    //'Namn' ska alltid sluta med ett kolon. Görs inte detta vid inmatning ska det stoppas här nedan.
                    string labelText = ufDef.Name;
                    // A null name stays null; "Phone" becomes "Phone:", while "Phone:" is left
                    // unchanged.
                    if (labelText != null)
                    {
                        if (!labelText.EndsWith(":"))
                        {
                            labelText = labelText + ":";
                        }
                    }

                    label.Content = labelText;
                    // Names encode row and column, e.g. row 3 gives "UF3_0" for the label and
                    // "UF3_1" for its editor.
                    label.Name = string.Format("UF{0}_0", row);
                    label.Style = labelStyle;
                    label.Margin = new Thickness(0.0);
                    label.VerticalAlignment = VerticalAlignment.Center;

                    surroundingGrid.Children.Add(label);
                    Grid.SetRow(label, row);
                    Grid.SetColumn(label, 0);




                    // Alternative gets a combo box, Date a date picker, and every other type,
                    // including Text, a text box.
                    if (ufDef.Type == DefinitionClass.DataTypeEnum.Alternative)
                    {
                        //Combobox
                        var comboBox = new DBFieldComboDialog();
                        comboBox.DefaultBinding = false;
                        comboBox.Name = string.Format("UF{0}_1", row);
                        comboBox.Margin = new Thickness(0.0);
                        comboBox.AllowOtherValues = false;

                        // The chosen alternative is stored as text in ValueText, e.g. prefix
                        // "Customer" and row 2 give "Customer.UserFields[2].ValueText".
                        var binding = new Binding(string.Format("{0}.UserFields[{1}].ValueText", bindingPrefix, row));
                        binding.Mode = BindingMode.TwoWay;
                        comboBox.SetBinding(Selector.SelectedValueProperty, binding);

                        List<ComboBoxEntryGeneric<string, string>> list = new List<ComboBoxEntryGeneric<string, string>>();
                        // Alternatives is a semicolon-separated list whose pieces serve as both
                        // key and displayed text. "Red;Blue" gives two entries, and an empty
                        // piece, as in "Red;;Blue", gives an empty entry. A null Alternatives
                        // throws here.
                        foreach (var occurrence in ufDef.Alternatives.Split(';'))
                        {
                            list.Add(new ComboBoxEntryGeneric<string, string>(occurrence, occurrence));
                        }

                        comboBox.DisplayMemberPath = "Text";
                        comboBox.SelectedValuePath = "Text"; 
                        comboBox.ItemsSource = list;
                        // Clicking the box or opening its list forces the recalculation query
                        // through ForcePLQueryChange, even when no SelectionChanged follows.
                        comboBox.PreviewMouseLeftButtonDown += cb_PreviewMouseLeftButtonDown;
                        comboBox.DropDownOpened += cb_DropDownOpened;

                        comboBox.Visibility = Visibility.Visible;

                        if (!ufDef.Description.IsEmpty())
                        {
                            comboBox.ToolTip = ufDef.Description;
                        }

                        surroundingGrid.Children.Add(comboBox);
                        Grid.SetRow(comboBox, row);
                        Grid.SetColumn(comboBox, 1);

                        comboBox.UpdateLayout();
                        comboBox.SetUp();
                    }
                    else if (ufDef.Type == DefinitionClass.DataTypeEnum.Date)
                    {
                        //DatePicker
                        DatePicker datePicker = new DatePicker();
                        datePicker.Name = string.Format("UF{0}_1", row);
                        datePicker.Margin = new Thickness(0.0);
                        // When focus leaves the picker, the handler rewrites a typed date in short
                        // format.
                        datePicker.PreviewLostKeyboardFocus += datePicker_PreviewLostKeyboardFocus;

                        Binding binding = new Binding(string.Format("{0}.UserFields[{1}].ValueDate", bindingPrefix, row));
                        binding.Mode = BindingMode.TwoWay;
                        datePicker.SetBinding(DatePicker.SelectedDateProperty, binding);

                        if (!ufDef.Description.IsEmpty())
                        {
                            datePicker.ToolTip = ufDef.Description;
                        }

                        surroundingGrid.Children.Add(datePicker);
                        Grid.SetRow(datePicker, row);
                        Grid.SetColumn(datePicker, 1);
                    }
                    else
                    {
                        //Textbox.
                        String bindingField;
                        DataTypeEnum dataType;
                        IValueConverter converter = null;
                        Int32 decimals = -1;

                        switch (ufDef.Type)
                        {
                            case DefinitionClass.DataTypeEnum.Amount:
                                {
                                    bindingField = "ValueAmount";
                                    dataType = DataTypeEnum.Money;
                                    converter = DecimalConverter.NullableDecimal;
                                    // Amounts bind to ValueAmount with two decimals. Quantities
                                    // bind to ValueNumeric, and both are parsed in the current
                                    // culture.
                                    decimals = 2;

                                    break;
                                }
                            case DefinitionClass.DataTypeEnum.Number:
                                {
                                    bindingField = "ValueNumeric";
                                    dataType = DataTypeEnum.Quantity;
                                    converter = DecimalConverter.NullableDecimal;
                                    decimals = -1;

                                    break;
                                }
                            case DefinitionClass.DataTypeEnum.Text:
                            default:
                                {
                                    bindingField = "ValueText";
                                    dataType = DataTypeEnum.Text;

                                    break;
                                }
                        }

                        DBFieldTextBox textBox = new DBFieldTextBox();
                        textBox.DefaultBinding = false;
                        textBox.DataType = dataType;
                        textBox.Name = string.Format("UF{0}_1", row);
                        textBox.Margin = new Thickness(0.0);
                        textBox.Style = textBoxStyle;
                        // Every text-based field, including amounts and numbers, is capped at 250
                        // characters.
                        textBox.MaxLength = 250;

                        // Path example: prefix "Customer", row 1 and type Amount give
                        // "Customer.UserFields[1].ValueAmount".
                        Binding binding = new Binding(string.Format("{0}.UserFields[{1}].{2}", bindingPrefix, row, bindingField));
                        binding.Mode = BindingMode.TwoWay;

                        // Text fields keep a null converter, so their binding gets no converter
                        // parameter or culture. Number passes -1 instead of 2 as the decimals
                        // parameter.
                        if (converter != null)
                        {
                            binding.Converter = converter;
                            binding.ConverterParameter = decimals;
                            binding.ConverterCulture = CultureInfo.CurrentCulture;
                        }

                        textBox.SetBinding(TextBox.TextProperty, binding);

                        if (!ufDef.Description.IsEmpty())
                        {
                            textBox.ToolTip = ufDef.Description;
                        }

                        surroundingGrid.Children.Add(textBox);
                        Grid.SetRow(textBox, row);
                        Grid.SetColumn(textBox, 1);
                    }

                    row++;
                }


                // Attaches the helper's standard handlers to the grid once every editor has been
                // added. This sits inside the non-empty check, so an empty definition list never
                // touches PLRecalcableHelper.
                PLRecalcableHelper.AppendStandardEventhandlers(surroundingGrid);
            }

        }

        private void UserFieldsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var runToParsePdfThenBreak = App.IsRunning;
        }

        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A sender that is not a DatePicker, or text that does not parse, is left alone.
            // Otherwise the parsed date replaces the typed text through ToShortDateString in the
            // current culture.
            var datePicker = sender as DatePicker;
            DateTime? oldDate = null;
            if (datePicker != null && datePicker.Text.TryParseDateTime(out oldDate) && oldDate.HasValue)
            {
                //Format date into a string in the shortest length possible.
                datePicker.Text = oldDate.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Same mapping as the switch in InitUserFieldData: Amount to Money, Number to Quantity,
        /// and Date, Text or any other value to Text.
        /// </summary>
        private DataTypeEnum ConvertDataTypeEnum(BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum dataTypeUF)
        {
            switch (dataTypeUF)
            {
                case DefinitionClass.DataTypeEnum.Amount:
                    return DataTypeEnum.Money;
                case DefinitionClass.DataTypeEnum.Number:
                    return DataTypeEnum.Quantity;
                case DefinitionClass.DataTypeEnum.Date:
                case DefinitionClass.DataTypeEnum.Text:
                default:
                    //Default is Text.
                    return DataTypeEnum.Text;
            }
        }

        private void cb_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
        }

        private void cb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ForcePLQueryChange(sender);
        }

        private void cb_DropDownOpened(object sender, EventArgs e)
        {
            ForcePLQueryChange(sender);
        }

        /// <summary>
        /// We rely on the PreviewMouseLeftButtonDown and DropDownOpened events and forces the changed event also 
        /// if the actual Selectionchanged event not is triggered.
        /// </summary>
        /// <param name="sender"></param>
        private void ForcePLQueryChange(object sender)
        {
            try
            {
                // The static field exposes the combo box only while PLQueryChange_Fix runs, and
                // the finally block clears it even if that call throws. A sender that is not a
                // ComboBox stores null.
                UserControls.FormSucBase.ComboBoxDuringDropDownInDataGrid = sender as ComboBox;
                RoutedEventArgs e = new RoutedEventArgs();
                PLRecalcableHelper.PLQueryChange_Fix(sender, e);
            }
            finally
            {
                UserControls.FormSucBase.ComboBoxDuringDropDownInDataGrid = null;
            }
        }

        private void cb_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox))
            {
                return;
            }

            IInputElement inputElement = Keyboard.FocusedElement;
        }

        private void tb_PreviewMouseRightButtonDown(Object sender, MouseButtonEventArgs e)
        {
            //Have the textbox to contain its on contextmenu... So prevent the event to bubble up...
            e.Handled = true;
        }

        /// <summary>
        /// Metod för att returnera en lista av col definitioner. Använd vid export.
        /// </summary>
        /// <param name="userFieldDefinitionHandler"></param>
        /// <returns></returns>
        internal List<ColDef> GetColDefs(BureauServer.BusinessObjects.UserFieldDefinitionHandler userFieldDefinitionHandler)
        {
            // Returns null, not an empty list, when there are no definitions; a null handler
            // throws at the Count check.
            List<ColDef> colDefList = null;
            //UF check

            if (userFieldDefinitionHandler.UserFieldDefinitions.Count > 0)
            {
                colDefList = new List<ColDef>();

                ColDef colDef = new ColDef();

                colDef.Hdr = "Fält"; ;
                colDef.Fld = "Definition.Name";
                // Indexes columns 0 to 2, so InitUserFieldData must already have built them from a
                // non-empty list. ActualWidth is 0 before layout, in which case fixed fallbacks
                // apply: 120 for the name, 200 for the value and 300 for the description.
                colDef.Width = this.surroundingGrid.ColumnDefinitions[0].ActualWidth;
                if (colDef.Width.Equals(0.0))
                    colDef.Width = 120.0;
                colDefList.Add(colDef);

                colDef = new ColDef();
                colDef.Hdr = "Värde";
                colDef.Fld = "DisplayValue";
                colDef.Width = this.surroundingGrid.ColumnDefinitions[1].ActualWidth;
                if (colDef.Width.Equals(0.0))
                    colDef.Width = 200.0;
                colDefList.Add(colDef);

                colDef = new ColDef();
                colDef.Hdr = "Beskrivning";
                colDef.Fld = "Definition.Description";
                colDef.Width = this.surroundingGrid.ColumnDefinitions[2].ActualWidth;
                if (colDef.Width.Equals(0.0))
                    colDef.Width = 300.0;
                colDefList.Add(colDef);
            }

            return colDefList;

        }
    }
}
