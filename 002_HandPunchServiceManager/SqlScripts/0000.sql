-- Full schema of a new HandPunchData database (revision 0 -> 14). DatabaseInstaller has already
-- created Versions and its DB row. Batches are split on lines holding only GO.
CREATE TABLE Variables (
    VariableName nvarchar(50) NOT NULL CONSTRAINT PK_Variables PRIMARY KEY,
    VariableValue nvarchar(max) NULL,
    Description nvarchar(250) NULL
)
CREATE TABLE Locations (
    LocationID int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Locations PRIMARY KEY,
    LocationName nvarchar(100) NOT NULL,
    Province nvarchar(50) NULL,
    Deleted bit NOT NULL DEFAULT 0,
    LastModified datetime NOT NULL DEFAULT GETDATE()
)
-- BaudRate is NULL for TCP/IP readers; serial readers keep the COM number in DevicePort.
-- Status is the user download status text: Ready, Downloading, Download Error.
CREATE TABLE DeviceList (
    DeviceID int NOT NULL CONSTRAINT PK_DeviceList PRIMARY KEY,
    LocationID int NOT NULL CONSTRAINT FK_DeviceList_Locations REFERENCES Locations (LocationID),
    Active bit NOT NULL,
    IsMaster bit NOT NULL DEFAULT 0,
    DeviceName nvarchar(100) NOT NULL,
    DeviceHost nvarchar(250) NULL,
    DevicePort int NOT NULL,
    DeviceAddress tinyint NOT NULL,
    Timeout tinyint NOT NULL,
    BaudRate int NULL,
    TimeZoneID nvarchar(100) NULL,
    Status nvarchar(20) NOT NULL DEFAULT 'Ready'
)
-- One row per user per reader with its pending action for the HandPunch service:
-- ActionID = ActionState (0 Downloading, 1 Adding, 2 Updating, 3 Deleting, 4 Enrollment),
-- Status = DeviceUserStatus (0 Ready, 1 Pending, 2 Error). Privilege = AccessLevel (0, 4, 5).
CREATE TABLE DeviceUsers (
    DeviceID int NOT NULL CONSTRAINT FK_DeviceUsers_DeviceList REFERENCES DeviceList (DeviceID),
    UserID int NOT NULL,
    UserName nvarchar(50) NULL,
    TimeZone tinyint NOT NULL DEFAULT 0,
    Threshold tinyint NOT NULL DEFAULT 0,
    Privilege tinyint NOT NULL DEFAULT 0,
    HandTemplate nvarchar(max) NULL,
    ActionID tinyint NOT NULL,
    Status tinyint NOT NULL DEFAULT 1,
    ActionTime datetime NOT NULL DEFAULT GETDATE(),
    CompletionTime datetime NULL,
    CONSTRAINT PK_DeviceUsers PRIMARY KEY (DeviceID, UserID)
)
-- SyncOperationID = SyncOperations (0 None, 1 Added, 2 Updated, 3 Deleted, 4 Error).
CREATE TABLE UserBackups (
    DeviceID int NOT NULL CONSTRAINT FK_UserBackups_DeviceList REFERENCES DeviceList (DeviceID),
    UserID int NOT NULL,
    UserName nvarchar(50) NULL,
    TimeZone tinyint NOT NULL,
    Threshold tinyint NOT NULL,
    Privilege tinyint NOT NULL,
    HandTemplate nvarchar(max) NULL,
    DownloadDate datetime NOT NULL,
    SyncOperationID tinyint NOT NULL DEFAULT 0,
    CONSTRAINT PK_UserBackups PRIMARY KEY (DeviceID, UserID, DownloadDate)
)
-- TACode: 1 IN, 2 OUT, 3 BreakIN, 4 BreakOUT.
CREATE TABLE AttendanceLog (
    AttendanceLogID bigint IDENTITY(1,1) NOT NULL CONSTRAINT PK_AttendanceLog PRIMARY KEY,
    DeviceID int NOT NULL CONSTRAINT FK_AttendanceLog_DeviceList REFERENCES DeviceList (DeviceID),
    DeviceUserID int NOT NULL,
    AttendanceTime datetime NOT NULL,
    TACode tinyint NOT NULL,
    DownloadTime datetime NOT NULL
)
-- ApplicationId and LastLoad are left out: without them the manager starts in trial.
INSERT INTO Variables (VariableName, VariableValue, Description)
SELECT 'DownloadLogsInterval', '5', 'Minutes between attendance log downloads.' UNION ALL
SELECT 'DownloadLogs', 'Enable', 'User can Enable/Disable for Attendance logs to be downloaded.' UNION ALL
SELECT 'SynchronizationDayOfWeek', 'MO;TU;WE;TH;FR;SA;SU', 'Days on which the device clocks are synchronized.' UNION ALL
SELECT 'SynchronizeTimeAt', '00:00:00', 'Time of day of the clock synchronization.' UNION ALL
SELECT 'SynchronizeTimeWith', 'Database Server', 'Clock source: Database Server or Local Server.' UNION ALL
SELECT 'DownloadUsersDayOfWeek', 'MO;TU;WE;TH;FR;SA;SU', 'Days on which users are backed up.' UNION ALL
SELECT 'DownloadUsersTimeAt', '01:00:00', 'Time of day of the user backup.' UNION ALL
SELECT 'TotalBackups', '7', 'Number of user backups kept.' UNION ALL
SELECT 'SyncUsers', 'Enable', 'Enable/Disable the synchronization of users.' UNION ALL
SELECT 'SyncUsersBy', 'Backup', 'Users are synchronized by Backup or Download.' UNION ALL
SELECT 'RealTimeUpdate', 'Disable', 'Enable/Disable real time update of users.'
GO
CREATE VIEW V_UserBackups AS
SELECT b.DeviceID, d.DeviceName, d.IsMaster, d.LocationID, b.UserID, b.UserName, b.Privilege, b.HandTemplate,
    b.Threshold, b.TimeZone, b.DownloadDate AS BackupOn,
    CASE b.SyncOperationID WHEN 1 THEN 'Added' WHEN 2 THEN 'Updated' WHEN 3 THEN 'Deleted' WHEN 4 THEN 'Error' ELSE '' END AS SyncStatus,
    CASE WHEN EXISTS (SELECT * FROM DeviceUsers u WHERE u.DeviceID = b.DeviceID AND u.UserID = b.UserID
        AND u.ActionID = 3 AND u.Status = 1) THEN 'Pending' ELSE '' END AS Status
