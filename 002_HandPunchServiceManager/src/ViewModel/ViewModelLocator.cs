/*
 * Builds the application's dependency container once, in the static constructor, and exposes each
 * view model as an instance property for XAML bindings. The constructor points the common service
 * locator at the MvvmLight SimpleIoc default container and registers the service implementations
 * and view model types. Each property getter then resolves its type through
 * ServiceLocator.Current. Which view models get registered depends on the FullVersion setting and
 * on whether the designer is running. Because a static constructor runs before any instance is
 * used, every registration is in place before the first getter call.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using HandPunchServiceManager.Design;
using HandPunchServiceManager.Services;
using GalaSoft.MvvmLight;
using NLog;
using WinserviceLauncher;

namespace HandPunchServiceManager.ViewModel
{
	/// <summary>
	/// This class contains static references to all the view models in the
	/// application and provides an entry point for the bindings.
	/// <para>
	/// See http://www.mvvmlight.net
	/// </para>
	/// </summary>
	public class ViewModelLocator
	{
        static ViewModelLocator()
        {
	        // This must come first, because every getter below goes through
	        // ServiceLocator.Current, which can only resolve once this provider is set.
	        ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

	        // The setting is read once here, so a change to it only affects which types are
	        // registered on the next process start.
	        bool isFullVersion = Properties.Settings.Default.FullVersion;

            // In the designer a design-time data service is registered instead, so design views
            // can be built without the real data service.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<IDataService, DesignDataService>();
            }
            else
            {
                SimpleIoc.Default.Register<IDataService, DataService>();
            }

	        SimpleIoc.Default.Register<IDialogService, DialogService>();
            SimpleIoc.Default.Register<INavigationService, NavigationService>();
	        // Factory registrations defer construction until the first resolve, so the logger and
	        // the launcher are created then rather than here.
	        SimpleIoc.Default.Register<ILogger>(() => LogManager.GetLogger(""));
	        SimpleIoc.Default.Register<ILicensingService, LicensingService>();
			SimpleIoc.Default.Register<ILauncher>(() => new Launcher("HandPunchService"));

            SimpleIoc.Default.Register<MainViewModel>();

	        // The location, device, service and log view models are registered only in the full
	        // version. Their properties further down still resolve them from the container, so
	        // with FullVersion false those properties have nothing registered to return.
	        if (isFullVersion)
	        {
		        SimpleIoc.Default.Register<LocationsViewModel>();
				SimpleIoc.Default.Register<DevicesViewModel>();
				SimpleIoc.Default.Register<ServiceViewModel>();
				SimpleIoc.Default.Register<ErrorLogViewModel>();
				SimpleIoc.Default.Register<AttendanceLogViewModel>();
			}
	        SimpleIoc.Default.Register<UserManagementViewModel>();
	        SimpleIoc.Default.Register<RegisterViewModel>();
            SimpleIoc.Default.Register<TabControlViewModel>();
	        // This is a second full-version group, covering the location, deleted-location and
	        // device management view models.
	        if (isFullVersion)
	        {
		        SimpleIoc.Default.Register<LocationManagementViewModel>();
		        SimpleIoc.Default.Register<DeletedLocationsViewModel>();
				SimpleIoc.Default.Register<DeviceManagementViewModel>();
			}
			SimpleIoc.Default.Register<DatabaseCreateViewModel>();
			// This is a third full-version group; the settings and user backup view models are
			// also absent when FullVersion is false.
			if (isFullVersion)
			{
				SimpleIoc.Default.Register<SettingsViewModel>();
				SimpleIoc.Default.Register<UserBackupViewModel>();
			}
            SimpleIoc.Default.Register<SyncHandModalWindowViewModel>();
	        SimpleIoc.Default.Register<SyncUserModalWindowViewModel>();
	        SimpleIoc.Default.Register<CopyToModalWindowViewModel>();
			SimpleIoc.Default.Register<RestoreFromBackupModalWindowViewModel>();
			SimpleIoc.Default.Register<UsersViewModel>();
            // This captures the dispatcher of the calling thread so that view models can marshal
            // work back onto it, which means the static constructor is expected to run on the UI
            // thread.
            DispatcherHelper.Initialize();
		}

        /// <summary>
        /// INSTANCES FOR BINDINGS
        /// </summary>
        public MainViewModel Main
        {
            // SimpleIoc hands back one cached instance per type, so each getter gives every
            // binding the same view model object rather than a new one.
            get {return ServiceLocator.Current.GetInstance<MainViewModel>();}
        }

        public TabControlViewModel TabControl
        {
            get { return ServiceLocator.Current.GetInstance<TabControlViewModel>(); }
        }

        public LocationsViewModel Locations
        {
            get { return ServiceLocator.Current.GetInstance<LocationsViewModel>(); }
        }

        public LocationManagementViewModel LocationManagement
        {
            get { return ServiceLocator.Current.GetInstance<LocationManagementViewModel>(); }
        }

        public DeletedLocationsViewModel DeletedLocations
        {
            get { return ServiceLocator.Current.GetInstance<DeletedLocationsViewModel>();}
        }

        public DeviceManagementViewModel DeviceManagement
        {
            get { return ServiceLocator.Current.GetInstance<DeviceManagementViewModel>(); }
        }

        public DevicesViewModel Devices
        {
            get {return ServiceLocator.Current.GetInstance<DevicesViewModel>(); }
        }

        public ServiceViewModel Service
        {
            get { return ServiceLocator.Current.GetInstance<ServiceViewModel>();}
        }

        public ErrorLogViewModel ErrorLog
        {
            get {return ServiceLocator.Current.GetInstance<ErrorLogViewModel>();}
        }

        public AttendanceLogViewModel AttendanceLog
        {
            get {return ServiceLocator.Current.GetInstance<AttendanceLogViewModel>();}
        }

        public RegisterViewModel Register
        {
            get {return ServiceLocator.Current.GetInstance<RegisterViewModel>();}
        }

        public DatabaseCreateViewModel DatabaseCreate
        {
            get { return ServiceLocator.Current.GetInstance<DatabaseCreateViewModel>(); }
        }

        public SettingsViewModel Settings
        {
            get { return ServiceLocator.Current.GetInstance<SettingsViewModel>(); }
        }

	    public UserBackupViewModel UserBackup
	    {
		    get { return ServiceLocator.Current.GetInstance<UserBackupViewModel>(); }
	    }

	    public UsersViewModel Users
	    {
		    get { return ServiceLocator.Current.GetInstance<UsersViewModel>();}
	    }

	    public UserManagementViewModel UserManagement
	    {
		    get {return ServiceLocator.Current.GetInstance<UserManagementViewModel>();}
	    }

		public SyncHandModalWindowViewModel SyncHandModalWindow
		{
			get {return ServiceLocator.Current.GetInstance<SyncHandModalWindowViewModel>(); }
		}

		public RestoreFromBackupModalWindowViewModel RestoreFromBackupModalWindow
	    {
		    get { return ServiceLocator.Current.GetInstance<RestoreFromBackupModalWindowViewModel>(); }
	    }

	    public SyncUserModalWindowViewModel SyncUserModalWindow
	    {
		    get {return ServiceLocator.Current.GetInstance<SyncUserModalWindowViewModel>();}
	    }

	    public CopyToModalWindowViewModel CopyToModalWindow
	    {
		    get {return ServiceLocator.Current.GetInstance<CopyToModalWindowViewModel>(); }
	    }

		/// <summary>
		/// Cleans up all the resources.
		/// </summary>
		public static void Cleanup()
		{
		}
	}
}
