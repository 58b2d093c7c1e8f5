using System;
using MahApps.Metro.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels
{
    /// <summary>
    /// A hamburger menu entry that names the page it opens, by XAML Uri and by page type. An entry
    /// with no destination is not a navigation entry, and the windows ignore it when invoked.
    /// </summary>
    public class MenuItem : HamburgerMenuIconItem
    {
        public Uri NavigationDestination { get; set; }

        public Type NavigationType { get; set; }

        public bool IsNavigation => NavigationDestination != null;
    }
}
