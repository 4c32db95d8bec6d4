/*
 * Declares a single enum of message tokens, grouped per line, with a trailing comment naming a
 * view model or facade.
 */
namespace HandPunchServiceManager.Messages
{
	public enum MessagesToken
	{
		#region ViewModels
		/// <summary>
		/// No member sets a value, so NavigationMain is 0 and each later member is one more, in
		/// declaration order; inserting or reordering a member renumbers every member after it.
		/// </summary>
		NavigationMain,	//MainVM 
		AddLocation, UpdateLocation, UpdateLocationManager, SendLocationsToTabControl, SendLocationsToLocations,	//LocationsVM 
		SendLocationsToDevices, SendLocationsToDeletedLocations, SendLocationsToDeletedDevices, SendLocationsToDeletedDeviceUsers,	//DevicesVM 
		SendLocationsToLocationManagement, SendLocationsToDeviceManagement, SendLocationsToAttLogs, SendLocationsToUsers, SendLocationsToUserBackup,	//TabControlVM
		/// <summary>
		/// This line has no trailing comment, so its two restore tokens have no named group.
		/// </summary>
		LoadRestoreLocations, SendRestoreLocationsToLocations,
		IsAddOrEditItemToExit, IsLocationsChangedToUserBackup, IsLocationsChangedToTabControl,  //NavigationVM
		AddDevice, UpdateDevice, UpdateDeviceManager, IsRefreshDevices,	//EditDeviceVM
		/// <summary>
		/// These tokens are also tagged MainVM, like NavigationMain above, and UsersVM appears on
		/// two lines as well, so a view model's tokens are not always listed together.
		/// </summary>
		IsBusy, IsBusySearch,	//MainVM 
		ActivationStateToTabControl, ActivationStateToRegistration, ActivationStateToService, ActivationStateToMain, ActivationStateToEditDevice, ActivationStateToDevices, ClearRegistration,//RegistrationVM
		CreateDatabaseReview, IsCreateDatabase,	//DatabaseCreateVM
		StartLoadErrorLog,	//ErrorLogVM
		FirstWindow, Tabs,	//NavigationFacade
		TabsEnable, MenuEnable, //NavigationRibbonVM
		LicenseLimitToDevices, LicenseLimitToEditDevice, //Messages with LicenseLimit object
		SendFromDevicesToModalWindowSyncHand, SendToDevicesToModalWindowSyncHand, ResponseSyncHand, ResponseSyncUser, ResponseCopyTo, //UsersVM
		SendDeviceUserToModalWindowSyncUser, SendDeviceUserToModalWindowCopyTo, SendLocationsToModalWindowCopyTo, SendBackupDatesToModalWindowRestoreFromBackup, //DeviceUserManagement
		SendDeviceUserFromBackupToUsers, //ModalWindowRestoreFromBackupVM
		UpdateDeviceUserManager,	//EditUserVM
		AddedDeviceUser,	//UsersVM
		SendDevicesToUsers,	//DevicesManagementVM
		HideTabs_Service_Setting, HideTabsExceptUsersTab, FreezeAllTabs,	//SyncUsersVM, CopyToVM
		#endregion
	}
}
