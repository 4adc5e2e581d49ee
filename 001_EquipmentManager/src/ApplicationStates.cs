/*
 * Names the screens that pages pass to the parent window's Navigate method.
 */
namespace EquipmentManager {
    public enum ApplicationStates
    {
        Startup = 0,
        MainMenu = 1,
        CompanyDetails = 2,
        EquipmentList = 3,
        AddEquipment = 4,
        UserFeedback = 5,
    }
}
