// Compile-only stand-in for PropertyTools.Wpf's PropertyGrid, holding only SelectedObject (the object
// whose properties the grid edits). WPF never runs here, so it lays out no editors.
using System.Windows;
using System.Windows.Controls;

namespace PropertyTools.Wpf
{
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }
    }
}
