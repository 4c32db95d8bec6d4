/*
 * Implements IDataService entirely from in-memory literals: each member builds new model objects
 * on every call and reads no database, file or network. Most members that return a Task wrap that
 * construction in Task.Factory.StartNew, so callers await them as they would a real data call.
 * LoadCurrentErrorLog, GetNamesErrorLog, WriteConnectionString and IsExistsHandPunchServiceExe
 * return directly. No member reads its arguments, so results depend only on the clock where
 * DateTime.Now is used. Nothing is kept between calls, so the calls can come in any order. The
 * members returning DeviceUserCurrent share one pattern: build a device collection, attach it in
 * the object initializer, then call CalculationFieldsToSimulatedData.
 */
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ApplicationId = HandPunchServiceManager.Model.ApplicationId;

namespace HandPunchServiceManager.Design
{
    /// <summary>
    /// The <see cref="DesignDataService"/> has the same methods as an actual <see cref="IDataService"/>,
    /// but the methods will only return dummy data.
    /// </summary>
    public partial class DesignDataService : IDataService
    {
        /// <summary>
        /// Returns two non-deleted locations whose LastModified values are taken from DateTime.Now
        /// when the task body runs, not when the method is called; the second one is one day older
        /// than the first.
        /// </summary>
        public Task<List<Location>> GetLocationsAsync()
        {
            // Task.Factory.StartNew queues the lambda on TaskScheduler.Current and returns at
            // once, so the list only exists once the caller awaits or reads Result.
            return Task.Factory.StartNew(() =>
            {
                // A new list is built on every call, so a caller that adds to or removes from it
                // does not change what the next call returns.
                List<Location> list = new List<Location>
                {
                    new Location
                    {
                        LocationID = 1,
                        LocationName = "Location1",
                        Deleted = false,
                        Province = "Alberta",
                        LastModified=DateTime.Now,
                    },
                    new Location
                    {
                        LocationID = 2,
                        LocationName = "Location2",
                        Deleted = false,
                        Province = "Ontario",
                        LastModified=DateTime.Now.AddDays(-1)
                    }
                };
                return list;
            });
        }

        /// <summary>
        /// The location argument is never read: every call returns the same newly built Location
        /// with ID 3, whatever was passed in, including null.
        /// </summary>
        public Task<Location> AddLocationAsync(Location location)
        {
            // The record is built inside the task, so its LastModified is one day before the time
            // the task runs.
            return Task.Factory.StartNew(() =>
            {
                return new Location
                {
                    LocationID=3,
                    LocationName="Location3",
                    Deleted=false,
                    Province = "Ontario",
                    LastModified=DateTime.Now.AddDays(-1)
                };
            });
        }

