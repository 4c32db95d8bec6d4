/*
 * Reads and writes data for locations, devices, attendance logs, key/value settings, user backups,
 * licence values and per-device user records, using named database procedures and a few inline SQL
 * statements. Most public methods wrap a private synchronous worker in Task.Factory.StartNew, so
 * failures come back through the returned task. Most workers build a fresh Db from the connection
 * string held in the one mutable field. That string is read from connection.db beside the
 * executable when the object is built, and CreateOrUpdateDatabaseAsync replaces it. Settings are
 * loaded as one list of name/value rows by GetSettings and then parsed by small helpers, so
 * GetTotalSettingsAsync can fill a whole settings tab from a single read. The user-management
 * methods update the caller's in-memory models after each write, so those objects reflect the
 * pending actions.
 */
using HandPunchServiceManager.Data;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Protector;
using HandPunchServiceManager.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApplicationId = HandPunchServiceManager.Model.ApplicationId;

namespace HandPunchServiceManager.Services
{
    /// <summary>
    /// The connection string is the only instance state, so tasks started from one instance share
    /// nothing else. The loops in RemoveDeletedLocationsAsync, RestoreLocationsAsync and the
    /// user-management methods reuse one Db per call, while the other methods build one per
    /// operation.
    /// </summary>
    public class DataService : IDataService
    {
        private const string _DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm";
        /// <summary>
        /// Null when connection.db is absent at construction. CreateOrUpdateDatabaseAsync
        /// overwrites it, and each Db built afterwards from this field uses the new value.
        /// </summary>
        private string _ConnectionString;

        public DataService()
        {
            // The string is loaded once here, so editing connection.db later has no effect on this
            // instance until CreateOrUpdateDatabaseAsync replaces the field.
            _ConnectionString = GetConnectionString();
        }

        #region    Locations

        /// <summary>
        /// Active and deleted locations use the same mapper and differ only in the procedure name
        /// handed to GetLocations: PR_GetLocations here, PR_GetLocationsDeleted further down.
        /// </summary>
        public Task<List<Location>> GetLocationsAsync()
        {
            return Task.Factory.StartNew(() => GetLocations("PR_GetLocations"));
        }

        private List<Location> GetLocations(string procedureName)
        {
            Db db = new Db(_ConnectionString);

            // The lambda turns the reader's current columns into one Location. Both
            // PR_GetLocations and PR_GetLocationsDeleted share this mapping, so both must return
            // every column named here.
            return db.ReadList(procedureName, (reader) => new Location()
            {
                LocationID = reader["LocationID"].AsInt(),
                LocationName = reader["LocationName"].AsString(),
                Province = reader["Province"].AsString(),
                Deleted = reader["Deleted"].AsBool(),
                LastModified = reader["LastModified"].AsDateTime(),
            });
        }

        public Task<Location> AddLocationAsync(Location location)
        {
            return Task.Factory.StartNew(() =>
            {
                // The id produced by AddLocation is written back onto the caller's object, and
                // that same instance is the task's result, so the caller gets the new LocationID
                // without a re-read.
                int lastInsertedId = AddLocation(location);
                location.LocationID = lastInsertedId;
                return location;
            });
        }

        /// <summary>
        /// Returns the LocationID reported back through the output parameter; if nothing replaces
        /// the initial tuple, the result is 0.
        /// </summary>
        private int AddLocation(Location location)
        {
            Db db = new Db(_ConnectionString);

            // Create Tuple with output parameter LocationID
            var idValue = 0;
            // Tuples are immutable, so Item2 can change only if Insert assigns a new tuple through
            // the ref argument; 0 is the starting value sent for @LocationID.
            var LocationIDParam = Tuple.Create<string, int>("@LocationID", idValue);

            // Parameters go as a flat array of alternating names and values: @LocationName, its
            // value, @Province, its value. Every Db call in this class passes its parameters with
            // the same pairing.
            db.Insert("PR_AddLocation",
                new object[] { "@LocationName", location.LocationName, "@Province", location.Province }, ref LocationIDParam);

            return LocationIDParam.Item2;
        }

