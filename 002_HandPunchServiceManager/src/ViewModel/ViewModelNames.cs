/*
 * View names taken by INavigationService.ShowTab and ShowFirstWindow, numbered in declaration
 * order with Main as 0, the default.
 */
namespace HandPunchServiceManager.ViewModel
{
    public enum ViewModelNames
    {
        Main,
        TabControl,
        Registration,
        DatabaseCreate,
        Locations,
        LocationManagement,
        DeletedLocations,
        Devices,
        DeviceManagement,
        Service,
        Settings,
        AttendanceLog,
        ErrorLog,
        UserBackup,
        Users,
        DeviceUserManagement,
        ModalWindowSyncHand
    }
}
