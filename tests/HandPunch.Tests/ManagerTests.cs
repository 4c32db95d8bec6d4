using System;
using System.IO;
using System.Linq;
using System.Text;
using HandPunchServiceManager.CSV;
using HandPunchServiceManager.Data;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Properties;
using HandPunchServiceManager.Protector;
using HandPunchServiceManager.Services;
using Xunit;

namespace HandPunch.Tests
{
    public class ManagerModelTests
    {
        [Fact]
        public void CryptoRoundTripsWithAFreshInstance()
        {
            string encrypted = new Crypto().EncryptString("2024-03-01 14:30| 25");

            Assert.NotEqual("2024-03-01 14:30| 25", encrypted);
            Assert.Equal("2024-03-01 14:30| 25", new Crypto().DecryptString(encrypted));
            Assert.Equal("", new Crypto().DecryptString(new Crypto().EncryptString(null)));
        }

        [Fact]
        public void LicenseLimitReadsAndWritesTheStoredText()
        {
            var limit = new LicenseLimit("2024-03-01 14:30| 25");

            Assert.Equal(25, limit.Limit);
            Assert.Equal(new DateTime(2024, 3, 1, 14, 30, 0), limit.DateLimit);
            Assert.Equal("2024-05-06 08:05| 25", limit.GetLastLoad_New(new DateTime(2024, 5, 6, 8, 5, 0)));
        }

        [Fact]
        public void LicenseLimitRejectsAnEmptyText()
        {
            Assert.Throws<Exception>(() => new LicenseLimit(" "));
        }

        [Fact]
        public void SevenDayRuleHoldsUntilEightDaysPastTheDate()
        {
            Assert.True(LoadedDaysAgo(8).CheckLicenseLimitToDate7days());
            Assert.False(LoadedDaysAgo(9).CheckLicenseLimitToDate7days());
        }

        [Fact]
        public void FourteenDayRuleHoldsUntilFifteenDaysPastTheDate()
        {
            Assert.True(LoadedDaysAgo(15).CheckLicenseLimitToDate14days());
            Assert.False(LoadedDaysAgo(16).CheckLicenseLimitToDate14days());
        }

        private static LicenseLimit LoadedDaysAgo(int days)
        {
            return new LicenseLimit(new LicenseLimit(5).GetLastLoad_New(DateTime.Now.AddDays(-days)));
        }

        [Fact]
        public void LocationValidatesNameAndProvinceLength()
        {
            var location = new Location { LocationName = new string('a', 101), Province = new string('p', 51) };

            Assert.Equal("Invalid Location Name", location[nameof(Location.LocationName)]);
            Assert.Equal("Invalid Province", location[nameof(Location.Province)]);
            Assert.False(location.Validate());

            location.LocationName = "Depot";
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
            record.Fields.AddRange(new[] { "7", "Smith, John", "Admin \"A\"", null, "100", "1" });
            file.Records.Add(record);
            var stream = new MemoryStream();

            using (var writer = new CsvWriter())
                writer.WriteCsv(file, stream, Encoding.ASCII);

            Assert.Equal(CsvWorker.HEADER + "\r\n7,\"Smith, John\",\"Admin \"\"A\"\"\",,100,1\r\n",
                Encoding.ASCII.GetString(stream.ToArray()));
        }
    }

    public class ManagerDataServiceTests
    {
        [Fact]
        public void ErrorLogsAreListedCurrentFirstAndRead()
        {
            string folder = ProgramRunner.TempFolder();
            File.WriteAllText(Path.Combine(folder, "HandPunchService.2024-01-02.log"), "old");
            File.WriteAllText(Path.Combine(folder, "HandPunchService.log"), "current");
            Settings.Default["PathErrorLog"] = folder;
            var service = new DataService();

            var names = service.GetNamesErrorLog();

            Assert.Equal(new[] { "HandPunchService", "HandPunchService.2024-01-02" }, names);
            Assert.Equal("current", service.LoadCurrentErrorLog(names[0]));
        }

        [Fact]
        public void SavedConnectionStringIsReadBackByDataService()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");
            try
            {
                string saved = new DatabaseInstaller("Data Source=db.example;User ID=sa;Password=secret").SaveConnectionString();

                Assert.Equal(saved, File.ReadAllText(path));
                Assert.Contains("Data Source=db.example", saved);
                Assert.Contains("Initial Catalog=HandPunchData", saved);
                Assert.Contains("User ID=HPDUser", saved);
                Assert.Equal(saved, new DataService().WriteConnectionString());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