FROM UserBackups b JOIN DeviceList d ON d.DeviceID = b.DeviceID
GO
CREATE PROCEDURE PR_GetLocations AS
SELECT LocationID, LocationName, Province, Deleted, LastModified FROM Locations WHERE Deleted = 0 ORDER BY LocationName
GO
CREATE PROCEDURE PR_GetLocationsDeleted AS
SELECT LocationID, LocationName, Province, Deleted, LastModified FROM Locations WHERE Deleted = 1 ORDER BY LocationName
GO
-- A deleted location keeps its name, so it blocks a new location with the same name.
CREATE PROCEDURE PR_AddLocation @LocationName nvarchar(100), @Province nvarchar(50), @LocationID int OUTPUT AS
IF EXISTS (SELECT * FROM Locations WHERE LocationName = @LocationName)
BEGIN
    RAISERROR('The location with name "%s" already exists. If you had previously deleted location with the same name, check deleted locations.', 16, 1, @LocationName)
    RETURN
END
INSERT INTO Locations (LocationName, Province) VALUES (@LocationName, @Province)
SET @LocationID = SCOPE_IDENTITY()
GO
-- Also restores a deleted location (RestoreLocationsAsync saves it again through this procedure).
CREATE PROCEDURE PR_UpdateLocation @LocationID int, @LocationName nvarchar(100), @Province nvarchar(50) AS
IF EXISTS (SELECT * FROM Locations WHERE LocationName = @LocationName AND LocationID <> @LocationID)
BEGIN
    RAISERROR('The location with name "%s" already exists. If you had previously deleted location with the same name, check deleted locations.', 16, 1, @LocationName)
    RETURN
