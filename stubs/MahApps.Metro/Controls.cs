// Compile-only stand-in for MahApps.Metro's controls (MetroWindow, HamburgerMenu and its items),
// holding only the members the add-in's UI uses. WPF never runs here, so nothing is styled or drawn.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }
    }

    /// <summary>
    /// A content control (the page frame) beside two item lists: the menu items and the options items.
    /// </summary>
    public class HamburgerMenu : ContentControl
    {
        /// <summary>
        /// These two lists are never placed in a visual tree, so their items are never shown or
        /// clicked; MahApps raises ItemInvoked and updates SelectedItem when the user clicks an
        /// item, but nothing in this stub raises ItemInvoked or changes either selection.
        /// </summary>
        private readonly ItemsControl buttons = new ItemsControl();
        private readonly ItemsControl optionsButtons = new ItemsControl();

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null, (d, e) => ((HamburgerMenu)d).buttons.ItemsSource = (IEnumerable)e.NewValue));
        public static readonly DependencyProperty OptionsItemsSourceProperty = DependencyProperty.Register(nameof(OptionsItemsSource),
            typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null, (d, e) => ((HamburgerMenu)d).optionsButtons.ItemsSource = (IEnumerable)e.NewValue));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(HamburgerMenu), new PropertyMetadata(null, (d, e) => ((HamburgerMenu)d).buttons.ItemTemplate = (DataTemplate)e.NewValue));
        public static readonly DependencyProperty OptionsItemTemplateProperty = DependencyProperty.Register(nameof(OptionsItemTemplate),
            typeof(DataTemplate), typeof(HamburgerMenu), new PropertyMetadata(null, (d, e) => ((HamburgerMenu)d).optionsButtons.ItemTemplate = (DataTemplate)e.NewValue));
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(HamburgerMenu));
        public static readonly DependencyProperty SelectedOptionsItemProperty =
            DependencyProperty.Register(nameof(SelectedOptionsItem), typeof(object), typeof(HamburgerMenu));

        public static readonly RoutedEvent ItemInvokedEvent = EventManager.RegisterRoutedEvent(nameof(ItemInvoked),
            RoutingStrategy.Direct, typeof(EventHandler<HamburgerMenuItemInvokedEventArgs>), typeof(HamburgerMenu));

        public event EventHandler<HamburgerMenuItemInvokedEventArgs> ItemInvoked
        {
            add => AddHandler(ItemInvokedEvent, value);
            remove => RemoveHandler(ItemInvokedEvent, value);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IEnumerable OptionsItemsSource { get => (IEnumerable)GetValue(OptionsItemsSourceProperty); set => SetValue(OptionsItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate OptionsItemTemplate { get => (DataTemplate)GetValue(OptionsItemTemplateProperty); set => SetValue(OptionsItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object SelectedOptionsItem { get => GetValue(SelectedOptionsItemProperty); set => SetValue(SelectedOptionsItemProperty, value); }

        public ItemCollection Items => buttons.Items;
        public ItemCollection OptionsItems => optionsButtons.Items;
    }

    public class HamburgerMenuItemInvokedEventArgs : RoutedEventArgs
    {
        public object InvokedItem { get; set; }
    }

    /// <summary>
    /// A plain class here, where in MahApps it is a Freezable, so Icon and Label cannot be binding
    /// targets and raise no change notice.
    /// </summary>
    public class HamburgerMenuIconItem
    {
        public object Icon { get; set; }
        public string Label { get; set; }
    }
}
