/*
 * Supplies the fixed texts the manager application shows to users: confirmation prompts, error
 * notices, success notes and license warnings, grouped by regions named after the screens that use
 * them. Most entries are get-only static properties set once from a literal, so every read returns
 * the same string object. A few are static methods that build a prompt by interpolating a location
 * name, device name or number into a sentence, returning a new string on each call. Nothing here
 * checks state, shows a dialog or logs; callers decide when and how each text is used.
 */
namespace HandPunchServiceManager.Messages
{
    /// <summary>
    /// Declared as an ordinary class but holds only static members, so code reads it as
    /// MessagesApp.Member and creating an instance gives access to nothing.
    /// </summary>
    public class MessagesApp
    {
        public static string HandPunchServiceTitle { get; } = "HandPunch Service";
        public static string AppName { get; } = "HandPunch Service Manager";

        /// <summary>
        /// This is text only; whether exiting actually discards changes depends on the caller that
        /// shows this prompt.
        /// </summary>
        public static string YouWantToExit { get; } = "Are you sure you want to exit? All changes will not be applied.";
        public static string SomeErrorOccurredSeeLog { get; } = "Some error occurred. See log.";

        /// <summary>
        /// Two literals are joined with + into one string when the property is initialized; the
        /// double spaces between sentences are part of the text and appear in the displayed
        /// message.
        /// </summary>
        public static string WeEereUnableToVerifyYourHandPunchServiceLicense { get; } =
            "We were unable to verify your HandPunch Service license.  Service has been stopped.  " +
            "Please reinstall the license or contact Example Vendor via email support@vendor.example or 1-888-555-0100.";

        #region DataBase ViewModel

        public static string ErrorCheckUpdatingDatabase { get; } = "Error Checking is updating the Database.";
        public static string CreateOrUpdateDatabaseSuccessful { get; } = "Create or Update Database successful!";
        public static string UnableSaveDownloadIntervalDatabase { get; } = "Unable to save Download Interval to Database.";
        public static string UnableSaveIsDownloadLogsDatabase { get; } = "Unable to save Is DownloadLogs to Database.";
        public static string UnableSaveIsSyncUsersDatabase { get; } = "Unable to save Is SyncUsers to Database.";

        #endregion

        #region Location ViewModel

        public static string ConnectionError { get; } = "Connection error";
        /// <summary>
        /// Interpolation inserts the name as given, with nothing added: "Main" gives "Are you sure
        /// you want to delete Main?", and a null name is treated as empty, giving "...delete ?".
        /// </summary>
        public static string YouWantDeleteLocation(string locationName)
        {
            return $"Are you sure you want to delete {locationName}?";
        }

        public static string YouWantDeleteSelectedLocations { get; } = "Are you sure you want to delete selected locations?";
        
        public static string UnableDeleteLocations { get; } = "Unable to delete this Locations.";
        public static string UnableDeleteLocation { get; } = "Unable to delete this Location.";

        public static string YouCannotDeleteLocationBecauseContainsDevices { get; } =
            "You cannot delete this Location because it contains devices.";

        public static string UnableRetrieveLocations { get; } = "Unable to retrieve locations.";
        public static string UnableSaveLocation { get; } = "Unable to save Location.";
        /// <summary>
        /// For "Warehouse" this returns "Unable to add this Warehouse location because name already
        /// exists...", and the closing sentence sends the user to the deleted locations list.
        /// </summary>
        public static string UnableSaveLocationWithSameNameAlreadyExists(string locationName)
        {
            return $"Unable to add this {locationName} location because name already exists. If you had previously deleted location with the same name, check deleted locations.";
        }

        public static string SelectLocationsFromList { get; } = "Select Locations from list.";
        /// <summary>
        /// Unlike its neighbours, this holds an uppercase fragment rather than a full sentence to
        /// display; any caller that looks for it inside other text depends on its exact wording and
        /// casing, so edit it only together with such matching.
        /// </summary>
        public static string SqlErrorMessageLocationNameAlreadyExists { get; } = "THE LOCATION WITH NAME";

        #endregion

        #region Deleted Locations