END
UPDATE Locations SET LocationName = @LocationName, Province = @Province, Deleted = 0, LastModified = GETDATE()
WHERE LocationID = @LocationID
GO
-- Marks the location deleted; with @IsNotRestored = 1 removes it for good with its devices.
CREATE PROCEDURE PR_DeleteLocation @LocationID int, @IsNotRestored bit = 0 AS
SET XACT_ABORT ON
IF @IsNotRestored = 0
BEGIN
    UPDATE Locations SET Deleted = 1, LastModified = GETDATE() WHERE LocationID = @LocationID
    RETURN
END
IF EXISTS (SELECT * FROM AttendanceLog a JOIN DeviceList d ON d.DeviceID = a.DeviceID WHERE d.LocationID = @LocationID)
BEGIN
    RAISERROR('The location with ID %d cannot be deleted permanently because its devices are used in the AttendanceLog.', 16, 1, @LocationID)
    RETURN
END
BEGIN TRAN
DELETE u FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID WHERE d.LocationID = @LocationID
DELETE b FROM UserBackups b JOIN DeviceList d ON d.DeviceID = b.DeviceID WHERE d.LocationID = @LocationID
DELETE FROM DeviceList WHERE LocationID = @LocationID
DELETE FROM Locations WHERE LocationID = @LocationID
COMMIT
GO
-- Shared by the add/update procedures of TCP/IP (@BaudRate NULL) and serial (@DeviceHost NULL) readers.
-- A location has one master, so a new master demotes the old one.
CREATE PROCEDURE PR_SaveDevice @IsNew bit, @DeviceID int, @LocationID int, @Active bit, @DeviceName nvarchar(100),
    @DeviceHost nvarchar(250), @BaudRate int, @DevicePort int, @DeviceAddress tinyint, @Timeout tinyint,
    @TimeZoneID nvarchar(100), @IsMaster bit AS
IF @IsNew = 1 AND EXISTS (SELECT * FROM DeviceList WHERE DeviceID = @DeviceID)
BEGIN
    RAISERROR('The device with ID %d already exits.', 16, 1, @DeviceID)
    RETURN
END
IF EXISTS (SELECT * FROM DeviceList WHERE DeviceName = @DeviceName AND DeviceID <> @DeviceID)
BEGIN
    RAISERROR('The device with name %s already exits. Name must be unique.', 16, 1, @DeviceName)
    RETURN
END
IF @IsMaster = 1
    UPDATE DeviceList SET IsMaster = 0 WHERE LocationID = @LocationID AND DeviceID <> @DeviceID
IF @IsNew = 1
    INSERT INTO DeviceList (DeviceID, LocationID, Active, IsMaster, DeviceName, DeviceHost, DevicePort, DeviceAddress, Timeout, BaudRate, TimeZoneID)
    VALUES (@DeviceID, @LocationID, @Active, @IsMaster, @DeviceName, @DeviceHost, @DevicePort, @DeviceAddress, @Timeout, @BaudRate, @TimeZoneID)
ELSE
    UPDATE DeviceList SET LocationID = @LocationID, Active = @Active, IsMaster = @IsMaster, DeviceName = @DeviceName,
        DeviceHost = @DeviceHost, DevicePort = @DevicePort, DeviceAddress = @DeviceAddress, Timeout = @Timeout,
        BaudRate = @BaudRate, TimeZoneID = @TimeZoneID
    WHERE DeviceID = @DeviceID
GO
CREATE PROCEDURE PR_AddTcpIpDevice @DeviceID int, @LocationID int, @Active bit, @DeviceName nvarchar(100), @DeviceHost nvarchar(250),
    @DevicePort int, @DeviceAddress tinyint, @Timeout tinyint, @TimeZoneID nvarchar(100), @IsMaster bit AS
