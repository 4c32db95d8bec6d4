/*
 * Checks the HandPunch service manager's model, data and view-model classes directly in process,
 * without a database or a live service. Model tests round-trip encrypted licence text, parse and
 * re-emit licence limits, validate site fields and write CSV. Data-service tests set up real
 * files: a temporary error-log folder and a saved connection file in the test directory.
 * View-model tests stub IDataService, IDialogService and ILauncher with Moq and observe the
 * screens through their commands, their properties and the process-wide MvvmLight messenger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.CSV;
using HandPunchServiceManager.Data;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Properties;
using HandPunchServiceManager.Protector;
using HandPunchServiceManager.Services;
using HandPunchServiceManager.ViewModel;
using Moq;
using NLog;
using WinserviceLauncher;
using Xunit;

namespace HandPunch.Tests
{
    public class ManagerModelTests
    {
        [Fact]
        public void CryptoRoundTripsWithAFreshInstance()
        {
            // Each call uses a new Crypto instance, so the round trip must not depend on state
            // kept inside one object.
            string encrypted = new Crypto().EncryptString("2024-03-01 14:30| 25");

            Assert.NotEqual("2024-03-01 14:30| 25", encrypted);
            Assert.Equal("2024-03-01 14:30| 25", new Crypto().DecryptString(encrypted));
            // A null input is expected to come back as an empty string, not null.
            Assert.Equal("", new Crypto().DecryptString(new Crypto().EncryptString(null)));
        }

        [Fact]
        public void LicenseLimitReadsAndWritesTheStoredText()
        {
            var limit = new LicenseLimit("2024-03-01 14:30| 25");

            Assert.Equal(25, limit.Limit);
            Assert.Equal(new DateTime(2024, 3, 1, 14, 30, 0), limit.DateLimit);
            // The new date is written in the same layout the constructor parses, and the stored
            // limit of 25 is kept.
            Assert.Equal("2024-05-06 08:05| 25", limit.GetLastLoad_New(new DateTime(2024, 5, 6, 8, 5, 0)));
        }

        [Fact]
        public void LicenseLimitRejectsAnEmptyText()
        {
            // Assert.Throws matches the exact type, so whitespace-only text must raise a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => new LicenseLimit(" "));
        }

        [Fact]
        public void SevenDayRuleHoldsUntilEightDaysPastTheDate()
        {
            // With the load date eight days back the seven-day check still passes, and at nine
            // days it fails, so the rule allows one day beyond the seven.
            Assert.True(LoadedDaysAgo(8).CheckLicenseLimitToDate7days());
            Assert.False(LoadedDaysAgo(9).CheckLicenseLimitToDate7days());
        }

        [Fact]
        public void FourteenDayRuleHoldsUntilFifteenDaysPastTheDate()
        {
            // The same one-day margin applies here: fifteen days back passes and sixteen fails.
            Assert.True(LoadedDaysAgo(15).CheckLicenseLimitToDate14days());
            Assert.False(LoadedDaysAgo(16).CheckLicenseLimitToDate14days());
        }

        private static LicenseLimit LoadedDaysAgo(int days)
        {
            // The inner LicenseLimit(5) is used only to format text carrying the chosen date.
            // Parsing that text back gives an instance whose DateLimit is that date. The date
            // comes from DateTime.Now, so both checks measure against the current time.
            return new LicenseLimit(new LicenseLimit(5).GetLastLoad_New(DateTime.Now.AddDays(-days)));
        }

        [Fact]
        public void LocationValidatesNameAndProvinceLength()
        {
            // The indexer returns the error text for a property name, or an empty string when that
            // property is valid. Validate reports whether all of them pass.
            var location = new Location { LocationName = new string('a', 101), Province = new string('p', 51) };

            Assert.Equal("Invalid Location Name", location[nameof(Location.LocationName)]);
            Assert.Equal("Invalid Province", location[nameof(Location.Province)]);
            Assert.False(location.Validate());

            location.LocationName = "Depot";
            // A null province counts as valid, not as an over-length value.
            location.Province = null;
            Assert.Equal("", location[nameof(Location.LocationName)]);
            Assert.Equal("", location[nameof(Location.Province)]);
            Assert.True(location.Validate());
        }

        [Fact]
        public void CsvWriterQuotesCommasAndQuotesAndWritesNullEmpty()
        {
            var file = new CsvFile();
            file.Headers.AddRange(CsvWorker.HEADER.Split(','));
            var record = new CsvRecord();
            // The null field must come out empty. The comma forces quoting, and the embedded
            // quotes are doubled inside a quoted field.
            record.Fields.AddRange(new[] { "7", "Smith, John", "Admin \"A\"", null, "100", "1" });
            file.Records.Add(record);
            var stream = new MemoryStream();

            // The writer is disposed before the stream is read, so any buffered output is flushed.
            // MemoryStream.ToArray still works after the stream is closed.
            using (var writer = new CsvWriter())
                writer.WriteCsv(file, stream, Encoding.ASCII);

            Assert.Equal(CsvWorker.HEADER + "\r\n7,\"Smith, John\",\"Admin \"\"A\"\"\",,100,1\r\n",
                Encoding.ASCII.GetString(stream.ToArray()));
        }
    }

    public class ManagerDataServiceTests
    {
        [Fact]
        public void GuidColumnsThatDoNotParseGiveTheDefault()
        {
            var guid = Guid.NewGuid();

            // AsGuid parses a GUID string. Empty text gives Guid.Empty, and unparseable text gives
            // the supplied default instead of throwing.
            Assert.Equal(guid, guid.ToString().AsGuid());
            Assert.Equal(Guid.Empty, "".AsGuid());
            Assert.Equal(guid, "not a guid".AsGuid(guid));
        }

        [Fact]
        public void ErrorLogsAreListedCurrentFirstAndRead()
        {
            // A new folder per run means only the two files written here can be listed.
            string folder = ProgramRunner.TempFolder();
            File.WriteAllText(Path.Combine(folder, "HandPunchService.2024-01-02.log"), "old");
            File.WriteAllText(Path.Combine(folder, "HandPunchService.log"), "current");
            // This changes the process-wide settings object and is not restored afterwards.
            Settings.Default["PathErrorLog"] = folder;
            var service = new DataService();

            var names = service.GetNamesErrorLog();

            // Names are returned without the .log extension, with the current log ahead of the
            // dated one.
            Assert.Equal(new[] { "HandPunchService", "HandPunchService.2024-01-02" }, names);
            Assert.Equal("current", service.LoadCurrentErrorLog(names[0]));
        }

        [Fact]
        public void SavedConnectionStringIsReadBackByDataService()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");
            try
            {
                // SaveConnectionString is expected to keep the given data source but set its own
                // catalog and user. It also writes the result to connection.db beside the tests.
                string saved = new DatabaseInstaller("Data Source=db.example;User ID=sa;Password=secret").SaveConnectionString();

                Assert.Equal(saved, File.ReadAllText(path));
                Assert.Contains("Data Source=db.example", saved);
                Assert.Contains("Initial Catalog=HandPunchData", saved);
                Assert.Contains("User ID=HPDUser", saved);
                // DataService reads the same file and must return exactly the saved text.
                Assert.Equal(saved, new DataService().WriteConnectionString());
            }
            finally
            {
                // The file is deleted even when an assertion fails, so a later test or run starts
                // without it.
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// The screens' view models, run with a mocked data service; the messenger is shared, so they
    /// run one after another in this class.
    /// </summary>
    public class ManagerViewModelTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets fresh mocks and
        /// setups.
        /// </summary>
        private readonly Mock<IDataService> _Data = new Mock<IDataService>();
        private readonly Mock<IDialogService> _Dialog = new Mock<IDialogService>();
        private readonly Mock<ILauncher> _Launcher = new Mock<ILauncher>();

        private SettingsViewModel Settings()
        {
            // ReturnsAsync gives an already completed task, so the constructor's load finishes
            // before the test continues and the screen starts from these values.
            _Data.Setup(d => d.GetTotalSettingsAsync()).ReturnsAsync(new SettingsTab
            {
                DownloadInterval = TimeSpan.FromHours(1),
                SynchronizeTime = TimeSpan.FromHours(2),
                BackupTime = TimeSpan.FromHours(3),
                TotalBackups = 2
            });
            return new SettingsViewModel(_Data.Object, _Dialog.Object, null, new Mock<ILogger>().Object, _Launcher.Object);
        }

        [Fact]
        public void SettingsThatFailToLoadLeaveTheScreenUnchanged()
        {
            // The load task is already faulted, so the constructor's load fails immediately.
            _Data.Setup(d => d.GetTotalSettingsAsync()).Returns(Task.FromException<SettingsTab>(new Exception("down")));

            var settings = new SettingsViewModel(_Data.Object, _Dialog.Object, null, new Mock<ILogger>().Object, _Launcher.Object);

            // Cancel stays disabled because nothing was loaded and nothing was changed.
            Assert.False(settings.CancelCommand.CanExecute(null));
        }

        [Fact]
        public void SettingsThatFailToSaveCanStillBeCancelled()
        {
            var settings = Settings();
            // The save fails inside the update call, after the new interval has been set on the
            // screen.
            _Data.Setup(d => d.UpdateSettingsDownloadIntervalAsync(It.IsAny<TimeSpan>())).Returns(Task.FromException(new Exception("down")));
            _Launcher.Setup(l => l.GetStatus()).Returns(ServiceControllerStatus.Stopped);

            settings.DownloadInterval = TimeSpan.FromHours(4);
            settings.SaveCommand.Execute(null);
            // Cancel must still work after the failed save and put back the loaded one-hour value.
            settings.CancelCommand.Execute(null);

            Assert.Equal(TimeSpan.FromHours(1), settings.DownloadInterval);
        }

        [Fact]
        public void SettingsWithAnEmptyFieldAreNotSavedAndNoRestartIsOffered()
        {
            var settings = Settings();
            _Launcher.Setup(l => l.GetStatus()).Returns(ServiceControllerStatus.Running);

            // A null interval makes the form incomplete while the stubbed service reports Running.
            settings.DownloadInterval = null;
            settings.SaveCommand.Execute(null);

            // The warning must appear, and neither the restart confirmation nor any update call
            // may follow.
            _Dialog.Verify(d => d.ShowWarning(It.IsAny<string>(), MessagesApp.FillOutAllFieldsCorrectly));
            _Dialog.Verify(d => d.ShowConfirmation(It.IsAny<string>(), It.IsAny<string>()), Times.Never);
            _Data.Verify(d => d.UpdateSettingsDownloadIntervalAsync(It.IsAny<TimeSpan>()), Times.Never);
        }

        [Fact]
        public void SitesSentToTheOtherTabsAreCopies()
        {
            _Data.Setup(d => d.GetLocationsAsync()).ReturnsAsync(new List<Location> { new Location { LocationID = 1, LocationName = "Depot" } });
            var sent = new List<Location>();
            var recipient = new object();
            // The handler is registered on the shared default messenger under the token the
            // locations screen uses for the other tabs.
            Messenger.Default.Register<IEnumerable<Location>>(recipient, MessagesToken.SendLocationsToTabControl, l => sent.AddRange(l));

            var locations = new LocationsViewModel(_Data.Object, _Dialog.Object, new Mock<ILogger>().Object);
            // Unregistering stops this handler from collecting messages sent by later tests on the
            // same process-wide messenger.
            Messenger.Default.Unregister(recipient);

            Assert.Equal("Depot", sent.Single().LocationName);
            // The object sent must be a separate instance from the one the screen keeps in its own
            // list.
            Assert.NotSame(locations.Locations.Single(), sent.Single());
        }

        [Fact]
        public void SiteAddedAfterAFailedLoadIsListed()
        {
            // Loading fails, so the list starts empty, yet the screen must still handle messages.
            _Data.Setup(d => d.GetLocationsAsync()).Returns(Task.FromException<List<Location>>(new Exception("down")));
            var locations = new LocationsViewModel(_Data.Object, _Dialog.Object, new Mock<ILogger>().Object);

            // A location sent with the AddLocation token is appended to the screen's list.
            Messenger.Default.Send(new Location { LocationID = 5, LocationName = "Yard" }, MessagesToken.AddLocation);

            Assert.Equal("Yard", locations.Locations.Single().LocationName);
        }
    }
}