        /// <summary>
        /// Returns two locations with Deleted set to true, complementing GetLocationsAsync, whose
        /// entries all have Deleted false; their LastModified values are two and three days before
        /// the task runs.
        /// </summary>
        public Task<List<Location>> GetDeletedLocationsAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // IDs 3 and 4 are not used by the two entries GetLocationsAsync returns.
                List<Location> list = new List<Location>
                {
                    new Location
                    {
                        LocationID = 3,
                        LocationName = "Location3",
                        Deleted = true,
                        Province = "Ontario",
                        LastModified=DateTime.Now.AddDays(-2)
                    },
                    new Location
                    {
                        LocationID = 4,
                        LocationName = "Location4",
                        Deleted = true,
                        Province = "Ontario",
                        LastModified=DateTime.Now.AddDays(-3)
                    }
                };
                return list;
            });
        }

        /// <summary>
        /// Returns two devices, each with Active set to true; there is no parameter, and the
        /// contents are the same on every call.
        /// </summary>
        public Task<List<DeviceModel>> GetActiveDevicesAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Each DeviceModel sets Active, Address, ID, IpOrHost, Name and Port; any other
                // properties keep their type defaults.
                List<DeviceModel> devices = new List<DeviceModel>
                {
                    new DeviceModel
                    {
                        Active = true,
                        Address=64,
                        ID = 2121,
                        IpOrHost="192.168.0.102",
                        Name="qweery159",
                        Port=22222,
                    },
                    new DeviceModel
                    {
                        Active=true,
                        Address=71,
                        ID=2132,
                        IpOrHost="192.168.0.101",
                        Name="qweery47",
                        Port=33333,
                    }
                };
                return devices;
            });
        }

        /// <summary>
        /// locationID is not read, so every location, valid or not, gets the same two devices: one
        /// with Active false and one with Active true.
        /// </summary>
        public Task<List<DeviceModel>> GetDevicesAsync(int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                // The inactive entry comes first, so a caller that filters on Active removes the
                // first item and keeps the second.
                List<DeviceModel> devices = new List<DeviceModel>
                {
                    new DeviceModel
                    {
                        Active = false,
                        Address = 45,
                        ID = 15151515,
                        IpOrHost = "192.168.0.100",
                        Name = "qweery",
                        Port = 12345,
                    },
                    new DeviceModel
                    {
                        Active=true,
                        Address=59,
                        ID=16151574,
                        IpOrHost="192.168.0.101",
                        Name="qweery47",
                        Port=12388,
                    }                    
                };
                return devices;
            });
        }

        /// <summary>
        /// from and to are not read, and the records are not filtered by them, so the two logs come
        /// back even when their AttendanceTime falls outside the requested range or from is later
        /// than to.
        /// </summary>
        public Task<List<AttendanceLog>> GetAttendancesLogAsync(DateTime from, DateTime to)
        {
                 // The list is built inside the task, so each await gets new AttendanceLog
                 // objects.
                 return Task.Factory.StartNew(() =>
            {
                // Each log's Device sets only Name; its other DeviceModel properties, including
                // ID, keep their defaults.
                List<AttendanceLog> attendanceLogs = new List<AttendanceLog>()
                {
                   new AttendanceLog
                   {
                     ID=1,
                     AttendanceTime= new DateTime(2016, 5, 20),
                     Device=new DeviceModel
                     {
                     Name="Name1234"
                     },
                     DeviceUserId=45,
                     DownloadTime= new DateTime(2016, 4, 16),
                     TACode=100,
                   },
                   new AttendanceLog
                   {
                     ID=2,

                     AttendanceTime= new DateTime(2016, 6, 22),
                     Device=new DeviceModel
                     {
                     Name="Name5678"
                     },
                     DeviceUserId=46,
                     DownloadTime= new DateTime(2016, 3, 5),
                     TACode=124
                   }
                };
                return attendanceLogs;
            });
        }
        /// <summary>
        /// Returns the literal 102 on every call; nothing is reserved or incremented, so two calls
        /// give the same ID.
        /// </summary>
        public Task<int> GetNextDeviceIdAsync()
        {
            return Task.Factory.StartNew(() => 
            {
                return 102;
            });
        }
        /// <summary>
        /// Runs synchronously and ignores path; the result is three lines joined by carriage return
        /// plus line feed, so splitting on "\r\n" yields three entries.
        /// </summary>
        public string LoadCurrentErrorLog(string path)
        {
            return "aaaa" + "\r\n" + "bbbb" + "\r\n" + "cccccc";
        }
        /// <summary>
        /// Returns a new two-element list on each call; the names have no link to the text
        /// LoadCurrentErrorLog returns.
        /// </summary>
        public List<string> GetNamesErrorLog()
        {
            return new List<string>() { "Log 1", "Log 2" };
        }
        /// <summary>
        /// Returns a default-constructed ApplicationId; whatever its constructor sets is all the
        /// caller receives.
        /// </summary>
        public Task<ApplicationId> GetApplicationIdAsync()
        {
            return Task.Factory.StartNew(() =>
           {          
                   return new ApplicationId();
           });
        }
        /// <summary>
        /// Returns a fixed string wrapped in a task; it is not computed from the object
        /// GetApplicationIdAsync returns.
        /// </summary>
        public Task<string> GetEncodedApplicationIdAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return "123456789";
            });
        }
        /// <summary>
        /// Returns DatabaseState.CurrentVersion on every call, so callers that branch on the
        /// database state only ever take the CurrentVersion branch.
        /// </summary>
        public Task<DatabaseState> CheckStateDatabaseInstallerAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return DatabaseState.CurrentVersion;

            });
        }
        /// <summary>
        /// Writes nothing anywhere; it returns the literal text, which is not a usable connection
        /// string.
        /// </summary>
        public string WriteConnectionString()
        {
            return "connectionString";
        }

        /// <summary>
        /// Completes with true for any argument, including null or an empty string, so a caller
        /// that checks the result always reaches its success path.
        /// </summary>
        public Task<bool> TestConnectionAsync(string connectionString)
        {
            return Task.Factory.StartNew(() =>
            {
                return true;
            });
        }

        /// <summary>
        /// Fills a new SynchronizationData on each call; the three assignments are independent, so
        /// their order does not matter.
        /// </summary>
        public Task<SynchronizationData> GetSynchronizationDataAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                SynchronizationData synchronizationData = new SynchronizationData();
                // Two-letter day codes in a new array, so a caller that edits it does not affect
                // later calls.
                synchronizationData.SynchronizationDayOfWeek = new string[] { "MO", "FR"};
                // TimeSpan(hours, minutes, seconds): 3 hours 7 minutes, e.g. shown as 03:07.
                synchronizationData.SynchronizeTimeAt = new TimeSpan(03, 07, 00);
                // A free-text label; it is not checked against anything.
                synchronizationData.SynchronizeTimeWith ="Local Server";
                return synchronizationData;
            });
        }

        /// <summary>
        /// Builds a new BackupData with its download schedule and backup count set; any other
        /// properties keep their defaults.
        /// </summary>
        public Task<BackupData> GetBackupDataAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                BackupData backupData = new BackupData();
                // Same day-code format as SynchronizationDayOfWeek in GetSynchronizationDataAsync.
                backupData.DownloadUsersDayOfWeek = new string[] { "WE", "SU" };
                // 4 hours 2 minutes after midnight.
                backupData.DownloadUsersTimeAt = new TimeSpan(04, 02, 00);
                // Set as a literal; it is not derived from the number of dates
                // GetAllBackupDatesAsync returns, which is two.
                backupData.TotalBackups = 4;
                return backupData;
            });
        }

        /// <summary>
        /// locationID is not read; the two dates are the same for every location.
        /// </summary>
        public Task<List<BackupDate>> GetAllBackupDatesAsync(int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                // DateTime.Now is read once, so both dates share one year even if the task runs
                // across a year boundary.
                DateTime dtAll = DateTime.Now;
                // Each date is a fixed day in January of the year read above: the year follows the
                // clock, the day and month do not, and both days exist in every year, so the
                // constructor cannot throw here.
                List<BackupDate> backupsDate = new List<BackupDate>
                {
                    new BackupDate(new DateTime(dtAll.Year,1,18)),
                    new BackupDate(new DateTime(dtAll.Year,1,19)),

                };


                // The list keeps the order it was built in, earlier day first.
                return backupsDate;
            });
        }

        /// <summary>
        /// Neither downloadDate nor locationID is read; the same two users come back whatever date
        /// is asked for, and their BackupOn values need not match downloadDate.
        /// </summary>
        public Task<List<UserBackup>> GetUserBackupsAsync(DateTime downloadDate,int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                // Device sets only ID and Name; the remaining device properties keep their
                // defaults.
                UserBackup userBackup1 = new UserBackup()
                {
                    Device=new DeviceModel { ID=1,Name="DeviceName 1"},
                    UserID=232323,
                    UserName="UserName 1",
                    Privilege=Privilege.User,
                    Template="HandTemplate 1",
                    Threshold=101,
                    TimeZone=111,
                    BackupOn= new DateTime(2018,1,18)
                };
                // Differs from the first record in every field, including Privilege, so a view
                // grouped by privilege shows two groups.
                UserBackup userBackup2 = new UserBackup()
                {
                    Device = new DeviceModel { ID = 12, Name = "DeviceName 2" },
                    UserID = 454545,
                    UserName = "UserName 2",
                    Privilege = Privilege.Management,
                    Template = "HandTemplate 2",
                    Threshold = 202,
                    TimeZone = 222,
                    BackupOn = new DateTime(2018, 1, 19)
                };
                // The list order is fixed: the first record built comes first.
                return new List<UserBackup> { userBackup1, userBackup2};
            });
        }

        /// <summary>
        /// locationID is not read. BackupOn is set relative to DateTime.Now when the task runs, so
        /// the second record, at ten days back, is one day newer than the first, at eleven days
        /// back.
        /// </summary>
        public Task<List<UserBackup>> GetLatestBackupsAllUsersAsync(int locationID)
        {
           return Task.Factory.StartNew(() =>
            {
                // Field for field this matches the first record of GetUsersAsync, but it is a
                // separate object.
                UserBackup userBackup1 = new UserBackup()
                {
                    Device = new DeviceModel { ID = 100, Name = "DeviceName 100" },
                    UserID = 203203203,
                    UserName = "UserName 100",
                    Privilege = Privilege.Service,
                    Template = "HandTemplate 100",
                    Threshold = 110,
                    TimeZone = 122,
                    BackupOn=DateTime.Now.AddDays(-11)
                };
                // Privilege.Setup here and Privilege.Service above give callers two different
                // privilege values.
                UserBackup userBackup2 = new UserBackup()
                {
                    Device = new DeviceModel { ID = 200, Name = "DeviceName 200" },
                    UserID = 405405405,
                    UserName = "UserName 200",
                    Privilege = Privilege.Setup,
                    Template = "HandTemplate 200",
                    Threshold = 220,
                    TimeZone = 220,
                    BackupOn = DateTime.Now.AddDays(-10)
                };
                // Records are listed oldest first, which follows from the order they are added,
                // not from any sort.
                return new List<UserBackup> { userBackup1, userBackup2 };
            });
        }

        /// <summary>
        /// Passes false and SyncUsersBy.Backup to the SyncUser constructor; whatever those
        /// arguments control, every call gets the same pair.
        /// </summary>
        public Task<SyncUser> GetSettingsIsSyncUsersAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return new SyncUser(false, SyncUsersBy.Backup);
            });
        }

        /// <summary>
        /// deviceID is not read, and each returned record's Device.ID is either 100 or 200,
        /// whichever device was asked for.
        /// </summary>
        public Task<List<UserBackup>> GetUsersAsync(int deviceID)
        {
            return Task.Factory.StartNew(() =>
            {
                // Same values as GetLatestBackupsAllUsersAsync, including a BackupOn taken
                // relative to when the task runs.
                UserBackup userBackup1 = new UserBackup()
                {
                    Device = new DeviceModel { ID = 100, Name = "DeviceName 100" },
                    UserID = 203203203,
                    UserName = "UserName 100",
                    Privilege = Privilege.Service,
                    Template = "HandTemplate 100",
                    Threshold = 110,
                    TimeZone = 122,
                    BackupOn = DateTime.Now.AddDays(-11)
                };
                UserBackup userBackup2 = new UserBackup()
                {
                    Device = new DeviceModel { ID = 200, Name = "DeviceName 200" },
                    UserID = 405405405,
                    UserName = "UserName 200",
                    Privilege = Privilege.Setup,
                    Template = "HandTemplate 200",
                    Threshold = 220,
                    TimeZone = 220,
                    BackupOn = DateTime.Now.AddDays(-10)
                };
                // A new list and new records on each call, so callers cannot see each other's
                // changes.
                return new List<UserBackup> { userBackup1, userBackup2 };
            });
        }

        /// <summary>
        /// Returns a default-constructed SettingsTab with none of its properties set here.
        /// </summary>
        public Task<SettingsTab> GetTotalSettingsAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return new SettingsTab();
            });
        }

        /// <summary>
        /// Returns the literal 5; it is not computed from the device lists this class builds.
        /// </summary>
        public Task<int> GetCountActivDevicesAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return 5;
            });
        }

        /// <summary>
        /// Returns a default-constructed LicenseLimit, so any limits it holds are whatever its
        /// constructor sets.
        /// </summary>
        public Task<LicenseLimit> GetLicenseLimitAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return new LicenseLimit();
            });
        }

        /// <summary>
        /// licenseLimit is not read; the result is true for any argument, including null.
        /// </summary>
        public Task<bool> CheckNumberOfDevicesToLimit(LicenseLimit licenseLimit)
        {
            return Task.Factory.StartNew(() =>
            {
                return true;
            });
        }

        /// <summary>
        /// Builds three users with their own device collections; locationID is not read, so users
        /// from locations 1 and 2 are returned together.
        /// </summary>
        public Task<List<DeviceUserCurrent>> GetDeviceUsersCurrentAsync(int locationID)
        {
            return Task.Factory.StartNew(() =>
            {
                // Both devices share LocationID 1, match the location of the first user, and
                // differ only in Active and Name.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };
                // Three devices with different AccessLevel, Threshold and HandTemplateState
                // values, giving the second user a mix of template states.
                ObservableCollection<DeviceModel> Devices2 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Garage",
                        AccessLevel=AccessLevel.User,
                        Threshold=1,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Rest zone",
                        AccessLevel=AccessLevel.Enroller,
                        Threshold=120,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Smoking area",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=10,
                        HandTemplateState=HandTemplateState.HandNotExist,
                    },
                };
                // The third device sets only LocationID, Active and Name, so its AccessLevel,
                // Threshold and HandTemplateState keep their type defaults.
                ObservableCollection<DeviceModel> Devices3 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=2,
                        Active = false,
                        Name="Garage_2",
                        AccessLevel=AccessLevel.User,
                        Threshold=3,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=2,
                        Active = true,
                        Name="Rest zone_2",
                        AccessLevel=AccessLevel.Enroller,
                        Threshold=90,
                        HandTemplateState=HandTemplateState.HandNotExist,
                    },
                    new DeviceModel
                    {
                        LocationID=2,
                        Active = true,
                        Name="Smoking area_2",                        
                    }
                };
                // Filled below in ID order, so callers receive users 1, 2 and 3 in that order.
                List<DeviceUserCurrent> du = new List<DeviceUserCurrent>();


                // Devices is assigned inside the object initializer, so the collection is already
                // attached when the next line runs.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // Called only after the initializer finishes, so it sees the final ID, status and
                // Devices; moving it before the assignments would run it on an empty object.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                // UserStatus Pending, between the Error and Ready of the other two users, so all
                // three statuses appear in the list.
                DeviceUserCurrent deviceUserCurrentTemp2 = new DeviceUserCurrent
                {
                    ID = 2,
                    LocationID = 1,
                    UserName = "Device User 2",
                    AccessLevel = AccessLevel.Administrator,
                    UserStatus = DeviceUserStatus.Pending,
                    Devices = Devices2
                };
                // Same order as above: properties and Devices first, then the calculation.
                deviceUserCurrentTemp2.CalculationFieldsToSimulatedData();
                // The only user at location 2; its collection holds the device with default-valued
                // properties.
                DeviceUserCurrent deviceUserCurrentTemp3 = new DeviceUserCurrent
                {
                    ID = 3,
                    LocationID = 2,
                    UserName = "Device User 3",
                    AccessLevel = AccessLevel.Enroller,
                    UserStatus = DeviceUserStatus.Ready,
                    Devices = Devices3
                };
                // Runs on the user whose collection includes the partly filled device, so that
                // device reaches the calculation with default values.
                deviceUserCurrentTemp3.CalculationFieldsToSimulatedData();
                // Added after their calculations run, so the list only ever holds users whose
                // calculation has already been called.
                du.Add(deviceUserCurrentTemp1);
                du.Add(deviceUserCurrentTemp2);
                du.Add(deviceUserCurrentTemp3);
                return du;
            });
        }

        /// <summary>
        /// deviceUser is not read; the result is a new object equal in content to user 1 of
        /// GetDeviceUsersCurrentAsync, so its ID is 1 whatever was passed in.
        /// </summary>
        public Task<DeviceUserCurrent> AddDeviceUserCurrentAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                // The same two devices as user 1 in GetDeviceUsersCurrentAsync, built fresh so the
                // objects are not shared with any other call.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };
               

                // The properties match user 1 of GetDeviceUsersCurrentAsync, so a view may show it
                // as that user.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // As elsewhere, the call comes after Devices is attached.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                return deviceUserCurrentTemp1;
            });
        }

        /// <summary>
        /// deviceUser is not read or changed; the caller gets a new object, not its own argument
        /// with updates applied.
        /// </summary>
        public Task<DeviceUserCurrent> UpdateDeviceUserCurrentAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                // Same device pair as in AddDeviceUserCurrentAsync.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };


                // UserStatus stays Error here as in every single-user result in this class.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // The order is the same as elsewhere: initializer first, then
                // CalculationFieldsToSimulatedData.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                return deviceUserCurrentTemp1;
            });
        }

        /// <summary>
        /// Nothing is removed: deviceUser is not read, and the result is a newly built user 1,
        /// exactly as AddDeviceUserCurrentAsync returns.
        /// </summary>
        public Task<DeviceUserCurrent> DeleteDeviceUserCurrentAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                // The device pair is rebuilt here rather than shared, so results of different
                // calls never share a collection.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };


                // Same values as the user AddDeviceUserCurrentAsync returns.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // The calculation runs on the completed object before it is returned.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                return deviceUserCurrentTemp1;
            });
        }

        /// <summary>
        /// Returns the literal 200 on each call; it does not increase, so two callers asking in
        /// turn get the same ID.
        /// </summary>
        public Task<int> GetNextIdDeviceUserAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return 200;
            });
        }

        /// <summary>
        /// Checks no file and returns true synchronously, so callers take their path for the
        /// executable being present.
        /// </summary>
        public bool IsExistsHandPunchServiceExe()
        {
            return true;
        }

        /// <summary>
        /// deviceUser is not read; the task completes with an empty list, so callers get their
        /// no-backups case.
        /// </summary>
        public Task<List<BackupDeviceDB>> GetBackupsForRestoreAsync(DeviceUserCurrent deviceUser)
        {
            return Task.Factory.StartNew(() =>
            {
                // A new empty list each time, so a caller that adds to it affects only its own
                // copy.
                return new List<BackupDeviceDB> { };
            });
        }

        /// <summary>
        /// Neither device nor backupDate is read; the user returned is the same user 1 built by the
        /// other single-user methods.
        /// </summary>
        public Task<DeviceUserCurrent> GetUserFromBackupAsync(DeviceModel device, DateTime backupDate)
        {
            return Task.Factory.StartNew(() =>
            {
                // Built inside the task so each await gets its own collection.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };


                // Same values as the single user returned by AddDeviceUserCurrentAsync.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // Called after Devices is set, as in every other builder here.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                return deviceUserCurrentTemp1;
            });
        }

        /// <summary>
        /// None of deviceUser, deviceFrom or devicesSync is read, so an empty or null devicesSync
        /// still completes with the same user 1.
        /// </summary>
        public Task<DeviceUserCurrent> SynchronizeUserAsync(DeviceUserCurrent deviceUser, DeviceModel deviceFrom, List<DeviceModel> devicesSync)
        {
            return Task.Factory.StartNew(() =>
            {
                // The returned devices do not come from devicesSync; they are the fixed pair used
                // throughout.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };


                // Status Error is returned even though no synchronization step runs.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // The calculation runs before the object leaves the task.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                return deviceUserCurrentTemp1;
            });
        }

        /// <summary>
        /// deviceUser, locationID and withOverwrite are not read; withOverwrite defaults to 0, and
        /// any value gives the same user at LocationID 1, whatever location was requested.
        /// </summary>
        public Task<DeviceUserCurrent> CopyToDeviceUserCurrentAsync(DeviceUserCurrent deviceUser, int locationID, byte withOverwrite = 0)
        {
            return Task.Factory.StartNew(() =>
            {
                // The devices keep LocationID 1 even when another locationID is passed.
                ObservableCollection<DeviceModel> Devices1 = new ObservableCollection<DeviceModel>
                {
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = false,
                        Name="Administration",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    },
                    new DeviceModel
                    {
                        LocationID=1,
                        Active = true,
                        Name="Workshop",
                        AccessLevel=AccessLevel.Administrator,
                        Threshold=0,
                        HandTemplateState=HandTemplateState.HandExists,
                    }
                };


                // The ID stays 1; no new ID is taken from GetNextIdDeviceUserAsync.
                DeviceUserCurrent deviceUserCurrentTemp1 = new DeviceUserCurrent
                {
                    ID = 1,
                    LocationID = 1,
                    UserName = "Device User 1",
                    AccessLevel = AccessLevel.User,
                    UserStatus = DeviceUserStatus.Error,
                    Devices = Devices1
                };
                // As in the other methods, the calculation runs on the completed object, after
                // Devices is set.
                deviceUserCurrentTemp1.CalculationFieldsToSimulatedData();
                return deviceUserCurrentTemp1;
            });
        }
    }
}