EXEC PR_SaveDevice 1, @DeviceID, @LocationID, @Active, @DeviceName, @DeviceHost, NULL, @DevicePort, @DeviceAddress, @Timeout, @TimeZoneID, @IsMaster
GO
CREATE PROCEDURE PR_AddSerialDevice @DeviceID int, @LocationID int, @Active bit, @DeviceName nvarchar(100), @BaudRate int,
    @DevicePort int, @DeviceAddress tinyint, @Timeout tinyint, @TimeZoneID nvarchar(100), @IsMaster bit AS
EXEC PR_SaveDevice 1, @DeviceID, @LocationID, @Active, @DeviceName, NULL, @BaudRate, @DevicePort, @DeviceAddress, @Timeout, @TimeZoneID, @IsMaster
GO
CREATE PROCEDURE PR_UpdateTcpIpDevice @DeviceID int, @LocationID int, @Active bit, @DeviceName nvarchar(100), @DeviceHost nvarchar(250),
    @DevicePort int, @DeviceAddress tinyint, @Timeout tinyint, @TimeZoneID nvarchar(100), @IsMaster bit AS
EXEC PR_SaveDevice 0, @DeviceID, @LocationID, @Active, @DeviceName, @DeviceHost, NULL, @DevicePort, @DeviceAddress, @Timeout, @TimeZoneID, @IsMaster
GO
CREATE PROCEDURE PR_UpdateSerialDevice @DeviceID int, @LocationID int, @Active bit, @DeviceName nvarchar(100), @BaudRate int,
    @DevicePort int, @DeviceAddress tinyint, @Timeout tinyint, @TimeZoneID nvarchar(100), @IsMaster bit AS
EXEC PR_SaveDevice 0, @DeviceID, @LocationID, @Active, @DeviceName, NULL, @BaudRate, @DevicePort, @DeviceAddress, @Timeout, @TimeZoneID, @IsMaster
GO
-- The text is parsed by DevicesViewModel: "The device with ID <n> used the some AttendanceLog."
CREATE PROCEDURE PR_DeleteDevice @DeviceId int AS
SET XACT_ABORT ON
IF EXISTS (SELECT * FROM AttendanceLog WHERE DeviceID = @DeviceId)
BEGIN
    RAISERROR('The device with ID %d used the some AttendanceLog.', 16, 1, @DeviceId)
    RETURN
END
BEGIN TRAN
DELETE FROM DeviceUsers WHERE DeviceID = @DeviceId
DELETE FROM UserBackups WHERE DeviceID = @DeviceId
DELETE FROM DeviceList WHERE DeviceID = @DeviceId
COMMIT
GO
-- Readers the HandPunch service polls: active, in a location that is not deleted.
CREATE PROCEDURE PR_GetActiveTcpIpDevices AS
SELECT d.DeviceID, d.LocationID, d.DeviceName, d.DeviceHost, d.DevicePort, d.DeviceAddress, d.Timeout, d.TimeZoneID, d.IsMaster
FROM DeviceList d JOIN Locations l ON l.LocationID = d.LocationID
WHERE d.Active = 1 AND l.Deleted = 0 AND d.BaudRate IS NULL
GO
CREATE PROCEDURE PR_GetActiveSerialDevices AS
SELECT d.DeviceID, d.LocationID, d.DeviceName, d.BaudRate, d.DevicePort, d.DeviceAddress, d.Timeout, d.TimeZoneID, d.IsMaster
FROM DeviceList d JOIN Locations l ON l.LocationID = d.LocationID
WHERE d.Active = 1 AND l.Deleted = 0 AND d.BaudRate IS NOT NULL
GO
CREATE PROCEDURE PR_GetAllDevices @LocationID int AS
SELECT * FROM DeviceList WHERE LocationID = @LocationID ORDER BY DeviceID
GO
CREATE PROCEDURE PR_GetNextDeviceId AS
SELECT ISNULL(MAX(DeviceID), 0) + 1 AS NextDeviceID FROM DeviceList
GO
-- Whole days from @DateFrom to @DateTo inclusive.
CREATE PROCEDURE PR_GetRangeAttendanceLog @DateFrom datetime, @DateTo datetime AS
SELECT a.AttendanceLogID, a.AttendanceTime, a.DeviceID, d.Active, d.DeviceAddress, d.DeviceHost, d.DeviceName, d.DevicePort,
    d.Timeout, a.DeviceUserID, a.TACode, a.DownloadTime
