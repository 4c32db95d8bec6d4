/*
 * Defines a data-access contract grouped into regions for locations, devices, attendance logs,
 * settings, error logs, application ids, licensing, database creation, synchronization and backup
 * data, user backups, users, license limits and current device users. Most members return a Task;
 * LoadCurrentErrorLog, GetNamesErrorLog, WriteConnectionString and IsExistsHandPunchServiceExe are
 * synchronous. Location, device and user records are tied together by int ids passed as locationID
 * and deviceID.
 */
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ServiceLicenseKey;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApplicationId = HandPunchServiceManager.Model.ApplicationId;

namespace HandPunchServiceManager.Services
{
    public interface IDataService
    {
        #region Location
        Task<List<Location>> GetLocationsAsync();
        /// <summary>
        /// Returns the Location, whereas AddDeviceAsync returns a bare Task, so a caller adding a
        /// device gets nothing back.
        /// </summary>
        Task<Location> AddLocationAsync(Location location);
        Task UpdateLocationAsync(Location location);
        Task DeleteLocationAsync(Location location);
        #endregion

        #region DeletedLocations
        Task<List<Location>> GetDeletedLocationsAsync();
        Task RestoreLocationsAsync(IEnumerable<Location> locations);
        /// <summary>
        /// Takes a List, while RestoreLocationsAsync accepts any IEnumerable, so a restore caller
        /// can pass a query but a removal caller must first build a list.
        /// </summary>
        Task RemoveDeletedLocationsAsync(List<Location> locations);
        #endregion

        #region Device
        Task AddDeviceAsync(DeviceModel device);
        Task UpdateDeviceAsync(DeviceModel device);
        Task DeleteDeviceAsync(DeviceModel device);
        Task<List<DeviceModel>> GetActiveDevicesAsync();
        Task<List<DeviceModel>> GetDevicesAsync(int locationID);
        /// <summary>
        /// The next id comes from the service rather than the caller; GetNextIdDeviceUserAsync
        /// follows the same pattern for device users.
        /// </summary>
        Task<int> GetNextDeviceIdAsync();
        #endregion

        #region AttendanceLog
        Task AddAttendanceLogAsync(AttendanceLog attendanceLog);
        Task<List<AttendanceLog>> GetAttendancesLogAsync(DateTime from, DateTime to);
        #endregion

        #region Admin Settings
        Task<SettingsTab> GetTotalSettingsAsync();
        Task UpdateSettingsDownloadIntervalAsync(TimeSpan downloadInterval);
        Task UpdateSettingsIsDownloadLosAsync(bool isDownloadLogs);
        Task UpdateSettingsUserManagementSyncUsersByAsync(bool isDisabledSyncUsers, SyncUsersBy syncUsersBy, bool isEnableRealTimeUpdate);
        Task<SyncUser> GetSettingsIsSyncUsersAsync();
        #endregion

        #region ErrorLog
        string LoadCurrentErrorLog(string fileName);
        List<string> GetNamesErrorLog();
        #endregion

        #region ApplicationId
        Task AddApplicationIdAsync(ApplicationId applicationId);
        Task UpdateApplicationIdAsync(ApplicationId applicationId);
        Task<ApplicationId> GetApplicationIdAsync();
        /// <summary>
        /// Returns a string, the type that ILicensingService.CheckKeyAsync and the first
        /// UpdateValuesToVariablesAsync overload take as encodedAppId.
        /// </summary>
        Task<string> GetEncodedApplicationIdAsync();
        #endregion

        #region EnabledLicense
        Task UpdateValuesToVariablesAsync(LicenseLimit licenseLimit, string encodedAppId, bool isEnabledLicense);
        Task UpdateValuesToVariablesAsync(ApplicationId applicationId, bool isEnabledLicense);
        Task AddValuesToVariablesAsync(ApplicationId applicatioId);
        /// <summary>
        /// Lacks the Async suffix but returns a Task, as do AddUserBackup, PrepareToDeleteUser and
        /// CheckNumberOfDevicesToLimit, so each must still be awaited.
        /// </summary>
        Task SetRequest();
        #endregion