        /// <summary>
        /// Built like the restore prompt below, with the name followed by the word location:
        /// "North" yields "...permanently delete North location? All associated devices will be
        /// deleted permanently...".
        /// </summary>
        public static string YouWantToDeleteLocationPermanently(string locationName)
        {
            return $"Are you sure you want to permanently delete {locationName} location? All associated devices will be deleted permanently. This operation cannot be undone";
        }

        public static string YouWantToDeleteSelectedLocationsPermanently { get; } = 
            "Are you sure you want to permanently delete selected locations? All associated devices will be deleted permanently. This operation cannot be undone";

        public static string YouWantRestoreSelectedLocations { get; } = "Are you sure you want to restore selected locations?";

        /// <summary>
        /// Adds the word "location" after the name, unlike the plain delete prompt above, so
        /// "North" reads "Are you sure you want to restore North location?".
        /// </summary>
        public static string YouWantRestoreLocation(string locationName)
        {
            return $"Are you sure you want to restore {locationName} location?";
        }
        public static string UnableRemoveDeletedLocations { get; } = "Unable to remove this deleted Locations.";

        public static string UnableRetrieveDeletedLocations { get; } = "Unable to retrieve deleted locations.";
        public static string UnableRestoreLocation { get; } = "Unable to restore Locations.";
        public static string SelectDeletedLocationsFromList { get; } = "Select Deleted Locations from list.";

        #endregion

        #region Device ViewModel

        public static string UnableRetrieveNextDeviceId { get; } = "Unable to retrieve next Device Id";
        public static string UnableRetrieveDevices { get; } = "Unable to retrieve devices.";
        public static string SelectDeviceFromList { get; } = "Select device from list.";
        public static string YouWillWantRemoveSelectedDevices { get; } = "You will want remove selected devices?";
        public static string YouWillWantRemoveSelectedDevice { get; } = "You will want remove selected device?";

        /// <summary>
        /// The argument goes straight before the closing period with no separator, so the caller
        /// must supply any leading space: " (ID 5)" gives "...deactivate this device instead (ID
        /// 5).", while an empty string ends the sentence at "instead.".
        /// </summary>
        public static string DeviceCannotDeleteBecauseAreAttendanceLogsAssociatedWithThisDevice(string endMessageDeviceID)
        {
            return $"This device cannot be deleted because there are attendance logs associated with this device. Please deactivate this device instead{endMessageDeviceID}.";
        }

        /// <summary>
        /// The integer is written into the sentence as its decimal text, so 7 gives "...delete
        /// device with ID 7 because there are backups associated with it...".
        /// </summary>
        public static string UnableDeleteDeviceWithBackups(int deviceID)
        {
            return $"You cannod delete device with ID {deviceID} because there are backups associated with it. Please delete user.";
        }

        public static string FillOutAllFieldsCorrectly { get; } = "Fill out all the fields correctly.";
        public static string UnableDeleteDevice { get; } = "Unable to delete this device.";
        public static string UnableSaveDevice { get; } = "Unable to save Device.";

        /// <summary>
        /// Returns a fresh string on each call; "Lobby" gives "The device with name Lobby already
        /// exits. Name must be unique.".
        /// </summary>
        public static string DeviceWithNameAlreadyExits(string deviceName)
        {
            return $"The device with name {deviceName} already exits. Name must be unique.";
        }

        public static string DeviceWithIdAlreadyExits(int deviceID)
        {
            return $"The device with ID {deviceID} already exits.";
        }

        /// <summary>
        /// Only the limit is variable; for 10 the text begins "Your license supports up to 10
        /// active devices." and the rest, including the contact details, is fixed text that must be
        /// edited here if it changes.
        /// </summary>
        public static string YourLicenseSupportsUpTo_X_ActiveDevices(int licenseLimit)
        {
            return $"Your license supports up to {licenseLimit} active devices.  To adding more devices you have to purchase additional licenses. Please contact support@vendor.example or call 1-888-555-0100.";
        }