FROM AttendanceLog a JOIN DeviceList d ON d.DeviceID = a.DeviceID
WHERE a.AttendanceTime >= @DateFrom AND a.AttendanceTime < DATEADD(day, 1, CAST(@DateTo AS date))
ORDER BY a.AttendanceTime
GO
CREATE PROCEDURE PR_AddAttLog @DeviceUserID int, @DeviceID int, @AttendanceTime datetime, @TACode tinyint, @DownloadTime datetime AS
INSERT INTO AttendanceLog (DeviceUserID, DeviceID, AttendanceTime, TACode, DownloadTime)
VALUES (@DeviceUserID, @DeviceID, @AttendanceTime, @TACode, @DownloadTime)
GO
CREATE PROCEDURE PR_GetSettings AS
SELECT VariableName, VariableValue, Description FROM Variables
GO
CREATE PROCEDURE PR_AddSettings @VariableName nvarchar(50), @VariableValue nvarchar(max), @Description nvarchar(250) AS
INSERT INTO Variables (VariableName, VariableValue, Description) VALUES (@VariableName, @VariableValue, @Description)
GO
-- A NULL description keeps the stored one; a missing setting is added.
CREATE PROCEDURE PR_UpdateSettings @VariableName nvarchar(50), @VariableValue nvarchar(max), @Description nvarchar(250) AS
UPDATE Variables SET VariableValue = @VariableValue, Description = ISNULL(@Description, Description) WHERE VariableName = @VariableName
IF @@ROWCOUNT = 0
    INSERT INTO Variables (VariableName, VariableValue, Description) VALUES (@VariableName, @VariableValue, @Description)
GO
-- Trial download request (ProtectionAssistant.SetRequest): the HandPunch service reads it on its next cycle.
CREATE PROCEDURE PR_SetRequest @Request nvarchar(max) AS
UPDATE Variables SET VariableValue = @Request WHERE VariableName = 'Request'
IF @@ROWCOUNT = 0
    INSERT INTO Variables (VariableName, VariableValue) VALUES ('Request', @Request)
GO
CREATE PROCEDURE PR_GetAllBackupDates @LocationID int AS
SELECT DISTINCT CAST(CAST(BackupOn AS date) AS datetime) AS BackupDate FROM V_UserBackups
WHERE LocationID = @LocationID ORDER BY BackupDate DESC
GO
CREATE PROCEDURE PR_GetUserBackups @DownloadDate datetime, @LocationID int AS
SELECT * FROM V_UserBackups
WHERE LocationID = @LocationID AND CAST(BackupOn AS date) = CAST(@DownloadDate AS date)
ORDER BY DeviceID, UserID, BackupOn
GO
CREATE PROCEDURE PR_GetLatestBackups @LocationID int AS
SELECT * FROM (SELECT *, ROW_NUMBER() OVER (PARTITION BY DeviceID, UserID ORDER BY BackupOn DESC) AS RowNo
               FROM V_UserBackups WHERE LocationID = @LocationID) b
WHERE RowNo = 1 ORDER BY DeviceID, UserID
GO
CREATE PROCEDURE PR_AddUserBackup @DeviceID int, @UserID int, @UserName nvarchar(50), @TimeZone tinyint, @Threshold tinyint,
    @Privilege tinyint, @HandTemplate nvarchar(max), @DownloadDateTime datetime, @SyncOperationID tinyint AS
