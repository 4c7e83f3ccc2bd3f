using WPFUtil.Enums;
using System.Windows;

namespace WPFUtil.Events {
    /// <summary>
    /// Routed event arguments that carry a MainWindowAction value and an optional untyped payload
    /// along with the standard routing information.
    /// </summary>
    public class ExecuteAmwActionRoutedEventArgs : RoutedEventArgs {
        private MainWindowAction action;
        private object data;

        public MainWindowAction Action {
            get {
                return action;
            }
            set {
                action = value;
            }
        }

        public object Data {
            get {
                return data;
            }
            set {
                data = value;
            }
        }

        /// <summary>
        /// Leaves RoutedEvent unset, so it must be assigned before the args are raised; Action
        /// keeps its enum default and Data stays null.
        /// </summary>
        public ExecuteAmwActionRoutedEventArgs() : base() { }

        public ExecuteAmwActionRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }

        public ExecuteAmwActionRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        /// <summary>
        /// Data stays null here unless it is set later through its property.
        /// </summary>
        public ExecuteAmwActionRoutedEventArgs(RoutedEvent routedEvent, object source, MainWindowAction action) : base(routedEvent, source) {
            this.action = action;
        }

        /// <summary>
        /// Data is stored as given with no type check, so handlers must cast it themselves.
        /// </summary>
        public ExecuteAmwActionRoutedEventArgs(RoutedEvent routedEvent, object source, MainWindowAction action, object data) : base(routedEvent, source) {
            this.action = action;
            this.data = data;
        }
    }
}
