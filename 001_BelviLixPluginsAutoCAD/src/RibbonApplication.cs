using System.Collections.Generic;
using Autodesk.Windows;

namespace BelviLix.Plugins.AutoCAD
{
    /// <summary>
    /// The customer's ribbon tab in AutoCAD: one panel with a button per plug-in command.
    /// </summary>
    public class RibbonApplication
    {
        /// <summary>
        /// Adds a panel with the given commands to the customer's ribbon tab, creating the tab when
        /// it does not exist yet. Each button sends its command to the command line through
        /// RibbonCommandHandler.
        /// </summary>
        /// <param name="customerName">Customer name, used as the tab and panel title</param>
        /// <param name="commands">Commands shown as buttons, in order</param>
        public RibbonApplication(string customerName, List<RibbonCommandData> commands)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon == null)
            {
                return;
            }

            RibbonTab tab = ribbon.FindTab(customerName);
            if (tab == null)
            {
                tab = new RibbonTab { Id = customerName, Title = customerName };
                ribbon.Tabs.Add(tab);
            }

            var source = new RibbonPanelSource { Title = customerName };
            var handler = new RibbonCommandHandler();
            foreach (RibbonCommandData command in commands)
            {
                source.Items.Add(new RibbonButton
                {
                    Name = command.CommandName,
                    Text = command.CommandName,
                    ShowText = true,
                    Size = RibbonItemSize.Large,
                    Image = command.SmallImage,
                    LargeImage = command.LargeImage,
                    ToolTip = new RibbonToolTip
                    {
                        Title = command.CommandName,
                        Content = command.ShortTooltip,
                        ExpandedContent = command.ExpandedTooltip,
                        ExpandedImage = command.TooltipImage
                    },
                    CommandParameter = command.ExecCommand,
                    CommandHandler = handler
                });
            }

            tab.Panels.Add(new RibbonPanel { Source = source });
        }
    }
}
