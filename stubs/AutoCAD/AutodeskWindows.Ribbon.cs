// Stand-in for the AutoCAD host's ribbon (Autodesk.Windows): the ribbon control with its tabs,
// panels and items, kept as plain objects. Images are held as given (WPF ImageSource objects).
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Autodesk.Windows
{
    /// <summary>
    /// Gives access to the application's ribbon.
    /// </summary>
    public static class ComponentManager
    {
        /// <summary>
        /// The ribbon of the application window.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    /// <summary>
    /// The ribbon: a row of tabs.
    /// </summary>
    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();

        /// <summary>
        /// Returns the tab with the given id, or null.
        /// </summary>
        public RibbonTab FindTab(string id)
        {
            return Tabs.FirstOrDefault(tab => tab.Id == id);
        }
    }

    /// <summary>
    /// A ribbon tab holding panels.
    /// </summary>
    public class RibbonTab
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    /// <summary>
    /// A panel on a tab; its content comes from its source.
    /// </summary>
    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    /// <summary>
    /// The title and items of a panel.
    /// </summary>
    public class RibbonPanelSource
    {
        public string Title { get; set; }

        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    /// <summary>
    /// Display size of a ribbon item.
    /// </summary>
    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    /// <summary>
    /// Common part of everything placed on a panel.
    /// </summary>
    public class RibbonItem
    {
        public string Text { get; set; }

        public bool ShowText { get; set; }

        public RibbonItemSize Size { get; set; }

        /// <summary>
        /// The small image (an ImageSource).
        /// </summary>
        public object Image { get; set; }

        /// <summary>
        /// The large image (an ImageSource).
        /// </summary>
        public object LargeImage { get; set; }

        /// <summary>
        /// A string or a RibbonToolTip.
        /// </summary>
        public object ToolTip { get; set; }
    }

    /// <summary>
    /// A tooltip with a short and an expanded part.
    /// </summary>
    public class RibbonToolTip
    {
        public string Title { get; set; }

        public object Content { get; set; }

        public object ExpandedContent { get; set; }

        /// <summary>
        /// The image of the expanded part (an ImageSource).
        /// </summary>
        public object ExpandedImage { get; set; }
    }

    /// <summary>
    /// Ribbon button members beyond its name and command parameter.
    /// </summary>
    public partial class RibbonButton : RibbonItem
    {
        /// <summary>
        /// Runs when the button is pressed; it is passed the button itself.
        /// </summary>
        public ICommand CommandHandler { get; set; }
    }
}
