/*
 * Lets a grid row be hidden through a Visible flag. While Visible is false, every Height value is
 * coerced to zero. When Visible changes, the handler asks WPF to coerce Height again, so the row
 * collapses or gets its set Height back without the caller touching Height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFUtil.Controls
{
    public class RowDefinitionExtended : RowDefinition
    {
        public static DependencyProperty VisibleProperty;
        public bool Visible 
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        static RowDefinitionExtended()
        {
            VisibleProperty = DependencyProperty.Register("Visible", typeof(Boolean), typeof(RowDefinitionExtended), new PropertyMetadata(true, new PropertyChangedCallback(OnVisibleChanged)));
            // Visible defaults to true. For this class the default Height becomes one star, and
            // every Height value passes through CoerceWidth.
            RowDefinition.HeightProperty.OverrideMetadata(typeof(RowDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, new CoerceValueCallback(CoerceWidth)));
        }    

        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }

        public static bool GetVisible(DependencyObject obj)
        {
            return (bool) obj.GetValue(VisibleProperty);
        }

        static void OnVisibleChanged(DependencyObject obj,DependencyPropertyChangedEventArgs e)
        {
            obj.CoerceValue(RowDefinition.HeightProperty);
        }

        static object CoerceWidth(DependencyObject obj, object nValue)
        {
            // Coercion starts from the Height that was set, so a visible row keeps it unchanged
            // and a hidden row reports zero.
            if (!((RowDefinitionExtended) obj).Visible)
                return new GridLength(0);
            else
                return nValue;
        }
    }
}
