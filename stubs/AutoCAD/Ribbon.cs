// Stand-in for AutoCAD's .NET API, namespace Autodesk.Windows: the ribbon types the add-in's menu
// code names. They are WPF types and only compile here; no ribbon exists, so ComponentManager
// gives none.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// No setter or initializer, so Ribbon stays null throughout; in AutoCAD it is null only
        /// until the ribbon has been created, after which it returns the live control.
        /// </summary>
        public static RibbonControl Ribbon { get; }
        public static object ApplicationMenu { get; }
    }

    public class RibbonControl : DispatcherObject
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public enum RibbonItemSize { Standard = 0, Large = 1 }
    public enum RibbonItemResizeStyles { NoResize = 0 }

    public class RibbonItem
    {
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public object ToolTip { get; set; }
        public bool IsToolTipEnabled { get; set; }
        public RibbonItemSize Size { get; set; }
        public RibbonItemResizeStyles ResizeStyle { get; set; }
        public double MinWidth { get; set; }
        public double Height { get; set; }
    }

    public class RibbonLabel : RibbonItem { }

    public class RibbonButton : RibbonItem
    {
        public ICommand CommandHandler { get; set; }
        public object CommandParameter { get; set; }
        public Orientation Orientation { get; set; }
    }
}
