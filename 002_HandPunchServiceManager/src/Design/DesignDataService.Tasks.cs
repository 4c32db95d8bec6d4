/*
 * Gives each task-returning member of the design-time data service a body that accepts its
 * arguments and does nothing. No argument is read, so null objects, empty lists and zero ids all
 * complete the same way. The returned task runs an empty delegate and never faults, which lets a
 * view model await these calls in a designer without a database or a device.
 */
using HandPunchServiceManager.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApplicationId = HandPunchServiceManager.Model.ApplicationId;

namespace HandPunchServiceManager.Design
{
    /// <summary>
    /// The members of <see cref="DesignDataService"/> that return a plain Task: nothing is stored,
    /// each one finishes at once on a thread-pool task.
    /// </summary>
    public partial class DesignDataService
    {
        #region Location
        /// <summary>
        /// Delete and restore ignore their input, so deleting a location and then restoring it
        /// leaves nothing changed and raises no error.
        /// </summary>
        public Task UpdateLocationAsync(Location location) => Task.Factory.StartNew(() => { });
        public Task DeleteLocationAsync(Location location) => Task.Factory.StartNew(() => { });
        public Task RestoreLocationsAsync(IEnumerable<Location> locations) => Task.Factory.StartNew(() => { });
        public Task RemoveDeletedLocationsAsync(List<Location> locations) => Task.Factory.StartNew(() => { });
        #endregion

        #region Device
        public Task AddDeviceAsync(DeviceModel device) => Task.Factory.StartNew(() => { });
        public Task UpdateDeviceAsync(DeviceModel device) => Task.Factory.StartNew(() => { });
        public Task DeleteDeviceAsync(DeviceModel device) => Task.Factory.StartNew(() => { });
        /// <summary>
        /// The attendance log is not kept anywhere, so nothing added here can be read back later.
        /// </summary>
        public Task AddAttendanceLogAsync(AttendanceLog attendanceLog) => Task.Factory.StartNew(() => { });
        #endregion

        #region Admin Settings
        public Task UpdateSettingsDownloadIntervalAsync(TimeSpan downloadInterval) => Task.Factory.StartNew(() => { });
        public Task UpdateSettingsIsDownloadLosAsync(bool isDownloadLogs) => Task.Factory.StartNew(() => { });
        /// <summary>
        /// All three settings are dropped together, and no combination of them is checked or
        /// refused.
        /// </summary>
        public Task UpdateSettingsUserManagementSyncUsersByAsync(bool isDisabledSyncUsers, SyncUsersBy syncUsersBy, bool isEnableRealTimeUpdate) => Task.Factory.StartNew(() => { });
        public Task UpdateSynchronizationDataAsync(SynchronizationData synchronizationData) => Task.Factory.StartNew(() => { });
        public Task UpdateBackupDataAsync(BackupData backupData) => Task.Factory.StartNew(() => { });
        #endregion

        #region ApplicationId and EnabledLicense
        public Task AddApplicationIdAsync(ApplicationId applicationId) => Task.Factory.StartNew(() => { });
        public Task UpdateApplicationIdAsync(ApplicationId applicationId) => Task.Factory.StartNew(() => { });
        /// <summary>
        /// Both overloads do nothing, so it makes no difference which one a call binds to.
        /// </summary>
        public Task UpdateValuesToVariablesAsync(LicenseLimit licenseLimit, string encodedAppId, bool isEnabledLicense) => Task.Factory.StartNew(() => { });
        public Task UpdateValuesToVariablesAsync(ApplicationId applicationId, bool isEnabledLicense) => Task.Factory.StartNew(() => { });
        public Task AddValuesToVariablesAsync(ApplicationId applicatioId) => Task.Factory.StartNew(() => { });
        /// <summary>
        /// Unlike ProtectionAssistant.SetRequest, this neither encrypts the current time nor calls
        /// PR_SetRequest.
        /// </summary>
        public Task SetRequest() => Task.Factory.StartNew(() => { });
        /// <summary>
        /// The connection string is neither parsed nor opened, so even a malformed one gives a
        /// completed task.
        /// </summary>
        public Task CreateOrUpdateDatabaseAsync(string connectionString) => Task.Factory.StartNew(() => { });
        #endregion

        #region UserBackup and Users
        public Task AddUserBackup(UserBackup userBackup) => Task.Factory.StartNew(() => { });
        public Task DeleteUserBackupsAsync(IEnumerable<UserBackup> userBackups) => Task.Factory.StartNew(() => { });
        public Task PrepareToDeleteUser(UserBackup user, bool isPerform) => Task.Factory.StartNew(() => { });
        #endregion

        #region DeviceUserCurrent
        public Task DownloadDeviceUserCurrentAsync(DeviceUserCurrent deviceUserCurrent) => Task.Factory.StartNew(() => { });
        public Task DownloadDeviceUsersCurrentAsync(int deviceID) => Task.Factory.StartNew(() => { });
        /// <summary>
        /// Whether toDeviceID is left at its null default or given, the call completes the same
        /// way.
        /// </summary>
        public Task SynchronizeHandAsync(long deviceUserCurrentID, int fromDeviceID, int? toDeviceID = null) => Task.Factory.StartNew(() => { });
        public Task RegisterHandToDeviceAsync(DeviceModel device) => Task.Factory.StartNew(() => { });
        /// <summary>
        /// Cancelling completes at once, even when no registration was started for the device.
        /// </summary>
        public Task CancelRegisterHandToDeviceAsync(DeviceModel device) => Task.Factory.StartNew(() => { });
        public Task ResetActionAsync(DeviceUserCurrent deviceUser) => Task.Factory.StartNew(() => { });
        #endregion
    }
}