        /// <summary>
        /// Takes two independent numbers and does no arithmetic, so the caller computes how many
        /// devices can still be activated: limit 10 and 3 give "...up to 10 active devices. You can
        /// activate only 3 devices...". A value larger than the limit is not rejected here.
        /// </summary>
        public static string YourLicenseSupportsUpTo_X_ActiveDevices_YouCanActivate_Y_Devices(int licenseLimit, int canActivatedDevices)
        {
            return $"Your license supports up to {licenseLimit} active devices. You can activate only {canActivatedDevices} devices. If you need additional liceses, please contact support@vendor.example or call 1-888-555-0100.";
        }

        /// <summary>
        /// These three texts tell the user to make another device Master first; enforcing that is
        /// left to the callers that show them.
        /// </summary>
        public static string CannotSetDeviceInactiveBecauseItMaster { get; } = 
            "You cannot create this device inactive because it is Master. Set another device as Master before deactivating this device.";

        public static string CannotSetDeviceNonMaster { get; } =
            "You cannot set this device as non Master. Set another device as Master instead.";

        public static string MasteDeviceCannotDeleted { get; } =
            "Master device cannot be deleted. Please set another device as master before deleting this one.";

        #endregion

        #region History ViewModel

        public static string UnableRetrieveAttendances { get; } = "Unable to retrieve attendances.";

        #endregion

        #region Error Log

        public static string UnableRetrieveErrorLog { get; } = "Unable to retrieve Error Log.";
        public static string UnableConnectServiceLogFile { get; } = "Unable to connect to service log file.";
        public static string UnableDeleteErrorLog { get; } = "Unable to delete this error log.";

        #endregion

        #region Registration ViewModel

        /// <summary>
        /// These have the same text as MessagesService.ValidKey and KeyIsCorrupted but are held
        /// separately, so changing one copy leaves the other as it was, and code that compares or
        /// shows both can drift apart.
        /// </summary>
        public static string ValidKey { get; } = "Valid Key.";
        public static string KeyIsCorrupted { get; } = "Key is corrupted.";
        public static string SuccessfullyRegistered { get; } = "Application successfully registered.";
        public static string RegistrationCompletedSuccessfully { get; } = "Registration completed successfully.";
        public static string RegistrationCompletedInsuccessfull { get; } = "Registration completed insuccessfull.";

        public static string InvalidLicenseKeyMakeConnectedInternet { get; } =
            "Invalid license key. Please make sure you are connected to the internet, check your key and try again.";

        public static string UnableRetrieveRequestHandPunchService { get; } = "Unable to retrieve Request HandPunchService.";
        public static string UnableRetrieveInterval { get; } = "Unable to retrieve interval.";
        public static string RegistrationError { get; } = "Registration error.";
        public static string ErrorCheckKey { get; } = "Error check key.";
        public static string InvalidLicenseKey { get; } = "Invalid license key. Please, check your key and try again.";

        #endregion

        #region Settings

        public static string UnableRetrieveSynchronizationTime { get; } = "Unable to retrieve synchronization time.";

        #endregion

        #region User backup

        public static string UnableRetrieveBackupData { get; } = "Unable to retrieve backup data.";
        public static string UnableRetrieveUserBackups { get; } = "Unable to retrieve user backups.";
        public static string UnableRetrieveBackupDates { get; } = "Unable to retrieve backup dates.";
        public static string SelectBackupsFromList { get; } = "Select backups from list.";
        public static string ErrorOccurredDeletedUserBackups { get; } = "Error occurred on delete user backups.";
        public static string ErrorOccurredExportingUserBackups { get; } = "Error occurred while exporting user backups.";

        public static string YouSureWantDeleteSelectedBackupsFromDatabase { get; } =
            "Are you sure you want to delete selected backups from the database. This operation cannot be undone.";

        /// <summary>
        /// This is a short label rather than a sentence, unlike the rest of this region, and it is
        /// returned as is for the caller to use.
        /// </summary>
        public static string AllLatestBackup { get; } = "All Latest";

        #endregion

        #region Users