        #region CreateDatabase
        Task<DatabaseState> CheckStateDatabaseInstallerAsync();
        string WriteConnectionString();
        /// <summary>
        /// The connection string is passed in explicitly here and to CreateOrUpdateDatabaseAsync,
        /// and WriteConnectionString returns one synchronously.
        /// </summary>
        Task<bool> TestConnectionAsync(string connectionString);
        Task CreateOrUpdateDatabaseAsync(string connectionString);
        #endregion

        #region Synchronization Data
        Task<SynchronizationData> GetSynchronizationDataAsync();
        Task UpdateSynchronizationDataAsync(SynchronizationData synchronizationData);
        #endregion

        #region Backup Data
        Task<BackupData> GetBackupDataAsync();
        Task UpdateBackupDataAsync(BackupData backupData);
        #endregion

        #region UserBackup
        Task AddUserBackup(UserBackup userBackup);
        Task<List<BackupDate>> GetAllBackupDatesAsync(int locationID);
        Task<List<UserBackup>> GetUserBackupsAsync(DateTime downloadDate, int locationID);
        Task<List<UserBackup>> GetLatestBackupsAllUsersAsync(int locationID);
        Task DeleteUserBackupsAsync(IEnumerable<UserBackup> userBackups);
        #endregion

        #region Users
        /// <summary>
        /// Users come back as UserBackup records and are looked up per deviceID, not per location.
        /// </summary>
        Task<List<UserBackup>> GetUsersAsync(int deviceID);
        Task PrepareToDeleteUser(UserBackup user, bool isPerform);
        #endregion

        #region LicenseLimit
        Task<int> GetCountActivDevicesAsync();
        Task<LicenseLimit> GetLicenseLimitAsync();
        Task<bool> CheckNumberOfDevicesToLimit(LicenseLimit licenseLimit);
        #endregion

        #region DeviceUserCurrent
        Task<List<DeviceUserCurrent>> GetDeviceUsersCurrentAsync(int locationID);
        Task<int> GetNextIdDeviceUserAsync();
        Task<DeviceUserCurrent> AddDeviceUserCurrentAsync(DeviceUserCurrent deviceUser);
        Task<DeviceUserCurrent> UpdateDeviceUserCurrentAsync(DeviceUserCurrent deviceUser);
        Task<DeviceUserCurrent> DeleteDeviceUserCurrentAsync(DeviceUserCurrent deviceUser);
        Task DownloadDeviceUserCurrentAsync(DeviceUserCurrent deviceUserCurrent);
        Task DownloadDeviceUsersCurrentAsync(int deviceID);
        /// <summary>
        /// toDeviceID defaults to null, so a caller may give only the source device; the user id is
        /// a long, while device ids are int.
        /// </summary>
        Task SynchronizeHandAsync(long deviceUserCurrentID, int fromDeviceID, int? toDeviceID = null);
        Task<DeviceUserCurrent> SynchronizeUserAsync(DeviceUserCurrent deviceUser, DeviceModel deviceFrom, List<DeviceModel> devicesSync);          
        Task RegisterHandToDeviceAsync(DeviceModel device);
        Task CancelRegisterHandToDeviceAsync(DeviceModel device);
        Task ResetActionAsync(DeviceUserCurrent deviceUser);
        Task<List<BackupDeviceDB>> GetBackupsForRestoreAsync(DeviceUserCurrent deviceUser);
        Task<DeviceUserCurrent> GetUserFromBackupAsync(DeviceModel device, DateTime backupDate);
        /// <summary>
        /// withOverwrite is a byte that defaults to 0, so omitting it passes 0.
        /// </summary>
        Task<DeviceUserCurrent> CopyToDeviceUserCurrentAsync(DeviceUserCurrent deviceUser, int locationID, byte withOverwrite = 0);       
        #endregion

        bool IsExistsHandPunchServiceExe();
    }
}