INSERT INTO UserBackups (DeviceID, UserID, UserName, TimeZone, Threshold, Privilege, HandTemplate, DownloadDate, SyncOperationID)
VALUES (@DeviceID, @UserID, @UserName, @TimeZone, @Threshold, @Privilege, @HandTemplate, @DownloadDateTime, @SyncOperationID)
GO
-- Dates reach the manager as text without milliseconds, so a backup is matched within its second.
CREATE PROCEDURE PR_DeleteUserBackup @DeviceID int, @UserID int, @DownloadDate datetime AS
DELETE FROM UserBackups WHERE DeviceID = @DeviceID AND UserID = @UserID
    AND DownloadDate >= @DownloadDate AND DownloadDate < DATEADD(second, 1, @DownloadDate)
GO
CREATE PROCEDURE PR_GetBackupsForRestore @UserID int, @LocationID int AS
SELECT BackupOn AS DownloadDate, DeviceID, DeviceName FROM V_UserBackups
WHERE UserID = @UserID AND LocationID = @LocationID ORDER BY BackupOn DESC, DeviceID
GO
CREATE PROCEDURE PR_GetUserFromBackup @DeviceID int, @UserID int, @BackupDate datetime AS
SELECT TOP 1 UserID, UserName, Privilege, HandTemplate, Threshold, TimeZone FROM UserBackups
WHERE DeviceID = @DeviceID AND UserID = @UserID AND DownloadDate >= @BackupDate AND DownloadDate < DATEADD(second, 1, @BackupDate)
ORDER BY DownloadDate DESC
GO
-- Users of one reader; Status is 'Pending' while their deletion waits for the service.
CREATE PROCEDURE PR_GetUsers @DeviceID int AS
SELECT UserID, Privilege, CASE WHEN ActionID = 3 AND Status = 1 THEN 'Pending' ELSE '' END AS Status
FROM DeviceUsers WHERE DeviceID = @DeviceID ORDER BY UserID
GO
-- @Perform = 1 asks the service to delete the user from the reader; 0 withdraws that request.
CREATE PROCEDURE PR_PrepareToDeleteUser @DeviceID int, @UserID int, @Perform bit AS
IF @Perform = 1
    UPDATE DeviceUsers SET ActionID = 3, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
    WHERE DeviceID = @DeviceID AND UserID = @UserID
ELSE
    UPDATE DeviceUsers SET Status = 0 WHERE DeviceID = @DeviceID AND UserID = @UserID AND ActionID = 3 AND Status = 1
GO
-- Two result sets for one location's active readers: one row per user (values that differ between
-- readers give -1; TemplateState 1 = hand on every reader, -1 = on some, 0 = on none), then one row
-- per user and reader, with NULL values where the reader does not hold the user.
CREATE PROCEDURE PR_GetUsersCurrent @LocationID int AS
DECLARE @Devices int
SELECT @Devices = COUNT(*) FROM DeviceList WHERE LocationID = @LocationID AND Active = 1
SELECT u.UserID, MAX(u.UserName) AS UserName,
    CASE WHEN MIN(u.TimeZone) = MAX(u.TimeZone) THEN MIN(u.TimeZone) ELSE -1 END AS TimeZone,
    CASE WHEN MIN(u.Threshold) = MAX(u.Threshold) THEN MIN(u.Threshold) ELSE -1 END AS Threshold,
    CASE WHEN MIN(u.Privilege) = MAX(u.Privilege) THEN MIN(u.Privilege) ELSE -1 END AS Privilege,
    CASE WHEN COUNT(u.HandTemplate) = @Devices THEN 1 WHEN COUNT(u.HandTemplate) > 0 THEN -1 ELSE 0 END AS TemplateState,
    MAX(u.Status) AS Status
FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID
WHERE d.LocationID = @LocationID AND d.Active = 1
GROUP BY u.UserID ORDER BY u.UserID
SELECT x.UserID, d.DeviceID, d.DeviceName, u.UserName, u.TimeZone, u.Threshold, u.Privilege, u.HandTemplate, u.ActionTime,
    u.CompletionTime,
    CASE WHEN u.UserID IS NULL THEN ''
        ELSE CASE u.Status WHEN 0 THEN 'Ready' WHEN 1 THEN 'Pending' ELSE 'Error' END + ' ('
            + CASE u.ActionID WHEN 0 THEN 'Downloading' WHEN 1 THEN 'Adding' WHEN 2 THEN 'Updating' WHEN 3 THEN 'Deleting' ELSE 'Enrollment' END
            + ')' END AS Status
FROM (SELECT DISTINCT du.UserID FROM DeviceUsers du JOIN DeviceList dl ON dl.DeviceID = du.DeviceID
      WHERE dl.LocationID = @LocationID AND dl.Active = 1) x
    CROSS JOIN DeviceList d
    LEFT JOIN DeviceUsers u ON u.DeviceID = d.DeviceID AND u.UserID = x.UserID
WHERE d.LocationID = @LocationID AND d.Active = 1
ORDER BY x.UserID, d.DeviceID
GO
CREATE PROCEDURE PR_GetNextUserID AS
SELECT ISNULL(MAX(UserID), 0) + 1 AS NextUserID FROM (SELECT UserID FROM DeviceUsers UNION ALL SELECT UserID FROM UserBackups) u
GO
-- Queues an action for the service; a delete keeps the stored values.
CREATE PROCEDURE PR_UpdateUserCurrent @DeviceID int, @UserID int, @UserName nvarchar(50), @TimeZone tinyint, @Threshold tinyint,
    @Privilege tinyint, @HandTemplate nvarchar(max), @ActionID tinyint AS
IF @ActionID = 3
    UPDATE DeviceUsers SET ActionID = 3, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
    WHERE DeviceID = @DeviceID AND UserID = @UserID
ELSE
    UPDATE DeviceUsers SET UserName = @UserName, TimeZone = @TimeZone, Threshold = @Threshold, Privilege = @Privilege,
        HandTemplate = @HandTemplate, ActionID = @ActionID, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
    WHERE DeviceID = @DeviceID AND UserID = @UserID
GO
CREATE PROCEDURE PR_AddUserCurrent @DeviceID int, @UserID int, @UserName nvarchar(50), @TimeZone tinyint, @Threshold tinyint,
    @Privilege tinyint, @HandTemplate nvarchar(max), @ActionID tinyint AS
IF EXISTS (SELECT * FROM DeviceUsers WHERE DeviceID = @DeviceID AND UserID = @UserID)
    EXEC PR_UpdateUserCurrent @DeviceID, @UserID, @UserName, @TimeZone, @Threshold, @Privilege, @HandTemplate, @ActionID
ELSE
    INSERT INTO DeviceUsers (DeviceID, UserID, UserName, TimeZone, Threshold, Privilege, HandTemplate, ActionID)
    VALUES (@DeviceID, @UserID, @UserName, @TimeZone, @Threshold, @Privilege, @HandTemplate, @ActionID)
GO
-- Reads the user back from every active reader of the location that holds it.
CREATE PROCEDURE PR_DownloadUser @UserID int, @LocationID int AS
UPDATE u SET ActionID = 0, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID
WHERE u.UserID = @UserID AND d.LocationID = @LocationID AND d.Active = 1
GO
-- Asks the service to read all users of the reader.
CREATE PROCEDURE PR_DownloadUsers @DeviceID int AS
UPDATE DeviceList SET Status = 'Downloading' WHERE DeviceID = @DeviceID
GO
-- Copies the hand template to @ToDeviceID, or with NULL to every other active reader of the
-- source location that holds the user.
CREATE PROCEDURE PR_SynchronizeHand @UserID int, @FromDeviceID int, @ToDeviceID int = NULL AS
UPDATE t SET HandTemplate = f.HandTemplate, ActionID = 2, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
FROM DeviceUsers t
    JOIN DeviceList dt ON dt.DeviceID = t.DeviceID
    JOIN DeviceUsers f ON f.UserID = t.UserID AND f.DeviceID = @FromDeviceID
    JOIN DeviceList df ON df.DeviceID = f.DeviceID
