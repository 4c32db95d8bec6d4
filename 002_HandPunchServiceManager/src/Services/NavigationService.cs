/*
 * Maps view names and activation states to the view models the shell displays. Every branch passes
 * the matching field to one helper, which returns that field when it is set and otherwise resolves
 * an instance of the requested type from the service locator. Unknown tab names fall back to the
 * locations view, and unknown first-window requests fall back to the tab control view.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;

namespace HandPunchServiceManager.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// One field per view model type; each branch below passes its own field to the helper.
        /// </summary>
        private LocationsViewModel _LocationsViewModel;
        private LocationManagementViewModel _LocationManagementViewModel;
        private DeletedLocationsViewModel _DeletedLocationsViewModel;
        private DeviceManagementViewModel _DeviceManagementViewModel;
        private DevicesViewModel _DevicesViewModel;
        private ServiceViewModel _ServiceViewModel;
        private ErrorLogViewModel _ErrorLogViewModel;
        private AttendanceLogViewModel _AttendanceLogViewModel;

        private RegisterViewModel _RegisterViewModel;
        private TabControlViewModel _TabControlViewModel;
        private DatabaseCreateViewModel _DatabaseCreateViewModel;

        private SettingsViewModel _SettingsViewModel;

        private UserBackupViewModel _UserBackupViewModel;
        private UsersViewModel _UsersViewModel;
        private UserManagementViewModel _UserManagementViewModel;

        /// <summary>
        /// Only tab views are listed here; a name such as TabControl or Registration hits the
        /// default and yields the locations view model.
        /// </summary>
        public ViewModelBase ShowTab(ViewModelNames viewName)
        {

            switch (viewName)
            {
                case ViewModelNames.Locations:
                    return GetViewModelLazzyInitializing<LocationsViewModel>(_LocationsViewModel);
                case ViewModelNames.LocationManagement:
                    return GetViewModelLazzyInitializing<LocationManagementViewModel>(_LocationManagementViewModel);
                case ViewModelNames.DeletedLocations:
                    return GetViewModelLazzyInitializing<DeletedLocationsViewModel>(_DeletedLocationsViewModel);
                case ViewModelNames.Devices:
                    return GetViewModelLazzyInitializing<DevicesViewModel>(_DevicesViewModel);
                case ViewModelNames.DeviceManagement:
                    return GetViewModelLazzyInitializing<DeviceManagementViewModel>(_DeviceManagementViewModel);
                case ViewModelNames.Service:
                    return GetViewModelLazzyInitializing<ServiceViewModel>(_ServiceViewModel);
                case ViewModelNames.Settings:
                    return GetViewModelLazzyInitializing<SettingsViewModel>(_SettingsViewModel);
                case ViewModelNames.ErrorLog:
                    return GetViewModelLazzyInitializing<ErrorLogViewModel>(_ErrorLogViewModel);
                case ViewModelNames.AttendanceLog:
                    return GetViewModelLazzyInitializing<AttendanceLogViewModel>(_AttendanceLogViewModel);
                case ViewModelNames.UserBackup:
                    return GetViewModelLazzyInitializing<UserBackupViewModel>(_UserBackupViewModel);
                case ViewModelNames.Users:
                    return GetViewModelLazzyInitializing<UsersViewModel>(_UsersViewModel);
                case ViewModelNames.DeviceUserManagement:
                    return GetViewModelLazzyInitializing<UserManagementViewModel>(_UserManagementViewModel);
                default:
                    return GetViewModelLazzyInitializing<LocationsViewModel>(_LocationsViewModel);
            }
        }

        /// <summary>
        /// Chooses the startup screen by name; any name other than Registration resolves the tab
        /// control view model.
        /// </summary>
        public ViewModelBase ShowFirstWindow(ViewModelNames viewName)
        {
            switch (viewName)
            {
                case ViewModelNames.TabControl:
                    return GetViewModelLazzyInitializing<TabControlViewModel>(_TabControlViewModel);
                case ViewModelNames.Registration:
                    return GetViewModelLazzyInitializing<RegisterViewModel>(_RegisterViewModel);
                default:
                    return GetViewModelLazzyInitializing<TabControlViewModel>(_TabControlViewModel);
            }
        }

        /// <summary>
        /// Both Trial and License open the tab control; only LicenseIsCorrupted sends the user to
        /// registration, and any other state also opens the tab control.
        /// </summary>
        public ViewModelBase ShowFirstWindow(ActivationState activationState)
        {
            switch (activationState)
            {
                case ActivationState.Trial:
                    return GetViewModelLazzyInitializing<TabControlViewModel>(_TabControlViewModel);
                case ActivationState.License:
                    return GetViewModelLazzyInitializing<TabControlViewModel>(_TabControlViewModel);
                case ActivationState.LicenseIsCorrupted:
                    return GetViewModelLazzyInitializing<RegisterViewModel>(_RegisterViewModel);
                default:
                    return GetViewModelLazzyInitializing<TabControlViewModel>(_TabControlViewModel);
            }
        }

        /// <summary>
        /// Resolves the database creation view model through the same helper, apart from the tab
        /// and first-window mappings.
        /// </summary>
        public ViewModelBase ShowDbInstaller()
        {
            return GetViewModelLazzyInitializing<DatabaseCreateViewModel>(_DatabaseCreateViewModel);
        }

        /// <summary>
        /// Returns the given view model when set; otherwise asks the service locator for T, so
        /// whether repeated calls share one instance depends on how T is registered there.
        /// </summary>
        private ViewModelBase GetViewModelLazzyInitializing<T>(ViewModelBase viewModel) where T : ViewModelBase
        {
            if (viewModel == null)
            {
                viewModel = ServiceLocator.Current.GetInstance<T>();
            }
            return viewModel;
        }
    }
}