        public static string UnableRetrieveUsers { get; } = "Unable to retrieve users.";
        public static string SelectUsersFromList { get; } = "Select users from list.";
        public static string DeletingUserFromMasterDevice { get; } = "You are deleting user(s) from master device.  This user(s) will be deleted from all devices.";
        public static string YouWantToDeleteDeviceUserFromAllOtherDevices { get; } = "Do you want to delete this device user from ALL other devices?";
        public static string ErrorOccurredDeletedUsers { get; } = "Error occurred on delete user(s).";
        public static string ErrorOccurredCancelDeleteUsers { get; } = "Error occurred cancel on delete user(s).";
        public static string ErrorOccurredUpdateUser { get; } = "Error occurred on update user.";
        public static string UnableSaveUser { get; } = "Unable to save User.";
        public static string UnableSynchronizeHand { get; } = "Unable to synchronize hand.";
        public static string UnableSynchronizeUser { get; } = "Unable to synchronize user.";
        public static string UnableCopyUser { get; } = "Unable to copy user.";
        public static string UnableAddingUsers { get; } = "Unable to adding Users.";
        public static string UnableRetrieveNextUserID { get; } = "Unable to retrieve next UserID.";

        public static string UnableRetrieveDeviceUsersCurrent { get; } = "Unable to retrieve Device Users Current.";
        public static string UnableDownloadDeviceUsersCurrent { get; } = "Unable to download Device Users Current.";
        /// <summary>
        /// The property name speaks of failing to add, but the text gives the cause: the selected
        /// location has no devices.
        /// </summary>
        public static string UnableAddedDeviceUsersCurrent { get; } = "You cannot add new user because there are no devices in the selected location.";

        /// <summary>
        /// This only states the accepted range, 0 or 30 through 250. The actual check is done by
        /// the caller, so both must change together if the range does.
        /// </summary>
        public static string ThresholdValueMustBe0or30_250 { get; } = "Threshold value must be 0 or 30-250.";
        public static string ErrorConnectingToDevice { get; } = "Error connecting to the device.";
        public static string UnablePerformResetAction { get; } = "Unable to perform reset action";
        public static string UnableRetrieveDeviceUserFromBackup { get; } = "Unable to retrieve Device User from backup.";
        public static string UnableSaveForRestoreFromBackupUser { get; } = "Unable to save User for restore from backup.";
        /// <summary>
        /// For "Front Desk" the prompt reads "...stand in front of the Front Desk device and press
        /// OK..."; the wording assumes the dialog showing it offers an OK button.
        /// </summary>
        public static string YouAreAboutToEnrollEmployeeHand(string deviceName)
        {
            return $"You are about to enroll employee's hand.  Please ask employee to stand in front of the {deviceName} device and press OK to continue when ready.";
        }

        public static string UnableToCopyUsertoSpecifiedLocationsBecauseThereAreNoDevices { get; } =
            "Unable to copy user to specified locations because there are no devices in that location.";

        #endregion

        #region Settings

        /// <summary>
        /// This is a second Settings region; the first one, placed before the user backup region,
        /// holds only the synchronization time message.
        /// </summary>
        public static string UnableRetrieveIsDownloadLogs { get; } = "Unable to retrieve Is DownloadLogs.";
        public static string UnableRetrieveIsSyncUsers { get; } = "Unable to retrieve Is SyncUsers.";
        public static string ErrorOccuredSaveSynchronizationTime { get; } = "Error occured while saved Synchronize time.";
        public static string UnableRetrieveSettings { get; } = "Unable to retrieve settings.";
        public static string ErrorOccurredStartingHandPunchService { get; } = "Error occurred while starting HandPunch Service.";
        public static string ErrorOccurredStoppingHandPunchService { get; } = "Error occurred while stopping HandPunch Service.";
        public static string ErrorOccurredRestartingHandPunchService { get; } = "Error occurred while restarting HandPunch Service.";
        /// <summary>
        /// This is phrased as a yes/no question, so it suits a confirmation dialog rather than a
        /// plain notice.
        /// </summary>
        public static string ServiceMustBeRestarted { get; } = "Service must be restarted in order for changes to be applied.  Would you like to restart the service now?";

        #endregion
    }
}
