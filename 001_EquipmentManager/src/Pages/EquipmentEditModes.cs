/*
 * Two modes for an equipment form: creating a record or editing one.
 */
namespace EquipmentManager.Pages
{
    public enum EquipmentEditModes
    {
        Create = 0,
        Edit = 1
    }
}