WHERE t.UserID = @UserID AND t.DeviceID <> @FromDeviceID
    AND (t.DeviceID = @ToDeviceID OR (@ToDeviceID IS NULL AND dt.LocationID = df.LocationID AND dt.Active = 1))
GO
CREATE PROCEDURE PR_RegisterHand @DeviceID int, @UserID int AS
UPDATE DeviceUsers SET ActionID = 4, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
WHERE DeviceID = @DeviceID AND UserID = @UserID
GO
CREATE PROCEDURE PR_CancelHandRegistration @DeviceID int, @UserID int AS
UPDATE DeviceUsers SET Status = 2, CompletionTime = GETDATE()
WHERE DeviceID = @DeviceID AND UserID = @UserID AND ActionID = 4 AND Status = 1
GO
-- Actions that ended in error are queued again.
CREATE PROCEDURE PR_ResetAction @UserID int, @LocationID int AS
UPDATE u SET Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID
WHERE u.UserID = @UserID AND d.LocationID = @LocationID AND u.Status = 2
GO
-- Copies the user to every active reader of another location, taking the values of a source reader
-- that holds a hand. CopyToModalWindowViewModel asks to overwrite when the text ends with the question.
CREATE PROCEDURE PR_CopyUserCurrent @UserID int, @LocationID_From int, @LocationID_To int, @WithOverwrite bit = 0 AS
DECLARE @LocationName nvarchar(100), @UserName nvarchar(50), @TimeZone tinyint, @Threshold tinyint, @Privilege tinyint,
    @HandTemplate nvarchar(max)
IF @WithOverwrite = 0 AND EXISTS (SELECT * FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID
                                  WHERE u.UserID = @UserID AND d.LocationID = @LocationID_To)
BEGIN
    SELECT @LocationName = LocationName FROM Locations WHERE LocationID = @LocationID_To
    RAISERROR('The user with ID %d already exists in location "%s". Do you want to overwrite?', 16, 1, @UserID, @LocationName)
    RETURN
END
SELECT TOP 1 @UserName = u.UserName, @TimeZone = u.TimeZone, @Threshold = u.Threshold, @Privilege = u.Privilege,
    @HandTemplate = u.HandTemplate
FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID
WHERE u.UserID = @UserID AND d.LocationID = @LocationID_From
ORDER BY CASE WHEN u.HandTemplate IS NULL THEN 1 ELSE 0 END, d.IsMaster DESC, d.DeviceID
UPDATE u SET UserName = @UserName, TimeZone = @TimeZone, Threshold = @Threshold, Privilege = @Privilege,
    HandTemplate = @HandTemplate, ActionID = 2, Status = 1, ActionTime = GETDATE(), CompletionTime = NULL
FROM DeviceUsers u JOIN DeviceList d ON d.DeviceID = u.DeviceID
WHERE u.UserID = @UserID AND d.LocationID = @LocationID_To AND d.Active = 1
INSERT INTO DeviceUsers (DeviceID, UserID, UserName, TimeZone, Threshold, Privilege, HandTemplate, ActionID)
SELECT d.DeviceID, @UserID, @UserName, @TimeZone, @Threshold, @Privilege, @HandTemplate, 1
FROM DeviceList d
WHERE d.LocationID = @LocationID_To AND d.Active = 1
    AND NOT EXISTS (SELECT * FROM DeviceUsers u WHERE u.DeviceID = d.DeviceID AND u.UserID = @UserID)
GO
UPDATE Versions SET Revision = 14, ModifiedOn = GETDATE() WHERE AppCode = 'DB'
GO
