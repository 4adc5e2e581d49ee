/*
 * Groups an equipment record with an action-required flag and a text brush for display.
 */
using System.Windows.Media;

using EquipmentManager.Data.Models;

namespace EquipmentManager.Data.ViewModels
{
    public class EquipmentViewModel
    {
        public Equipment Equipment { get; set; }
        public bool ActionRequired { get; set; }
        public SolidColorBrush Foreground { get; set; }
    }
}
