/*
 * Lets a grid column be hidden through a Visible flag. While Visible is false, every Width value
 * is coerced to zero. When Visible changes, the handler asks WPF to coerce Width again, so the
 * column shrinks or gets its set Width back without the caller touching Width.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFUtil.Controls
{
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        public static DependencyProperty VisibleProperty;
        public bool Visible 
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        static ColumnDefinitionExtended()
        {
            // Visible defaults to true. For this class the default Width becomes one star, and
            // every Width value passes through CoerceWidth.
            VisibleProperty = DependencyProperty.Register("Visible", typeof(Boolean), typeof(ColumnDefinitionExtended), new PropertyMetadata(true, new PropertyChangedCallback(OnVisibleChanged)));
            ColumnDefinition.WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, new CoerceValueCallback(CoerceWidth)));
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
            // Coercion starts again from the Width value that was set, not the coerced zero, so a
            // column shown again regains its earlier Width.
            obj.CoerceValue(ColumnDefinition.WidthProperty);
        }

        static object CoerceWidth(DependencyObject obj, object nValue)
        {
            if (!((ColumnDefinitionExtended) obj).Visible)
                return new GridLength(0);
            else
                return nValue;
        }
    }
}