        public Task UpdateLocationAsync(Location location)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                UpdateLocation(location, db);
            });
        }

        /// <summary>
        /// Sends id, name and province only. The Deleted flag is not among the parameters, which is
        /// why RestoreLocationsAsync sets it in memory after calling this.
        /// </summary>
        private void UpdateLocation(Location location, Db db)
        {
            db.Update("PR_UpdateLocation",
                new object[] { "@LocationID", location.LocationID, "@LocationName", location.LocationName, "@Province", location.Province });
        }

        public Task DeleteLocationAsync(Location location)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                DeleteLocation(location, db);
            });
        }

        /// <summary>
        /// The location is flagged deleted only after the procedure call returns, so a failing call
        /// leaves the in-memory Deleted flag unchanged.
        /// </summary>
        private void DeleteLocation(Location location, Db db)
        {
            db.Delete("PR_DeleteLocation", new object[] { "@LocationID", location.LocationID });
            location.Deleted = true;
        }

        public Task<List<Location>> GetDeletedLocationsAsync()
        {
            return Task.Factory.StartNew(() => GetLocations("PR_GetLocationsDeleted"));
        }

        public Task RemoveDeletedLocationsAsync(List<Location> locations)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // One Db serves the whole list. A failure on one location stops the loop and
                // faults the task, and the locations processed before it stay removed.
                locations.ForEach(l =>
                {
                    RemoveDeletedLocation(l, db);
                });
            });
        }

        private void RemoveDeletedLocation(Location location, Db db)
        {
            // Same procedure as DeleteLocation but with @IsNotRestored set to true, which is how
            // locations already in the deleted list are removed. Unlike DeleteLocation, this
            // changes no in-memory flag.
            db.Delete("PR_DeleteLocation", new object[] { "@LocationID", location.LocationID, "@IsNotRestored", true });
        }

        /// <summary>
        /// Restoring reuses PR_UpdateLocation with the stored name and province. Each location's
        /// Deleted flag is cleared in memory only after its call succeeds.
        /// </summary>
        public Task RestoreLocationsAsync(IEnumerable<Location> locations)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                foreach (var l in locations)
                {
                    UpdateLocation(l, db);
                    l.Deleted = false;
                }
            });
        }

        #endregion #region    Locations

        #region    Devices

        public Task AddDeviceAsync(DeviceModel device)
        {
            return Task.Factory.StartNew(() =>
            {
                AddDevice(device);
            });
        }

        /// <summary>
        /// Chooses between the TCP/IP and serial insert procedures by IsModeTcpIp. The two calls
        /// share most parameters but differ in host versus baud rate and in where the port number
        /// comes from.
        /// </summary>
        private void AddDevice(DeviceModel device)
        {
            Db db = new Db(_ConnectionString);

            if (device.IsModeTcpIp)
            {
                // Port.Value requires Port to be set for a TCP/IP device; an empty nullable throws
                // InvalidOperationException before the insert is attempted.
                db.Insert("PR_AddTcpIpDevice",
                    new object[]
                    {
                        "@DeviceID", device.ID,
                        "@LocationID", device.LocationID,
                        "@Active", device.Active,
                        "@DeviceName", device.Name,
                        "@DeviceHost", device.IpOrHost,
                        "@DevicePort", (int)device.Port.Value,
                        "@DeviceAddress", device.Address,
                        "@Timeout", device.Timeout,
                        "@TimeZoneID", device.TimeZoneId,
                        "@IsMaster", device.IsMaster,
                    });
                // Returning here keeps a TCP/IP device from also being inserted as a serial
                // device.
                return;
            }
            // The serial port number is taken from the COM name, so "COM3" becomes 3. If what
            // remains is not a number, TryParse leaves devicePort at 0 and that 0 is still sent.
            int.TryParse(device.ComPort.Replace("COM", ""), out int devicePort);
            // BaudRate.GetHashCode() is stored as the baud rate number. An empty nullable gives 0;
            // a set value gives the enum's hash code, which for an int-based enum equals its
            // numeric value.
            db.Insert("PR_AddSerialDevice",
                new object[]
                {
                    "@DeviceID", device.ID,
                    "@LocationID", device.LocationID,
                    "@Active", device.Active,
                    "@DeviceName", device.Name,
                    "@BaudRate", device.BaudRate.GetHashCode(),
                    "@DevicePort", devicePort,
                    "@DeviceAddress", device.Address,
                    "@Timeout", device.Timeout,
                    "@TimeZoneID", device.TimeZoneId,
                    "@IsMaster", device.IsMaster,
                });
        }

        public Task UpdateDeviceAsync(DeviceModel device)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                UpdateDevice(device, db);
            });
        }

        /// <summary>
        /// Mirrors AddDevice field for field but calls the update procedures. SetInactiveDevices
        /// reuses it to write back devices whose Active flag it has cleared.
        /// </summary>
        private void UpdateDevice(DeviceModel device, Db db)
        {
            if (device.IsModeTcpIp)
            {
                db.Update("PR_UpdateTcpIpDevice",
                    new object[]
                    {
                        "@DeviceID", device.ID,
                        "@LocationID", device.LocationID,
                        "@Active", device.Active,
                        "@DeviceName", device.Name,
                        "@DeviceHost", device.IpOrHost,
                        "@DevicePort", (int)device.Port.Value,
                        "@DeviceAddress", device.Address,
                        "@Timeout", device.Timeout,
                        "@TimeZoneID", device.TimeZoneId,
                        "@IsMaster", device.IsMaster,
                    });
                return;
            }
            // Uses the same COM-name parsing as AddDevice. GetDevice rebuilds the name as "COM"
            // plus the stored number, so "COM7" survives a write/read cycle as 7.
            int.TryParse(device.ComPort.Replace("COM", ""), out int devicePort);
            db.Update("PR_UpdateSerialDevice",
                new object[]
                {
                    "@DeviceID", device.ID,
                    "@LocationID", device.LocationID,
                    "@Active", device.Active,
                    "@DeviceName", device.Name,
                    "@BaudRate", device.BaudRate.GetHashCode(),
                    "@DevicePort", devicePort,
                    "@DeviceAddress", device.Address,
                    "@Timeout", device.Timeout,
                    "@TimeZoneID", device.TimeZoneId,
                    "@IsMaster", device.IsMaster,
                });
        }

        public Task DeleteDeviceAsync(DeviceModel device)
        {
            return Task.Factory.StartNew(() =>
            {
                DeleteDevice(device);
            });
        }

        private void DeleteDevice(DeviceModel device)
        {
            Db db = new Db(_ConnectionString);
            db.Delete("PR_DeleteDevice", new object[] { "@DeviceId", device.ID });
        }

        public Task<List<DeviceModel>> GetActiveDevicesAsync()
        {
            return Task.Factory.StartNew(() => GetActiveDevices());
        }

        /// <summary>
        /// Reads TCP/IP and serial devices with two procedure calls on one Db and returns them as
        /// one list. Active is set to true for each row rather than read from a column.
        /// </summary>
        private List<DeviceModel> GetActiveDevices()
        {
            Db db = new Db(_ConnectionString);
            var listTcpIp = db.ReadList("PR_GetActiveTcpIpDevices", (reader) => new DeviceModel()
            {
                ID = reader["DeviceID"].AsInt(),
                LocationID = reader["LocationID"].AsInt(),
                Active = true,
                Name = reader["DeviceName"].AsString(),
                IpOrHost = reader["DeviceHost"].AsString(),
                Port = reader["DevicePort"].AsUShort(),
                Address = reader["DeviceAddress"].AsByte(),
                Timeout = reader["Timeout"].AsByte(),
                TimeZoneId = reader["TimeZoneID"].AsString(),
                IsMaster = reader["IsMaster"].AsBool(),
                IsModeTcpIp = true,
            });
            // Serial rows get BaudRate and Port from the reader but leave ComPort unset.
            // GetDevice, by contrast, turns the port into a COMn name for serial devices.
            var listSerial = db.ReadList("PR_GetActiveSerialDevices", (reader) => new DeviceModel()
            {
                ID = reader["DeviceID"].AsInt(),
                LocationID = reader["LocationID"].AsInt(),
                Active = true,
                Name = reader["DeviceName"].AsString(),
                BaudRate = reader["BaudRate"].AsEnumNullable<BaudRate>(),
                Port = reader["DevicePort"].AsUShort(),
                Address = reader["DeviceAddress"].AsByte(),
                Timeout = reader["Timeout"].AsByte(),
                TimeZoneId = reader["TimeZoneID"].AsString(),
                IsMaster = reader["IsMaster"].AsBool(),
                IsModeTcpIp = false,
            });
            // Concat keeps the order within each list, so the result is all TCP/IP devices in
            // procedure order followed by all serial ones.
            return listTcpIp.Concat(listSerial).ToList();
        }

        public Task<List<DeviceModel>> GetDevicesAsync(int locationID)
        {
            return Task.Factory.StartNew(() => GetDevices(locationID));
        }

        /// <summary>
        /// Returns the device rows PR_GetAllDevices gives for the location, active or not, and
        /// GetDevice builds each one.
        /// </summary>
        private List<DeviceModel> GetDevices(int locationID)
        {
            Db db = new Db(_ConnectionString);

            return db.ReadList("PR_GetAllDevices", (reader) =>
            {
                return GetDevice(reader);
            }, new object[] { "@LocationID", locationID });
        }

        /// <summary>
        /// Shared row mapper for PR_GetAllDevices and the inline SELECT in
        /// GetIdsActivDevicesForDelete, so both result sets must carry every column read here,
        /// Status included.
        /// </summary>
        private DeviceModel GetDevice(IDataReader reader)
        {
            var device = new DeviceModel()
            {
                ID = reader["DeviceID"].AsInt(),
                LocationID = reader["LocationID"].AsInt(),
                Active = reader["Active"].AsBool(),
                Name = reader["DeviceName"].AsString(),
                IpOrHost = reader["DeviceHost"].AsString(),
                Address = reader["DeviceAddress"].AsByte(),
                Timeout = reader["Timeout"].AsByte(),
                BaudRate = reader["BaudRate"].AsEnumNullable<BaudRate>(),
                TimeZoneId = reader["TimeZoneID"].AsString(),
                IsMaster = reader["IsMaster"].AsBool(),
                DownloadUsersStatus = reader["Status"].AsString(),
            };
            // The mode is inferred from BaudRate rather than read. A null baud rate means TCP/IP,
            // and the port number is kept as Port. Otherwise the device is serial and the same
            // number becomes ComPort: a DevicePort of 4 with a baud rate gives "COM4" and leaves
            // Port unset.
            var port = reader["DevicePort"].AsUShort();
            if (device.BaudRate == null)
            {
                device.IsModeTcpIp = true;
                device.Port = port;
            }
            else
            {
                device.IsModeTcpIp = false;
                device.ComPort = string.Format("COM{0}", port);
            }
            return device;
        }

        #endregion #region    Devices

        #region    AttendanceLog

        public Task<List<AttendanceLog>> GetAttendancesLogAsync(DateTime from, DateTime to)
        {
            // Returns the logs between from and to. Each log carries a partial DeviceModel with
            // id, active flag, name, host, port, address and timeout.
            return Task<List<AttendanceLog>>.Factory.StartNew(() => GetAttendanceLogs_Inner(from, to));
        }

        private List<AttendanceLog> GetAttendanceLogs_Inner(DateTime from, DateTime to)
        {
            Db db = new Db(_ConnectionString);

            return db.ReadList("PR_GetRangeAttendanceLog", (reader) => new AttendanceLog()
            {
                ID = reader["AttendanceLogID"].AsInt(),
                AttendanceTime = reader["AttendanceTime"].AsDateTime(),
                Device = new DeviceModel()
                {
                    ID = reader["DeviceID"].AsInt(),
                    Active = reader["Active"].AsBool(),
                    Address = reader["deviceAddress"].AsByte(),
                    IpOrHost = reader["DeviceHost"].AsString(),
                    Name = reader["DeviceName"].AsString(),
                    Port = reader["DevicePort"].AsUShort(),
                    Timeout = reader["Timeout"].AsByte()
                },
                DeviceUserId = reader["DeviceUserID"].AsInt(),
                TACode = reader["TACode"].AsByte(),
                DownloadTime = reader["DownloadTime"].AsDateTime()
            }, new object[] { "@DateFrom", from, "@DateTo", to });
        }

        /// <summary>
        /// Uses the same procedure as GetAttendanceLogs_Inner, but fills only the device id and
        /// starts the range one day earlier. A from of midnight on day D is sent as midnight on day
        /// D−1, while to is sent unchanged.
        /// </summary>
        private List<AttendanceLog> GetAttendanceLogs(DateTime from, DateTime to)
        {
            Db db = new Db(_ConnectionString);

            return db.ReadList("PR_GetRangeAttendanceLog", (reader) => new AttendanceLog()
            {
                ID = reader["AttendanceLogID"].AsInt(),
                AttendanceTime = reader["AttendanceTime"].AsDateTime(),
                Device = new DeviceModel() { ID = reader["DeviceID"].AsInt() },
                DeviceUserId = reader["DeviceUserID"].AsInt(),
                TACode = reader["TACode"].AsByte(),
                DownloadTime = reader["DownloadTime"].AsDateTime()
            }, new object[] { "@DateFrom", from.AddDays(-1), "@DateTo", to });
        }

        public Task AddAttendanceLogAsync(AttendanceLog attendanceLog)
        {
            return Task.Factory.StartNew(() =>
            {
                AddAttendanceLog(attendanceLog);
            });
        }

        private void AddAttendanceLog(AttendanceLog attendanceLog)
        {
            Db db = new Db(_ConnectionString);

            db.Insert("PR_AddAttLog", new object[]
            {
                "@DeviceUserID", attendanceLog.DeviceUserId,
                "@DeviceID", attendanceLog.Device.ID,
                "@AttendanceTime", attendanceLog.AttendanceTime,
                "@TACode", attendanceLog.TACode,
                "@DownloadTime", attendanceLog.DownloadTime
            });
        }

        #endregion #region    AttendanceLog

        #region    Others

        public Task<int> GetNextDeviceIdAsync()
        {
            return Task.Factory.StartNew(() => GetNextId());
        }

        /// <summary>
        /// The mapper takes the NextDeviceID column from the value Read returns. AddDevice sends
        /// device.ID explicitly and reads no id back, unlike AddLocation.
        /// </summary>
        private int GetNextId()
        {
            Db db = new Db(_ConnectionString);

            return db.Read("PR_GetNextDeviceId", (reader) => reader["NextDeviceID"].AsInt());
        }

        /// <summary>
        /// fileName is a bare name as produced by GetNamesErrorLog. ".log" is appended and the file
        /// is looked up in the PathErrorLog folder, so "Error" reads Error.log. File.ReadAllText
        /// throws if that file does not exist.
        /// </summary>
        public string LoadCurrentErrorLog(string fileName)
        {
            string pathErrorLog = Properties.Settings.Default.PathErrorLog;
            fileName += ".log";

            return File.ReadAllText(Path.Combine(pathErrorLog, fileName));
        }

        /// <summary>
        /// Lists the files in the PathErrorLog folder as bare names and moves the first name
        /// without digits to the front. For example, "Error" comes before numbered names such as
        /// "Error2".
        /// </summary>
        public List<string> GetNamesErrorLog()
        {
            string pathErrorLog = Settings.Default.PathErrorLog;
            var filesInDir = Directory.GetFiles(pathErrorLog);
            // Directory.GetFiles returns paths prefixed by the folder path, so removing its length
            // plus one also drops the separator. This assumes the setting has no trailing
            // separator. For a folder path of 7 characters, the first 8 characters of each entry
            // are removed.
            int countCharRemove = pathErrorLog.Length + 1;

            // Replace removes ".log" wherever it appears in the name, not only at the end.
            var names = filesInDir.Select(n => n.Remove(0, countCharRemove).Replace(".log", "")).ToList();
            // IsNotContainsNumber picks the first name that has no digit characters. If there is
            // none, or that name is blank, the names are returned in GetFiles order.
            var currentLogFile = names.FirstOrDefault(n => IsNotContainsNumber(n));
            if (string.IsNullOrWhiteSpace(currentLogFile))
                return names;

            // Remove followed by Insert(0) moves that name to the front: [Error3, Error, Error2]
            // becomes [Error, Error3, Error2].
            names.Remove(currentLogFile);
            names.Insert(0, currentLogFile);
            return names;
        }

        private bool IsNotContainsNumber(string name)
        {
            // char.IsNumber is true for any Unicode numeric character, including digits from other
            // scripts and vulgar fractions, not just 0 to 9.
            return !name.ToCharArray().Any(c => char.IsNumber(c));
        }

        /// <summary>
        /// Every settings reader here starts from this list of VariableName/VariableValue rows.
        /// Lookups use FirstOrDefault with an exact, case-sensitive name, so if a name appears
        /// twice, the first row returned wins.
        /// </summary>
        private List<Variable> GetSettings()
        {
            Db db = new Db(_ConnectionString);

            return db.ReadList("PR_GetSettings", (reader) => new Variable()
            {
                Name = reader["VariableName"].AsString(),
                Value = reader["VariableValue"].AsString(),
                Description = reader["Description"].AsString(),
            });
        }

        public Task<TimeSpan> GetSettingsDownloadIntervalAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Reads all settings and then picks the one it needs. GetTotalSettingsAsync avoids
                // repeated reads by passing one list to each parser.
                var allSettings = GetSettings();
                return GetSettingsDownloadInterval(allSettings);
            });
        }

        /// <summary>
        /// The stored value is a count of minutes; a missing row or a non-integer value yields a
        /// zero TimeSpan. "90" gives minutes 30 and hours (90 − 30) / 60 = 1, so 1:30. "1560" gives
        /// 26 hours, which TimeSpan holds as 1 day 2 hours.
        /// </summary>
        private TimeSpan GetSettingsDownloadInterval(List<Variable> variables)
        {
            var downloadInterval = variables.FirstOrDefault(i => i.Name == "DownloadLogsInterval");
            var interval = new TimeSpan();
            if (downloadInterval == null)
                return new TimeSpan();

            if (int.TryParse(downloadInterval.Value, out int totalMinutes))
            {
                // The remainder keeps the sign of totalMinutes, so "-90" gives minutes −30 and
                // hours −1, which is a TimeSpan of −1:30.
                int minutes = totalMinutes % 60;
                int hours = (totalMinutes - minutes) / 60;
                interval = new TimeSpan(hours, minutes, 0);
            }

            return interval;
        }

        public Task UpdateSettingsDownloadIntervalAsync(TimeSpan downloadInterval)
        {
            return Task.Factory.StartNew(() =>
            {
                UpdateSettingsDownloadInterval(downloadInterval);
            });
        }

        private void UpdateSettingsDownloadInterval(TimeSpan downloadInterval)
        {
            Db db = new Db(_ConnectionString);
            // Whole minutes are written, so an interval of 1 day 2 h is stored as 1560.
            int minutes = (int)downloadInterval.TotalMinutes;
            db.Update("PR_UpdateSettings", new object[]
            {
                "@VariableName", "DownloadLogsInterval",
                "@VariableValue", minutes.ToString(),
                "@Description", null,
            });
        }

        public Task AddApplicationIdAsync(ApplicationId applicationId)
        {
            return Task.Factory.StartNew(() =>
            {
                AddApplicationId(applicationId);
            });
        }

        /// <summary>
        /// SerializeData turns the model into a string, Crypto.EncryptString encodes it, and the
        /// result is inserted as the ApplicationId setting with an empty description.
        /// GetApplicationId undoes these steps in reverse order.
        /// </summary>
        private void AddApplicationId(ApplicationId applicationId)
        {
            Db db = new Db(_ConnectionString);

            var sercure = new Crypto();
            var sd = new SerializeData();
            string serialize = sd.ConvertToString(applicationId);
            string encode = sercure.EncryptString(serialize);

            db.Insert("PR_AddSettings", new object[] { "@VariableName", "ApplicationId", "@VariableValue", encode, "@Description", "" });
        }

        public Task UpdateApplicationIdAsync(ApplicationId applicationId)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                var sercure = new Crypto();
                var sd = new SerializeData();
                string serialize = sd.ConvertToString(applicationId);
                string encode = sercure.EncryptString(serialize);

                // Uses the same encoding as AddApplicationId, but writes through PR_UpdateSettings
                // with a null description instead of inserting.
                db.Update("PR_UpdateSettings", new object[]
                {
                    "@VariableName", "ApplicationId",
                    "@VariableValue", encode,
                    "@Description", null
                });
            });
        }

        public Task<ApplicationId> GetApplicationIdAsync()
        {
            return Task.Factory.StartNew(() => GetApplicationId());
        }

        /// <summary>
        /// Decrypts first and then deserializes, the reverse of the order used when storing. Each
        /// call creates its own Crypto and SerializeData.
        /// </summary>
        private ApplicationId GetApplicationId()
        {
            var variable = GetSettings().FirstOrDefault(v => v.Name == "ApplicationId");
            var sercure = new Crypto();
            var sd = new SerializeData();
            string decode = sercure.DecryptString(variable.Value);

            return sd.ConvertFromString<ApplicationId>(decode);
        }

        public Task<string> GetEncodedApplicationIdAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Returns the stored value exactly as written, still encoded. The null-conditional
                // gives null when there is no ApplicationId row.
                var variable = GetSettings().FirstOrDefault(v => v.Name == "ApplicationId");

                return variable?.Value;
            });
        }

        public Task<SynchronizationData> GetSynchronizationDataAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var allSettings = GetSettings();
                return GetSynchronizationData(allSettings);
            });
        }

        /// <summary>
        /// Builds scheduling data from three settings, each with its own default. A missing day
        /// list gives seven empty strings, a missing source gives "Database Server", and a missing
        /// or unparsable time gives TimeSpan.Zero.
        /// </summary>
        private SynchronizationData GetSynchronizationData(List<Variable> variables)
        {
            var syncTimeAt = variables.FirstOrDefault(a => a.Name == "SynchronizeTimeAt");
            var syncTimeWith = variables.FirstOrDefault(w => w.Name == "SynchronizeTimeWith");
            var syncDayOfWeek = variables.FirstOrDefault(d => d.Name == "SynchronizationDayOfWeek");

            // TimeSpan.TryParse accepts the form TimeSpan.ToString() writes, such as "06:30:00",
            // which is how UpdateSynchronizationDataAsync stores it. A null value fails to parse
            // and leaves span at zero.
            TimeSpan.TryParse(syncTimeAt?.Value, out TimeSpan span);

            // The day list is stored as codes joined by ';'. "MO;WE;FR" splits into three entries,
            // which GetTotalSettingsAsync then matches against two-letter day codes.
            return new SynchronizationData()
            {
                SynchronizationDayOfWeek = syncDayOfWeek == null ? new[] { "", "", "", "", "", "", "" } : syncDayOfWeek.Value.Split(new char[] { ';' }),
                SynchronizeTimeAt = span,
                SynchronizeTimeWith = syncTimeWith == null ? "Database Server" : syncTimeWith.Value
            };
        }

        public Task UpdateSynchronizationDataAsync(SynchronizationData synchronizationData)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                // An empty day array is stored as a single space rather than an empty string.
                // Reading it back splits into one entry " ", which matches no day code, so every
                // day flag comes out false.
                string syncDayOfWeek = synchronizationData.SynchronizationDayOfWeek.Length == 0 ? " " :
                    string.Join(";", synchronizationData.SynchronizationDayOfWeek);

                // The three settings are written one after another on the same Db. If a later call
                // fails, the earlier ones stay written.
                db.Update("PR_UpdateSettings", new object[] { "@VariableName", "SynchronizationDayOfWeek", "@VariableValue", syncDayOfWeek, "@Description", null });
                db.Update("PR_UpdateSettings", new object[] { "@VariableName", "SynchronizeTimeAt", "@VariableValue", synchronizationData.SynchronizeTimeAt.ToString(), "@Description", null });
                db.Update("PR_UpdateSettings", new object[] { "@VariableName", "SynchronizeTimeWith", "@VariableValue", synchronizationData.SynchronizeTimeWith, "@Description", null });
            });
        }

        public Task<BackupData> GetBackupDataAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var allSettings = GetSettings();
                return GetBackupData(allSettings);
            });
        }

        /// <summary>
        /// Follows the same pattern as GetSynchronizationData for the user-download schedule. A
        /// TotalBackups value that is missing or not an integer comes back as 0.
        /// </summary>
        private BackupData GetBackupData(List<Variable> variables)
        {
            var dayOfWeek = variables.FirstOrDefault(d => d.Name == "DownloadUsersDayOfWeek");
            var timeAt = variables.FirstOrDefault(a => a.Name == "DownloadUsersTimeAt");
            var totalBackups = variables.FirstOrDefault(w => w.Name == "TotalBackups");

            TimeSpan.TryParse(timeAt?.Value, out TimeSpan span);
            int.TryParse(totalBackups?.Value, out int total);

            return new BackupData()
            {
                DownloadUsersDayOfWeek = dayOfWeek == null ? new[] { "", "", "", "", "", "", "" } : dayOfWeek.Value.Split(new char[] { ';' }),
                DownloadUsersTimeAt = span,
                TotalBackups = total
            };
        }

        public Task UpdateBackupDataAsync(BackupData backupData)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                string daysOfWeek = backupData.DownloadUsersDayOfWeek.Length == 0 ? " " :
                    string.Join(";", backupData.DownloadUsersDayOfWeek);

                db.Update("PR_UpdateSettings", new object[] { "@VariableName", "DownloadUsersDayOfWeek", "@VariableValue", daysOfWeek, "@Description", null });
                db.Update("PR_UpdateSettings", new object[] { "@VariableName", "DownloadUsersTimeAt", "@VariableValue", backupData.DownloadUsersTimeAt.ToString(), "@Description", null });
                db.Update("PR_UpdateSettings", new object[] { "@VariableName", "TotalBackups", "@VariableValue", backupData.TotalBackups.ToString(), "@Description", null });
            });
        }

        public Task<List<BackupDate>> GetAllBackupDatesAsync(int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                // Each row's BackupDate column is wrapped in a BackupDate object, and the location
                // id is passed to the procedure as its filter.
                return db.ReadList("PR_GetAllBackupDates", (reader) => new BackupDate(reader["BackupDate"].AsDateTime()), new object[] { "@LocationID", locationID });
            });
        }

        public Task<List<UserBackup>> GetUserBackupsAsync(DateTime downloadDate, int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                return db.ReadList("PR_GetUserBackups", (reader) => GetUserBackup(reader), new object[] { "@DownloadDate", downloadDate, "@LocationID", locationID });
            });
        }

        /// <summary>
        /// Shared mapper for PR_GetUserBackups and PR_GetLatestBackups, so both must return these
        /// columns. Privilege.User is the default handed to AsEnum, and the device carries only its
        /// id, name and master flag.
        /// </summary>
        private UserBackup GetUserBackup(IDataReader reader)
        {
            return new UserBackup()
            {
                Device = new DeviceModel()
                {
                    ID = reader["DeviceID"].AsInt(),
                    Name = reader["DeviceName"].AsString(),
                    IsMaster = reader["IsMaster"].AsBool(),
                },
                UserID = reader["UserID"].AsLong(),
                UserName = reader["UserName"].AsString(),
                Privilege = reader["Privilege"].AsEnum<Privilege>(Privilege.User),
                Template = reader["HandTemplate"].AsString(),
                Threshold = reader["Threshold"].AsByte(),
                TimeZone = reader["TimeZone"].AsByte(),
                BackupOn = reader["BackupOn"].AsDateTime(),
                SyncStatus = reader["SyncStatus"].AsString(),
                Status = reader["Status"].AsString(),
            };
        }

        public Task<List<UserBackup>> GetLatestBackupsAllUsersAsync(int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                return db.ReadList("PR_GetLatestBackups", (reader) => GetUserBackup(reader), new object[] { "@LocationID", locationID });
            });
        }

        /// <summary>
        /// Reads all settings once and derives every field of the tab from that one list. The
        /// SyncUsers, SyncUsersBy and RealTimeUpdate parsers throw when their row is missing or
        /// holds an unexpected value, which faults the whole task.
        /// </summary>
        public Task<SettingsTab> GetTotalSettingsAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var tab = new SettingsTab();
                var allSettings = GetSettings();

                tab.DownloadInterval = GetSettingsDownloadInterval(allSettings);

                var synchronizationData = GetSynchronizationData(allSettings);
                tab.SynchronizeTime = synchronizationData.SynchronizeTimeAt;
                // Only the exact text "Local Server" sets this box. Any other value, including the
                // "Database Server" default, leaves it false.
                tab.IsCheckedLocalServer = synchronizationData.SynchronizeTimeWith == "Local Server";
                // Day codes are compared ignoring case, so "mo" and "MO" both set IsMonday. Each
                // flag is true when its code appears anywhere in the list.
                tab.IsMonday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("MO", StringComparison.InvariantCultureIgnoreCase));
                tab.IsTuesday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("TU", StringComparison.InvariantCultureIgnoreCase));
                tab.IsWednsday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("WE", StringComparison.InvariantCultureIgnoreCase));
                tab.IsThersday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("TH", StringComparison.InvariantCultureIgnoreCase));
                tab.IsFriday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("FR", StringComparison.InvariantCultureIgnoreCase));
                tab.IsSaturday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("SA", StringComparison.InvariantCultureIgnoreCase));
                tab.IsSunday = synchronizationData.SynchronizationDayOfWeek.Any(x => x.Equals("SU", StringComparison.InvariantCultureIgnoreCase));

                var backupData = GetBackupData(allSettings);
                tab.BackupTime = backupData.DownloadUsersTimeAt;
                tab.TotalBackups = backupData.TotalBackups;
                // Backup day flags use the same two-letter codes and the same case-insensitive
                // rule as the synchronization days above.
                tab.IsBackupMonday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("MO", StringComparison.InvariantCultureIgnoreCase));
                tab.IsBackupTuesday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("TU", StringComparison.InvariantCultureIgnoreCase));
                tab.IsBackupWednsday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("WE", StringComparison.InvariantCultureIgnoreCase));
                tab.IsBackupThersday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("TH", StringComparison.InvariantCultureIgnoreCase));
                tab.IsBackupFriday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("FR", StringComparison.InvariantCultureIgnoreCase));
                tab.IsBackupSaturday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("SA", StringComparison.InvariantCultureIgnoreCase));
                tab.IsBackupSunday = backupData.DownloadUsersDayOfWeek.Any(x => x.Equals("SU", StringComparison.InvariantCultureIgnoreCase));

                tab.IsDownloadLogs = GetSettingsIsDownloadLos(allSettings);
                tab.IsDisabledSynchronizeUsers = GetSettingsIsSyncUsers(allSettings);
                tab.SyncUsersBy = GetSettingsSyncUsersBy(allSettings);
                tab.IsRealTimeUpdate = GetSettingsIsRealTimeUpdate(allSettings);

                return tab;
            });
        }

        public Task UpdateSettingsIsDownloadLosAsync(bool isDownloadLogs)
        {
            return Task.Factory.StartNew(() =>
            {
                // The flag is stored as the text "Enable" or "Disable", the only two values
                // GetSettingsIsDownloadLos accepts without throwing. This write also replaces the
                // setting's description.
                string value = isDownloadLogs ? "Enable" : "Disable";
                Db db = new Db(_ConnectionString);
                db.Update("PR_UpdateSettings", new object[]
                {
                    "@VariableName", "DownloadLogs",
                    "@VariableValue", value,
                    "@Description", "User can Enable/Disable for Attendance logs to be downloaded."
                });
            });
        }

        public Task<bool> GetSettingsIsDownloadLosAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var allSettings = GetSettings();
                return GetSettingsIsDownloadLos(allSettings);
            });
        }

        /// <summary>
        /// A missing DownloadLogs row counts as disabled. Any value other than exactly "Enable" or
        /// "Disable", including a case variant such as "enable", throws.
        /// </summary>
        private bool GetSettingsIsDownloadLos(List<Variable> variables)
        {
            var downloadLogs = variables.FirstOrDefault(d => d.Name == "DownloadLogs");
            if (downloadLogs == null)
                return false;
            else if (downloadLogs.Value == "Enable")
                return true;
            else if (downloadLogs.Value == "Disable")
                return false;
            else
                throw new Exception("VariableValue DownloadLogs not found");
        }

        public Task UpdateSettingsUserManagementSyncUsersByAsync(bool isDisabledSyncUsers, SyncUsersBy syncUsersBy, bool isEnableRealTimeUpdate)
        {
            return Task.Factory.StartNew(() =>
            {
                // The flag is inverted when stored: true means disabled and is written as
                // "Disable". GetSettingsIsSyncUsers reverses this when reading.
                string valueSyncUsers = isDisabledSyncUsers ? "Disable" : "Enable";
                Db db = new Db(_ConnectionString);
                db.Update("PR_UpdateSettings", new object[]
                {
                    "@VariableName", "SyncUsers",
                    "@VariableValue", valueSyncUsers,
                    "@Description", null
                });

                string valueSyncUsersBy = syncUsersBy.ToString();
                // SyncUsersBy is written only while syncing is enabled, so disabling keeps the
                // previously stored method in place for when syncing is enabled again.
                if (!isDisabledSyncUsers)
                    db.Update("PR_UpdateSettings", new object[]
                    {
                        "@VariableName", "SyncUsersBy",
                        "@VariableValue", valueSyncUsersBy,
                        "@Description", null
                    });

                // RealTimeUpdate is written whatever the other two values are. The writes are
                // separate calls, so a failure part way through leaves the earlier ones in place.
                string valueEnableRealTimeUpdate = isEnableRealTimeUpdate ? "Enable" : "Disable";
                db.Update("PR_UpdateSettings", new object[]
                {
                    "@VariableName", "RealTimeUpdate",
                    "@VariableValue", valueEnableRealTimeUpdate,
                    "@Description", null
                });
            });
        }

        public Task<SyncUser> GetSettingsIsSyncUsersAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var allSettings = GetSettings();

                // The first SyncUser argument is the disabled flag from GetSettingsIsSyncUsers,
                // named isManualOnly here. Both parsers throw if their row is absent or holds an
                // unexpected value.
                bool isManualOnly = GetSettingsIsSyncUsers(allSettings);
                SyncUsersBy syncUsersBy = GetSettingsSyncUsersBy(allSettings);
                return new SyncUser(isManualOnly, syncUsersBy);
            });
        }

        /// <summary>
        /// Unlike the download-logs flag, a missing SyncUsers row throws instead of defaulting.
        /// "Enable" maps to false and "Disable" to true, because the result means syncing is
        /// disabled.
        /// </summary>
        private bool GetSettingsIsSyncUsers(List<Variable> variables)
        {
            var syncUsers = variables.FirstOrDefault(d => d.Name == "SyncUsers");
            if (syncUsers == null)
                throw new Exception("VariableValue SyncUsers not found");
            else if (syncUsers.Value == "Enable")
                return false;
            else if (syncUsers.Value == "Disable")
                return true;
            else
                throw new Exception("VariableValue SyncUsers not found");
        }

        /// <summary>
        /// Only the exact texts "Backup" and "Download" are accepted. These match what
        /// SyncUsersBy.ToString() writes for those two members in the update method above.
        /// </summary>
        private SyncUsersBy GetSettingsSyncUsersBy(List<Variable> variables)
        {
            var syncUsersBy = variables.FirstOrDefault(d => d.Name == "SyncUsersBy");
            if (syncUsersBy == null)
                throw new Exception("VariableValue SyncUsersBy not found");
            else if (syncUsersBy.Value == "Backup")
                return SyncUsersBy.Backup;
            else if (syncUsersBy.Value == "Download")
                return SyncUsersBy.Download;
            else
                throw new Exception("VariableValue SyncUsersBy not found");
        }

        /// <summary>
        /// A missing row, or a value other than "Enable" or "Disable", throws. The message names
        /// the setting, so the failing row can be identified.
        /// </summary>
        private bool GetSettingsIsRealTimeUpdate(List<Variable> variables)
        {
            var realTimeUpdate = variables.FirstOrDefault(d => d.Name == "RealTimeUpdate");
            if (realTimeUpdate == null)
                throw new Exception("VariableValue RealTimeUpdate not found");
            else if (realTimeUpdate.Value == "Enable")
                return true;
            else if (realTimeUpdate.Value == "Disable")
                return false;
            else
                throw new Exception("VariableValue RealTimeUpdate not found");
        }

        public Task SetRequest()
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // A new Crypto instance is handed to the Db's protection assistant, and then
                // SetRequest is called on it. The caller receives only the task.
                db.GetProtectionAssistant(new Crypto()).SetRequest();
            });
        }

        public Task<DatabaseState> CheckStateDatabaseInstallerAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                DatabaseInstaller installer = new DatabaseInstaller(_ConnectionString);
                // Builds the installer from the current connection string; the task's result is
                // whatever DatabaseState IsOldVersion reports.
                return installer.IsOldVersion();
            });
        }

        public string WriteConnectionString()
        {
            // Returns the connection string currently held. It is null if connection.db was absent
            // at construction and CreateOrUpdateDatabaseAsync has not run since.
            return _ConnectionString;
        }

        public Task<bool> TestConnectionAsync(string connectionString)
        {
            return Task.Factory.StartNew(() =>
            {
                // Uses only the string passed in, so a candidate connection can be checked before
                // it replaces the one this instance holds.
                DatabaseInstaller installer = new DatabaseInstaller(connectionString);
                return installer.TestConnection();
            });
        }

        public Task CreateOrUpdateDatabaseAsync(string connectionString)
        {
            return Task.Factory.StartNew(() =>
            {
                DatabaseInstaller installer = new DatabaseInstaller(connectionString);
                // The field is replaced with what SaveConnectionString returns before
                // InstallOrUpdate runs. Even if the install step throws, later calls on this
                // instance use the new string.
                _ConnectionString = installer.SaveConnectionString();
                installer.InstallOrUpdate();
            });
        }

        public Task DeleteUserBackupsAsync(IEnumerable<UserBackup> userBackups)
        {
            return Task.Factory.StartNew(() =>
            {
                foreach (var user in userBackups)
                {
                    DeleteUserBackup(user);
                }
            });
        }

        /// <summary>
        /// Each backup row is identified by device id, user id and its BackupOn time.
        /// DeleteUserBackupsAsync builds a new Db for each user it deletes.
        /// </summary>
        private void DeleteUserBackup(UserBackup userBackup)
        {
            Db db = new Db(_ConnectionString);
            db.Delete("PR_DeleteUserBackup", new object[]
            {
                "@DeviceID", userBackup.Device.ID,
                "@UserID", userBackup.UserID,
                "@DownloadDate", userBackup.BackupOn
            });
        }

        public Task AddUserBackup(UserBackup userBackup)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                // Privilege is passed as the enum value itself and SyncOperationID as its
                // GetHashCode number. BackupOn is sent under the name @DownloadDateTime.
                db.Insert("PR_AddUserBackup",
                    new object[]
                    {
                        "@DeviceID", userBackup.Device.ID,
                        "@UserID", userBackup.UserID,
                        "@UserName", userBackup.UserName,
                        "@TimeZone", userBackup.TimeZone,
                        "@Threshold", userBackup.Threshold,
                        "@Privilege", userBackup.Privilege,
                        "@HandTemplate", userBackup.Template,
                        "@DownloadDateTime", userBackup.BackupOn,
                        "@SyncOperationID", userBackup.SyncOperationID.GetHashCode()
                    });
            });
        }

        public Task<List<UserBackup>> GetUsersAsync(int deviceID)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // The device id comes from the argument, not from the reader. Each returned user
                // therefore carries the queried device plus only its id, privilege and status.
                return db.ReadList("PR_GetUsers", (reader) => GetUser(reader, deviceID),
                    new object[] { "@DeviceID", deviceID });
            });
        }

        private UserBackup GetUser(IDataReader reader, int deviceId)
        {
            return new UserBackup()
            {
                Device = new DeviceModel()
                {
                    ID = deviceId,
                },
                UserID = reader["UserID"].AsLong(),
                Privilege = reader["Privilege"].AsEnum<Privilege>(Privilege.User),
                Status = reader["Status"].AsString(),
            };
        }

        /// <summary>
        /// Acts only when the request changes something: cancelling (isPerform false) for a pending
        /// user, or requesting deletion (isPerform true) for a user not yet pending. The other two
        /// combinations make no database call, so repeating a request does nothing further.
        /// </summary>
        public Task PrepareToDeleteUser(UserBackup user, bool isPerform)
        {
            return Task.Factory.StartNew(() =>
            {
                if ((!isPerform && user.IsPending()) || (isPerform && !user.IsPending()))
                {
                    Db db = new Db(_ConnectionString);
                    db.Delete("PR_PrepareToDeleteUser", new object[]
                    {
                        "@DeviceID", user.Device.ID,
                        "@UserID", user.UserID,
                        "@Perform", isPerform
                    });

                    // After the call, the in-memory status follows the request: a cancelled
                    // pending user gets an empty status, and a requested deletion sets the Pending
                    // status text.
                    if (!isPerform && user.IsPending())
                    {
                        user.Status = string.Empty;
                    }
                    else if (isPerform)
                    {
                        user.Status = DeviceUserStatus.Pending.ToString();
                    }
                }
            });
        }

        public Task<int> GetCountActivDevicesAsync()
        {
            return Task<int>.Factory.StartNew(() => GetCountActivDevices());
        }

        /// <summary>
        /// Counts the Active = 1 rows in DeviceList with inline SQL rather than a named procedure.
        /// The count includes master devices, which the selection query below leaves out.
        /// </summary>
        private int GetCountActivDevices()
        {
            Db db = new Db(_ConnectionString);
            string sqlText = @"SELECT COUNT(*) AS CountEnabled FROM DeviceList AS d WHERE d.Active = 1";

            return db.ReadFromText(sqlText, (reader) => reader["CountEnabled"].AsInt());
        }

        private Task<List<DeviceModel>> GetActivDevicesForDeleteAsync(int countDevicesForDelete)
        {
            return Task<List<DeviceModel>>.Factory.StartNew(() => GetIdsActivDevicesForDelete(countDevicesForDelete));
        }

        private List<DeviceModel> GetIdsActivDevicesForDelete(int countDevicesForDelete)
        {
            Db db = new Db(_ConnectionString);
            // countDevicesForDelete is written into the SQL text as the TOP value. The query picks
            // active non-master devices with the highest DeviceIDs first: active non-master ids 2,
            // 5 and 9 with a count of 2 give devices 9 and 5.
            string sqlText = $@"SELECT TOP {countDevicesForDelete} * FROM DeviceList AS d 
                            WHERE d.Active = 1 AND d.IsMaster = 0 ORDER BY d.DeviceID DESC";

            return db.ReadListFromText(sqlText, (reader) => GetDevice(reader));
        }

        private Task SetInactiveDevicesAsync(List<DeviceModel> devicesForDelete)
        {
            return Task.Factory.StartNew(() =>
            {
                // Active is cleared on the models first, so UpdateDevice writes them back as
                // inactive with their other fields as GetDevice read them.
                devicesForDelete.ForEach(d => d.Active = false);
                SetInactiveDevices(devicesForDelete);
            });
        }

        /// <summary>
        /// One Db serves all the devices. Each goes through UpdateDevice, which picks the TCP/IP or
        /// serial procedure from the mode GetDevice inferred.
        /// </summary>
        private void SetInactiveDevices(List<DeviceModel> devicesForDelete)
        {
            Db db = new Db(_ConnectionString);
            foreach (var item in devicesForDelete)
            {
                UpdateDevice(item, db);
            }
        }

        public Task UpdateValuesToVariablesAsync(LicenseLimit licenseLimit, string encodedAppId, bool isEnabledLicense)
        {
            return Task.Factory.StartNew(() =>
            {
                UpdateValuesToVariables(licenseLimit, encodedAppId, isEnabledLicense);
            });
        }

        /// <summary>
        /// Encodes the licence's last-load value and stores it together with the already encoded
        /// application id through ActionToTableVariables. A Crypto instance can be passed in for
        /// reuse; otherwise a new one is made.
        /// </summary>
        private void UpdateValuesToVariables(LicenseLimit licenseLimit, string encodedAppId,
            bool isEnabledLicense, Crypto crypto = null)
        {
            Crypto secure = crypto;
            if (crypto == null)
                secure = new Crypto();

            string serializeLastLoad;
            // An enabled licence records the current time. A disabled one records the time one
            // year earlier, so the stored last-load value lies a year in the past.
            if (isEnabledLicense)
            {
                DateTime currentTime = DateTime.Now;
                serializeLastLoad = licenseLimit.GetLastLoad_New(currentTime);
            }
            else
            {
                DateTime currentTime = DateTime.Now.AddYears(-1);
                serializeLastLoad = licenseLimit.GetLastLoad_New(currentTime);
            }

            // Only the last-load text is encoded here; encodedAppId arrives already encoded from
            // the caller.
            string encodedLastLoad = secure.EncryptString(serializeLastLoad);

            ActionToTableVariables(encodedAppId, encodedLastLoad);
        }

        public Task UpdateValuesToVariablesAsync(ApplicationId applicationId, bool isEnabledLicense)
        {
            return Task.Factory.StartNew(() =>
            {
                UpdateValuesToVariables(applicationId, isEnabledLicense);
            });
        }

        private void UpdateValuesToVariables(ApplicationId applicationId, bool isEnabledLicense)
        {
            Crypto secure = new Crypto();
            SerializeData sd = new SerializeData();

            string serializeAppId = sd.ConvertToString(applicationId);
            string encodedAppId = secure.EncryptString(serializeAppId);

            // Passes its own Crypto instance on, so one instance encodes both values, and takes
            // the licence from applicationId.LicenseLimit.
            UpdateValuesToVariables(applicationId.LicenseLimit, encodedAppId, isEnabledLicense, secure);
        }

        public Task AddValuesToVariablesAsync(ApplicationId applicationId)
        {
            return Task.Factory.StartNew(() =>
            {
                AddValuesToVariables(applicationId);
            });
        }

        /// <summary>
        /// Stores the same values as UpdateValuesToVariables does for an enabled licence: the
        /// current time is the last load, and both values are encoded with one Crypto instance.
        /// </summary>
        private void AddValuesToVariables(ApplicationId applicationId)
        {
            Crypto secure = new Crypto();
            SerializeData sd = new SerializeData();

            string serializeAppId = sd.ConvertToString(applicationId);
            string encodedAppId = secure.EncryptString(serializeAppId);

            DateTime currentTime = DateTime.Now;
            string serializeLastLoad = applicationId.LicenseLimit.GetLastLoad_New(currentTime);
            string encodedLastLoad = secure.EncryptString(serializeLastLoad);

            ActionToTableVariables(encodedAppId, encodedLastLoad);
        }

        /// <summary>
        /// Writes the ApplicationId and LastLoad settings in one SQL batch, updating each row that
        /// already exists by name and inserting each row that does not.
        /// </summary>
        private void ActionToTableVariables(string encodeAppId, string encodeLastLoad)
        {
            Db db = new Db(_ConnectionString);

            // The CTE supplies the two parameter values as rows of a derived table named Source,
            // so the MERGE can match them against Variables by name.
            string sqlWith = "WITH Source (VariableName, VariableValue) AS" +
                                "(SELECT 'ApplicationId', @ApplicationId UNION ALL " +
                                "SELECT 'LastLoad', @LastLoad) ";
            // In the NOT MATCHED BY TARGET branch only source columns are in scope, so
            // VALUES(VariableName, VariableValue) takes them from Source, and only the name and
            // value columns are given for inserted rows. The trailing select returns all Variables
            // rows in the same batch.
            string mergeSql = @"MERGE Variables AS t
                        USING(SELECT * FROM Source) AS s
                        ON t.VariableName = s.VariableName
                        WHEN MATCHED THEN
                        UPDATE SET VariableValue = s.VariableValue
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT(VariableName, VariableValue) VALUES(VariableName, VariableValue); 
                        select*from Variables;";
            string sqlText = sqlWith + mergeSql;

            // The two encoded strings are bound as the @ApplicationId and @LastLoad parameters
            // rather than written into the SQL text.
            db.InsertFromText(sqlText, new object[]
            {
                "@ApplicationId", encodeAppId,
                "@LastLoad", encodeLastLoad
            });
        }

        public Task<LicenseLimit> GetLicenseLimitAsync()
        {
            return Task.Factory.StartNew(() => GetLicenseLimitToSettings());
        }

        /// <summary>
        /// With no LastLoad row, a default LicenseLimit is returned. Otherwise the stored text is
        /// decoded and handed to the LicenseLimit constructor that takes a string.
        /// </summary>
        private LicenseLimit GetLicenseLimitToSettings()
        {
            var variable = GetSettings().FirstOrDefault(v => v.Name == "LastLoad");
            if (variable == null)
                return new LicenseLimit();

            var secure = new Crypto();
            string serializeLimits = secure.DecryptString(variable.Value);

            return new LicenseLimit(serializeLimits);
        }

        /// <summary>
        /// Counts active devices and asks the licence whether that count is within its limit. If
        /// not, the surplus is set inactive and false is returned; otherwise nothing changes and
        /// true is returned.
        /// </summary>
        public async Task<bool> CheckNumberOfDevicesToLimit(LicenseLimit licenseLimit)
        {
            int totalCountDevicesEnabled = await GetCountActivDevicesAsync();
            bool isValidLicenseLimitToLimit = licenseLimit.CheckLicenseLimitToLimitForApplicationLaunch(totalCountDevicesEnabled);
            if (!isValidLicenseLimitToLimit)
            {
                // With 7 active devices and a Limit of 5, 2 devices are to be deactivated. Master
                // devices count towards the 7 but the selection query excludes them, so fewer than
                // 2 may be found.
                int countDevicesForDelete = totalCountDevicesEnabled - licenseLimit.Limit;
                var devicesForDelete = await GetActivDevicesForDeleteAsync(countDevicesForDelete);
                await SetInactiveDevicesAsync(devicesForDelete);
            }
            return isValidLicenseLimitToLimit;
        }

        #endregion #region    Others

        #region    UserManagement Device User Current

        public Task<List<DeviceUserCurrent>> GetDeviceUsersCurrentAsync(int locationID)
        {
            return Task.Factory.StartNew(() => FormatingDeviceUsersCurrent(locationID));
        }

        /// <summary>
        /// Loads users and their per-device rows in one call and attaches each device row to the
        /// user with the same id. Each user's menu is then set to Select and its action time is
        /// taken from the attached devices.
        /// </summary>
        private List<DeviceUserCurrent> FormatingDeviceUsersCurrent(int locationID)
        {
            var usersAndDevices = GetDeviceUsersCurrent(locationID);
            var users = usersAndDevices.Item1;
            var devices = usersAndDevices.Item2;
            // The join is a nested loop over users and device rows. Rows (user 1, device 10),
            // (user 1, device 11) and (user 2, device 10) give user 1 two devices and user 2 one.
            // A device row whose user is not in the list is dropped.
            foreach (var user in users)
            {
                foreach (var item in devices)
                {
                    if (item.UserID == user.ID)
                    {
                        user.Devices.Add(item);
                    }
                }
                user.ActionMenu = ActionMenu.Select;
            }
            // Runs after the loop so that SetActionTimeFromDevices sees each user's complete
            // device list.
            users.ForEach(u => u.SetActionTimeFromDevices());

            return users;
        }

        private Tuple<List<DeviceUserCurrent>, List<DeviceModel>> GetDeviceUsersCurrent(int locationID)
        {
            Db db = new Db(_ConnectionString);

            // ReadDoubleList takes two mappers and returns their lists as Item1 and Item2. The
            // first builds users, with default enum values passed to AsEnum. The second builds a
            // DeviceModel per user/device row carrying that device's own copy of the user's
            // fields.
            return db.ReadDoubleList(
                "PR_GetUsersCurrent",
                (reader) => new DeviceUserCurrent
                {
                    LocationID = locationID,
                    ID = reader["UserID"].AsInt(),
                    UserName = reader["UserName"].AsString(),
                    TimeZone = reader["TimeZone"].AsInt(),
                    Threshold = reader["Threshold"].AsInt(),
                    AccessLevel = reader["Privilege"].AsEnum(AccessLevel.User),
                    HandTemplateState = reader["TemplateState"].AsEnum(HandTemplateState.HandNotExist),
                    UserStatus = reader["Status"].AsEnum(DeviceUserStatus.Ready),
                },
                (reader) =>
                {
                    var device = new DeviceModel()
                    {
                        UserID = reader["UserID"].AsInt(),
                        ID = reader["DeviceID"].AsInt(),
                        Active = true,
                        Name = reader["DeviceName"].AsString(),
                        UserName = reader["UserName"].AsString(),
                        TimeZone = reader["TimeZone"].AsInt(),
                        Threshold = reader["Threshold"].AsInt(),
                        AccessLevel = reader["Privilege"].AsEnumNullable<AccessLevel>(),
                        HandTemplate = reader["HandTemplate"].AsString(),
                        ActionTime = reader["ActionTime"].AsDateTime(),
                        CompletionTime = reader["CompletionTime"].AsDateTime(),
                        DeviceStatus = reader["Status"].AsString(),
                    };
                    // States are derived right after reading, so each device's template state
                    // reflects the loaded values before the devices are attached to users.
                    device.SetStatesFields();
                    return device;
                },
                new object[] { "@LocationID", locationID });
        }

        public Task<int> GetNextIdDeviceUserAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);

                // Returns the NextUserID column from PR_GetNextUserID, read on its own Db.
                return db.Read("PR_GetNextUserID", (reader) => reader["NextUserID"].AsInt());
            });
        }

        public Task<DeviceUserCurrent> AddDeviceUserCurrentAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // Every device listed on the user gets an add row. For each device the order is:
                // copy the user's fields onto it, derive its states, write the row, then mark it
                // Pending with Adding.
                foreach (var device in deviceUser.Devices)
                {
                    device.SetChangedFields(deviceUser);
                    device.SetStatesFields();
                    AddDeviceUserCurrent(deviceUser, device.ID, device.HandTemplate, db);
                    device.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Adding);
                }
                // The user-level template state and status are computed only after all devices are
                // written, so they reflect the full device list.
                deviceUser.SetHandTemplateState();
                deviceUser.SetStatus_ActionAfterPerformingAction();

                return deviceUser;
            });
        }

        /// <summary>
        /// Values are narrowed to byte for the procedure, so in an unchecked context a TimeZone of
        /// 300 would be sent as 44. Privilege is the AccessLevel's GetHashCode number, and the
        /// action id is that of ActionState.Adding.
        /// </summary>
        private void AddDeviceUserCurrent(DeviceUserCurrent deviceUser, int deviceID, string handTemplate, Db db)
        {
            db.Insert("PR_AddUserCurrent", new object[]
            {
                "@DeviceID", deviceID,
                "@UserID", deviceUser.ID,
                "@UserName", deviceUser.UserName,
                "@TimeZone", (byte)deviceUser.TimeZone,
                "@Threshold", (byte)deviceUser.Threshold,
                "@Privilege", (byte)deviceUser.AccessLevel.GetHashCode(),
                "@HandTemplate", handTemplate,
                "@ActionID", ActionState.Adding.GetHashCode()
            });
        }

        public Task<DeviceUserCurrent> UpdateDeviceUserCurrentAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                foreach (var device in deviceUser.Devices)
                {
                    // Old values are saved first so that IsChangesItem can later tell whether
                    // SetChangedFields altered anything.
                    device.SetOldValues();

                    // The template source is the first device whose template state is HandExists.
                    // The lookup is repeated on each pass over the current device list.
                    var deviceWithTemplate = deviceUser.Devices.FirstOrDefault(d => d.HandTemplateState ==
                        HandTemplateState.HandExists);
                    // A device that has no record of the user is added rather than updated. It
                    // takes the template from the source device when there is one.
                    if (device.HandTemplateState == HandTemplateState.DeviceHasNoUser)
                    {
                        if (deviceWithTemplate != null)
                        {
                            device.HandTemplate = deviceWithTemplate.HandTemplate;
                        }
                        device.SetChangedFields(deviceUser);
                        AddDeviceUserCurrent(deviceUser, device.ID, device.HandTemplate, db);
                        device.SetStatesFields();
                        device.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Adding);

                    }
                    else
                    {
                        // Existing device rows keep their own template unless it is blank. A blank
                        // template is filled from the source, so the update carries a template
                        // whenever another device has one.
                        if (string.IsNullOrWhiteSpace(device.HandTemplate) && deviceWithTemplate != null)
                        {
                            device.HandTemplate = deviceWithTemplate.HandTemplate;
                        }
                        device.SetChangedFields(deviceUser);
                        // Only devices whose fields actually changed get an update row and a
                        // Pending/Updating status. Unchanged devices keep their current status.
                        if (device.IsChangesItem())
                        {
                            UpdateDeviceUserCurrent(deviceUser, ActionState.Updating, device.ID, device.HandTemplate, db);
                            device.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Updating);
                        }
                    }
                }
                deviceUser.SetHandTemplateState();
                deviceUser.SetStatus_ActionAfterPerformingAction();

                return deviceUser;
            });
        }

        /// <summary>
        /// Shared by the update, delete and synchronize paths: actionState decides the action id
        /// written, and the same byte narrowing applies as in AddDeviceUserCurrent.
        /// </summary>
        private void UpdateDeviceUserCurrent(DeviceUserCurrent deviceUser, ActionState actionState,
            int deviceID, string handTemplate, Db db)
        {
            db.Insert("PR_UpdateUserCurrent", new object[]
            {
                "@DeviceID", deviceID,
                "@UserID", deviceUser.ID,
                "@UserName", deviceUser.UserName,
                "@TimeZone", (byte)deviceUser.TimeZone,
                "@Threshold", (byte)deviceUser.Threshold,
                "@Privilege", (byte)deviceUser.AccessLevel.GetHashCode(),
                "@HandTemplate", handTemplate,
                "@ActionID", actionState.GetHashCode()
            });
        }

        public Task<DeviceUserCurrent> DeleteDeviceUserCurrentAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // Deletion is recorded as an update row with ActionState.Deleting for each device
                // that holds the user. Devices without the user are skipped, and the template
                // state is not recomputed afterwards.
                foreach (var device in deviceUser.Devices)
                {
                    if (device.HandTemplateState != HandTemplateState.DeviceHasNoUser)
                    {
                        UpdateDeviceUserCurrent(deviceUser, ActionState.Deleting, device.ID, device.HandTemplate, db);
                        device.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Deleting);
                    }
                }
                deviceUser.SetStatus_ActionAfterPerformingAction();

                return deviceUser;
            });
        }

        public Task DownloadDeviceUserCurrentAsync(DeviceUserCurrent deviceUserCurrent)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // Sends the user id and location to PR_DownloadUser. In-memory statuses are set
                // only after the call returns, so a failure leaves them untouched.
                db.ExecuteQuery("PR_DownloadUser", new object[]
                {
                    "@UserID", deviceUserCurrent.ID,
                    "@LocationID", deviceUserCurrent.LocationID
                });
                deviceUserCurrent.SetStatus_ActionAfterPerformingAction();
                // All of the user's devices are marked Pending with Downloading after the
                // user-level status is set.
                deviceUserCurrent.SetUserStatus_ActionStateToDevices(DeviceUserStatus.Pending, ActionState.Downloading);
            });
        }

        public Task DownloadDeviceUsersCurrentAsync(int deviceID)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // Sends only the device id to PR_DownloadUsers and, unlike the single-user form,
                // changes no in-memory model.
                db.ExecuteQuery("PR_DownloadUsers", new object[] { "@DeviceID", deviceID });
            });
        }

        /// <summary>
        /// Reads the whole connection.db file beside the executable as the connection string,
        /// without trimming. A missing file gives null.
        /// </summary>
        private string GetConnectionString()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            string configFile = Path.Combine(binFolder, "connection.db");
            if (!File.Exists(configFile))
                return null;
            return File.ReadAllText(configFile);
        }

        public Task SynchronizeHandAsync(long deviceUserCurrentID, int fromDeviceID, int? toDeviceID = null)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // toDeviceID is null when omitted and is sent unchanged as the @ToDeviceID value,
                // null included.
                db.Update("PR_SynchronizeHand", new object[]
                {
                    "@UserID", deviceUserCurrentID,
                    "@FromDeviceID", fromDeviceID,
                    "@ToDeviceID", toDeviceID
                });
            });
        }

        public Task<DeviceUserCurrent> SynchronizeUserAsync(DeviceUserCurrent deviceUser, DeviceModel deviceFrom,
            List<DeviceModel> devicesSync)
        {
            return Task.Factory.StartNew(() =>
            {
                // The user's old values are saved before its fields are overwritten from
                // deviceFrom, so IsChangesItem at the end can tell whether the source device
                // brought any change.
                Db db = new Db(_ConnectionString);

                deviceUser.SetOldValues();
                deviceUser.SetFieldsFromDevice(deviceFrom);
                foreach (var device in devicesSync)
                {
                    device.SetOldValues();
                    // Targets without the user get an add row with the source template. Others are
                    // updated only when changed, and take the source template only when their own
                    // is blank and the source has one.
                    if (device.HandTemplateState == HandTemplateState.DeviceHasNoUser)
                    {
                        device.HandTemplate = deviceFrom.HandTemplate;
                        device.SetChangedFields(deviceFrom);
                        device.SetStatesFields();
                        AddDeviceUserCurrent(deviceUser, device.ID, device.HandTemplate, db);

                        device.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Adding);
                    }
                    else
                    {
                        //if template isn't exists will set template from deviceFrom
                        bool isNullTemplate = string.IsNullOrWhiteSpace(device.HandTemplate);
                        bool isExistTemplate = !string.IsNullOrWhiteSpace(deviceFrom.HandTemplate);
                        if (isNullTemplate && isExistTemplate)
                        {
                            device.HandTemplate = deviceFrom.HandTemplate;
                        }
                        // Changes are taken from deviceFrom rather than deviceUser, so each target
                        // is aligned with the source device's values.
                        device.SetChangedFields(deviceFrom);
                        device.SetStatesFields();
                        if (device.IsChangesItem())
                        {
                            UpdateDeviceUserCurrent(deviceUser, ActionState.Updating, device.ID,
                            device.HandTemplate, db);
                            device.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Updating);
                        }
                    }
                }

                //Update Hand Template in List deviceUser.Devices
                foreach (var device in devicesSync)
                {
                    // Each synced device replaces the entry with the same id, at the same
                    // position, in deviceUser.Devices. Every device in devicesSync must already be
                    // in that list: with no match, IndexOf gives −1 and Insert throws.
                    var deviceToUpdate = deviceUser.Devices.FirstOrDefault(d => d.ID == device.ID);
                    int index = deviceUser.Devices.IndexOf(deviceToUpdate);
                    deviceUser.Devices.Remove(deviceToUpdate);
                    deviceUser.Devices.Insert(index, device);
                }
                // The source device's entry must be in deviceUser.Devices. Its states are
                // refreshed before the user-level template state is recomputed.
                deviceUser.Devices.FirstOrDefault(d => d.ID == deviceFrom.ID).SetStatesFields();
                deviceUser.SetHandTemplateState();
                // If nothing on the user changed, its menu is reset to Select instead of setting a
                // post-action status.
                if (deviceUser.IsChangesItem())
                    deviceUser.SetStatus_ActionAfterPerformingAction();
                else
                    deviceUser.ActionMenu = ActionMenu.Select;

                return deviceUser;
            });
        }

        /// <summary>
        /// Checks only that the executable file exists in this application's base directory.
        /// </summary>
        public bool IsExistsHandPunchServiceExe()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            string svrPath = Path.Combine(basePath, "HandPunchService.exe");

            return File.Exists(svrPath);
        }

        public bool IsExistsHandPunchServiceManagerExe()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            string svrPath = Path.Combine(basePath, "HandPunchServiceManager.exe");

            return File.Exists(svrPath);
        }

        public Task RegisterHandToDeviceAsync(DeviceModel device)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // Both registration calls identify the request by the device id and the UserID
                // carried on the device model.
                db.Update("PR_RegisterHand", new object[]
                {
                    "@DeviceID", device.ID,
                    "@UserID", device.UserID,
                });
            });
        }

        public Task CancelRegisterHandToDeviceAsync(DeviceModel device)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                db.Update("PR_CancelHandRegistration", new object[]
                {
                    "@DeviceID", device.ID,
                    "@UserID", device.UserID,
                });
            });
        }

        public Task ResetActionAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // Sends the user id and location to PR_ResetAction without changing any in-memory
                // status.
                db.Update("PR_ResetAction", new object[]
                {
                    "@UserID", deviceUser.ID,
                    "@LocationID", deviceUser.LocationID
                });
            });
        }

        public Task<List<BackupDeviceDB>> GetBackupsForRestoreAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // UserID is copied from the argument rather than read, so each backup entry is
                // tied to the requested user. Rows are filtered by that user and its location.
                return db.ReadList("PR_GetBackupsForRestore", (reader) => new BackupDeviceDB()
                {
                    DownloadDate = reader["DownloadDate"].AsDateTime(),
                    DeviceID = reader["DeviceID"].AsInt(),
                    DeviceName = reader["DeviceName"].AsString(),
                    UserID = deviceUser.ID
                }, new object[] { "@UserID", deviceUser.ID, "@LocationID", deviceUser.LocationID });
            });
        }

        public Task<DeviceUserCurrent> GetUserFromBackupAsync(DeviceModel device, DateTime backupDate)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // LocationID comes from the device argument. The backup row is chosen by device
                // id, the device's UserID and the backup date.
                return db.Read("PR_GetUserFromBackup", (reader) => new DeviceUserCurrent()
                {
                    LocationID = device.LocationID,
                    ID = reader["UserID"].AsInt(),
                    UserName = reader["UserName"].AsString(),
                    AccessLevel = reader["Privilege"].AsEnum(AccessLevel.User),
                    HandTemplate = reader["HandTemplate"].AsString(),
                    Threshold = reader["Threshold"].AsInt(),
                    TimeZone = reader["TimeZone"].AsInt()
                },
                new object[] { "@DeviceID", device.ID, "@UserID", device.UserID, "@BackupDate", backupDate });
            });
        }

        public Task<DeviceUserCurrent> CopyToDeviceUserCurrentAsync(DeviceUserCurrent deviceUser, int locationIdTo, byte withOverwrite = 0)
        {
            return Task.Factory.StartNew(() =>
            {
                Db db = new Db(_ConnectionString);
                // withOverwrite is a byte flag, 0 by default, passed as @WithOverwrite together
                // with the source and target locations.
                db.ExecuteQuery("PR_CopyUserCurrent", new object[]
                {
                    "@UserID", deviceUser.ID,
                    "@LocationID_From", deviceUser.LocationID,
                    "@LocationID_To", locationIdTo,
                    "@WithOverwrite", withOverwrite
                });

                // The result is what Clone returns, with LocationID set to the target location.
                // deviceUser itself is not assigned the new location here.
                var user = deviceUser.Clone();
                user.LocationID = locationIdTo;
                return user;
            });
        }

        #endregion #region    UserManagement Device User Current
    }
}
