using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace EquipmentManager.Helpers
{
    public class WPFHelpers
    {
        /// <summary>
        /// Recurses a panel and returns all controls of the given types within it as a list
        /// </summary>
        public static List<Control> EnumerateControlsInPanel(Panel container, params Type[] types)
        {
            // Matching is by exact type, so subclasses of a requested type are skipped. Only
            // children whose direct base is Panel, such as Grid or StackPanel, are searched, plus
            // a Border holding such a panel.
            List<Control> controls = new List<Control>();
            foreach (var item in container.Children)
            {
                // Add child to collection if it's a control of the right type
                if (types.Contains(item.GetType()))
                    controls.Add(item as Control);

                // Recurse if item is a container
                if (item.GetType().BaseType == typeof(Panel))
                    controls.AddRange(EnumerateControlsInPanel(item as Panel, types));

                // Recurse if item is a border with a panel as child
                if (item.GetType() == typeof(Border))
                {
                    Border border = item as Border;
                    if (border.Child != null && border.Child.GetType().BaseType == typeof(Panel))
                    {
                        Panel borderChildPanel = border.Child as Panel;
                        controls.AddRange(EnumerateControlsInPanel(borderChildPanel, types));
                    }
                }
            }

            return controls;
        }
    }
}
