/*
 * A command binding that also records the concrete type of the main user control it was created
 * for. Two such bindings count as equal when they were made for the same control type and the same
 * command, whatever handlers they carry.
 */
using System;

using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Xml.Xsl;
using System.Xml.Schema;

using Util.DataTypeExtension;
using WPFUtil.MucSupport;

namespace WPFUtil.Command {
    public class CustomCommandBinding : CommandBinding {
        
        public Type MucType { get; set; }

        /// <summary>
        /// Every constructor uses the control only to read its runtime type; the control instance
        /// itself is not stored.
        /// </summary>
        public CustomCommandBinding(MainUserControlBase muc) {
            this.MucType = muc.GetType();
        }

        public CustomCommandBinding(MainUserControlBase muc, ICommand command)
            : base(command) {
            this.MucType = muc.GetType();
        }

        public CustomCommandBinding(MainUserControlBase muc, ICommand command, ExecutedRoutedEventHandler executed)
            : base(command, executed) {
            this.MucType = muc.GetType();
        }

        public CustomCommandBinding(MainUserControlBase muc, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
            : base(command, executed, canExecute) {
            this.MucType = muc.GetType();
        }

        public override bool Equals(object o) {
            if (o != null) {
                if (o is CustomCommandBinding) {
                    CustomCommandBinding customCommandBinding = o as CustomCommandBinding;
                    // Bindings made by different instances of one control type, with the same
                    // command, compare equal.
                    return this.MucType.Equals(customCommandBinding.MucType) && this.Command.Equals(customCommandBinding.Command);
                }
            }
            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

}
