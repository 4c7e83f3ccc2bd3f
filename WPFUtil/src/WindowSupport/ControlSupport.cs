/*
 * Static helpers for WPF element trees. The GetLogicalTreePath overloads build a path string for a
 * control by walking the logical tree from a window down to it. Each level adds a segment made
 * from a name or a type name, and inside list, combo box and data grid controls the path search
 * also looks among visual descendants. Other methods search visual trees for a child, a typed
 * parent or a typed and named descendant, enable or disable a logical subtree, and visit it with a
 * callback. The debug output methods share static depth counters.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Util.DataTypeExtension;
using WPFUtil.MucSupport;


namespace WPFUtil.WindowSupport {
	public static class ControlSupport {
		/// <summary>
		/// Read and set only in GetLogicalTreePath, when a listed control type has an empty Name.
		/// </summary>
		private static bool _hasFoundAndAssertedEmptyNameOnControl = true;
		/// <summary>
		/// Depth counter for OutputLogicalTree, which returns at once while the counter is above
		/// 10.
		/// </summary>
		private static int outputLogicalTreeLevel = 0;

		/// <summary>Makes first char upper.</summary>
		private static string MakeFirstCharUpper(string str) {
			// Only strings longer than one character change, so "a" stays "a" and "" is returned
			// as is. A null string throws here.
			if (str.Length > 1)
				str = str.Substring(0, 1).ToUpper() + str.Substring(1);
			return str;
		}

		/// <summary>Gets the logical tree path.</summary>
		public static string GetLogicalTreePath(this object control) {
			// Searches from the main window first. An empty result means the control is not below
			// it, so the search repeats from the active window.
			string fullPath = ControlSupport.GetLogicalTreePath(Application.Current.MainWindow, control);
			if (fullPath.IsEmpty()) {
				Window win = WindowSupport.GetActiveWindow();
				// A popup that hosts a MainUserControlBase is identified only by the hosted
				// control's type name, not by a path.
				if (win is MucPopUpWindow) {
					MucPopUpWindow mpuw = win as MucPopUpWindow;
					if (mpuw.mucPlaceHolder.Content != null && mpuw.mucPlaceHolder.Content is MainUserControlBase) {
						fullPath = mpuw.mucPlaceHolder.Content.GetType().ToString();
						return fullPath;
					}
				}
				fullPath = ControlSupport.GetLogicalTreePath(win, control);
				// Renames the popup prefix. For example, "MucPopUpWindow_OkButton" becomes
				// "Bureau._OkButton". Every occurrence in the path is replaced.
				if (win is MucPopUpWindow) {
					fullPath = fullPath.Replace("MucPopUpWindow", "Bureau."); // ersätt MucPopupWindow med Bureau (eller inget!)
				}
			}
			return fullPath;
		}

		/// <summary>
		/// Gets the logical tree path.
		/// </summary>
		/// <param name="startObj">The start obj.</param>
		/// <param name="control">The control.</param>
		public static string GetLogicalTreePath(this object startObj, object control) {
			string path;
			if (GetLogicalTreePath(startObj, control, out path)) {
				// A leading segment is missing when the path is empty or starts with '_', because
				// only MainUserControlBase and Dialog segments lack the underscore. In that case
				// the start element's Name, or else its type name, is prepended. For example, an
				// unnamed MainWindow with "_Customer_SaveButton" gives
				// "MainWindow_Customer_SaveButton".
				if (path.IsEmpty() || path[0] == '_') {
					if (control != null && control is FrameworkElement) {
						// fe is never null here, because the three-argument overload returns true
						// only when startObj is a FrameworkElement.
						FrameworkElement fe = startObj as FrameworkElement;
						if (!fe.Name.IsEmpty())
							path = MakeFirstCharUpper(fe.Name) + path;
						else
							path = MakeFirstCharUpper(fe.GetType().Name) + path;
					}
				}
				return path;
			} else
				return string.Empty;
		}

		/// <summary>
		/// Gets the logical tree path.
		/// </summary>
		/// <param name="startObj">The start obj.</param>
		/// <param name="objectToFind">The object to find.</param>
		/// <param name="subPath">The path.</param>
		public static bool GetLogicalTreePath(object startObj, object objectToFind, out string subPath) {
			// Depth-first walk over the logical tree. This level's segment is built first, then
			// the first child branch that contains the target appends its own path and ends the
			// search.
			subPath = string.Empty;
			if (startObj == null || !(startObj is FrameworkElement))
				return false;

			FrameworkElement feStartObj = startObj as FrameworkElement;
			bool searchInVisualTree = false;

			// MainUserControlBase and Dialog add their type name with no leading underscore. Other
			// UserControls, except one named "mucContentControl", add "_" and their Name, or their
			// type name when unnamed.
			if (feStartObj is MainUserControlBase || feStartObj is Dialog.Dialog) {
				subPath += MakeFirstCharUpper(feStartObj.GetType().Name);
			}
			else if (feStartObj is UserControl && !feStartObj.Name.Equals("mucContentControl")) {
				if (feStartObj.Name.IsEmpty())
					subPath += "_" + MakeFirstCharUpper(feStartObj.GetType().Name);
				else
					subPath += "_" + MakeFirstCharUpper(feStartObj.Name);
			} else if (feStartObj is TextBox || feStartObj is CheckBox || feStartObj is Button || feStartObj is DatePicker ||
					feStartObj is PasswordBox || (feStartObj is TabItem && feStartObj == objectToFind) || feStartObj is GroupBox ||
						feStartObj is RadioButton || (feStartObj is Expander && feStartObj == objectToFind)) {
				// The listed input and container controls add a segment only when named. TabItem
				// and Expander count only when they are the target itself.
				if (!feStartObj.Name.IsEmpty())
					subPath += "_" + MakeFirstCharUpper(feStartObj.Name);
				else if (!_hasFoundAndAssertedEmptyNameOnControl) {
					_hasFoundAndAssertedEmptyNameOnControl = true;
				}
			}
			// ListBox, ComboBox and DataGrid always add "_" plus their Name, which gives just "_"
			// when unnamed. They also turn on the visual-tree search below.
			if (feStartObj is ListBox || feStartObj is ComboBox || feStartObj is System.Windows.Controls.DataGrid) {
				subPath += "_" + MakeFirstCharUpper(feStartObj.Name);
				searchInVisualTree = true;
			}

			// The visual search can match an element that is not a logical child of the list,
			// combo box or grid.
			if (startObj == objectToFind || (searchInVisualTree && FindObjectInVisualTree(startObj as FrameworkElement, objectToFind as FrameworkElement))) {
				return true;
			}
			else {
				// The child's out path is appended after this level's segment, so segments read
				// from the outermost to the innermost element.
				foreach (object obj in System.Windows.LogicalTreeHelper.GetChildren(startObj as DependencyObject)) {
					string path;
					if (GetLogicalTreePath(obj, objectToFind, out path)) {
						subPath += path;
						return true;
					}
				}
			}

			// Clears this level's segment so that a failed branch leaves no partial text for its
			// caller.
			subPath = string.Empty;
			return false;
		}

		/// <summary>
		/// Finds the parent object in visual tree.
		/// </summary>
		/// <param name="startObj">The start obj.</param>
		/// <param name="parentTypeToFind">The parent type to find.</param>
		/// <param name="childObject">The child object.</param>
		/// <param name="lastObjectOfParentType">Type of the last object of parent.</param>
		public static FrameworkElement FindParentObjectInVisualTree(FrameworkElement startObj, Type parentTypeToFind, FrameworkElement childObject, FrameworkElement lastObjectOfParentType) {
			// Depth-first search of the visual tree for childObject. It returns the nearest
			// ancestor on the path to childObject whose exact type equals parentTypeToFind, or
			// null.
			if (startObj == null)
				return null;

			// Checked before the type test, so childObject is never returned as its own parent.
			if (startObj == childObject)
				return lastObjectOfParentType;

			// Uses an exact type comparison, so subclasses of parentTypeToFind do not match.
			if (startObj.GetType() == parentTypeToFind)
				lastObjectOfParentType = startObj;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(startObj); i++) {
				DependencyObject child = VisualTreeHelper.GetChild(startObj, i);
				if (child != null) {
					// lastObjectOfParentType is passed by value, so a match found in one sibling
					// branch never leaks into another. A child that is not a FrameworkElement
					// becomes null here, and its subtree is not searched.
					FrameworkElement parentRet = FindParentObjectInVisualTree(child as FrameworkElement, parentTypeToFind, childObject, lastObjectOfParentType);
					if (parentRet != null) {
						return parentRet;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the object in visual tree.
		/// </summary>
		/// <param name="startObj">The start obj.</param>
		/// <param name="objectToFind">The object to find.</param>
		public static bool FindObjectInVisualTree(FrameworkElement startObj, FrameworkElement objectToFind) {
			// Compares only descendants, never startObj itself. Subtrees under
			// non-FrameworkElement visuals are not searched.
			if (startObj == null)
				return false;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(startObj); i++) {
				DependencyObject child = VisualTreeHelper.GetChild(startObj, i);
				if (child != null) {
					if (child == objectToFind || FindObjectInVisualTree(child as FrameworkElement, objectToFind))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the is enabled for child controls.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="enable">if set to <c>true</c> [enable].</param>
		public static void SetIsEnabledForChildControls(object parent, bool enable) {
			DependencyObject dep = null;
			// Every Control in the logical subtree, parent included, gets IsEnabled set. Other
			// elements are passed through without change.
			if (parent is Control)
				(parent as Control).IsEnabled = enable;
			if (parent is DependencyObject) {
				dep = parent as DependencyObject;
				// Logical children that are not DependencyObjects, such as string content, reach
				// the recursive call but are neither changed nor walked.
				if (dep != null)
					foreach (object control in LogicalTreeHelper.GetChildren(dep))
						ControlSupport.SetIsEnabledForChildControls(control, enable);
			}
		}

		/// <summary>
		/// Outputs the logical tree.
		/// </summary>
		/// <param name="obj">The obj.</param>
		[Conditional("DEBUG")]
		public static void OutputLogicalTree(object obj) {
			// Calls are compiled in only when DEBUG is defined.
			if (outputLogicalTreeLevel > 10)
				return;
			if (!(obj is FrameworkElement))
				return;

			if (!(obj is FrameworkElement))
				return;

			outputLogicalTreeLevel++;
			foreach (object control in LogicalTreeHelper.GetChildren(obj as DependencyObject)) {
			}
			outputLogicalTreeLevel--;
		}

		private static object getPropString(object fwe, string propName) {
			// Reads a public property by name through reflection. It returns an empty string when
			// fwe is not a FrameworkElement or has no such property, and null when the value is
			// not a string.
			if (fwe == null || !(fwe is FrameworkElement))
				return string.Empty;
			PropertyInfo prop = fwe.GetType().GetProperty(propName);
			if (prop != null)
				return prop.GetValue(fwe, null) as string;
			return string.Empty;
		}

		private static object getOwner(object fwe) {
			return getPropString(fwe, "Owner");
		}

		private static object getParent(object fwe) {
			return getPropString(fwe, "Parent");
		}

		static int outputVisualTreeLevel = 0;

		/// <summary>
		/// Outputs the visual tree.
		/// </summary>
		/// <param name="myVisual">The visual.</param>
		[Conditional("DEBUG")]
		public static void OutputVisualTree(Visual myVisual) {
		}

		/// <summary>
		/// Calls are compiled in only when DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		public static void OutputVisualTree(Visual myVisual, string traceText) {
			// The shared static counter stops the recursion once it is above 10. The increment and
			// decrement bracket each level.
			if (outputVisualTreeLevel > 10)
				return;

			++outputVisualTreeLevel;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); ++i) {
				Visual visualChild = (Visual)VisualTreeHelper.GetChild(myVisual, i);
				string isfocusable = string.Empty;
				string focusable = string.Empty;
				if (visualChild is FrameworkElement) {
					FrameworkElement fe = visualChild as FrameworkElement;
					string feName = string.Concat(" Name:", fe.Name);
					focusable = string.Format(" Focusable={0}", fe.Focusable);
				}
				if (visualChild is Control) {
					Control cont = visualChild as Control;
					isfocusable = string.Format(" IsTabstop={0}", cont.IsTabStop);
				}
				OutputVisualTree(visualChild, traceText);
			}
			--outputVisualTreeLevel;
		}

		/// <summary>Finds the visual child.</summary>
		/// <typeparam name="childItem">The type of the child item.</typeparam>
		/// <param name="obj">The obj.</param>
		public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject {
			// Pre-order depth-first search that tests each child before its subtree. It returns
			// the first descendant of type childItem, or null when there is none.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is childItem)
					return (childItem)child;
				else {
					childItem childOfChild = FindVisualChild<childItem>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}

		/// <summary>Finds the visual child.</summary>
		/// <typeparam name="childItem">The type of the child item.</typeparam>
		/// <param name="obj">The obj.</param>
		/// <param name="childName">Name of the child.</param>
		public static childItem FindVisualChild<childItem>(this DependencyObject obj, string childName) where childItem : FrameworkElement {
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				// Like the one-argument overload, but the descendant's Name must also equal
				// childName in a case-sensitive comparison. childName must not be null.
				if (child != null && child is childItem && childName.Equals((child as childItem).Name))
					return (childItem)child;
				else {
					childItem childOfChild = FindVisualChild<childItem>(child, childName);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}

		/// <summary>Finds the visual parent.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element">The element.</param>
		public static T FindVisualParent<T>(this UIElement element) where T : UIElement {
			// Starts with the element itself, so an element that is already a T is returned
			// unchanged.
			UIElement parent = element;
			while (parent != null) {
				T correctlyTyped = parent as T;
				if (correctlyTyped != null) {
					return correctlyTyped;
				}

				// The walk ends with null when a visual parent is missing or is not a UIElement.
				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		}

		/// <summary>
		/// Traverses the logical tree.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="methodToCall">The method to call.</param>
		/// <param name="param">The param.</param>
		public static void TraverseLogicalTree(DependencyObject node, DoSomethingWithParam methodToCall, object param) {
			// Pre-order: the callback runs on a node before any of its logical children, and it
			// gets the same param each time.
			methodToCall(node, param);

			foreach (object obj in LogicalTreeHelper.GetChildren(node)) {
				// Children that are not DependencyObjects, such as text content, get no callback.
				if (obj is DependencyObject)
					ControlSupport.TraverseLogicalTree(obj as DependencyObject, methodToCall, param);
			}
		}

		/// <summary>
		/// Callback for TraverseLogicalTree. The first argument is the current node.
		/// </summary>
		public delegate void DoSomethingWithParam(object with, object param);
	}
}
