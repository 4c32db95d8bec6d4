/*
 * Runs the ConnectionStringSaver and UpdateConfigFile programs as separate processes through
 * ProgramRunner, and checks their exit codes (Item1), printed output (Item2) and the files they
 * leave. The saver tests cover a verbatim write, a single argument and a write into a folder that
 * does not exist. The UpdateConfigFile tests put a copy of the exe beside a new config and an
 * optional .old config. They then check which settings get old values carried over, whether the
 * config is rewritten at all, and when /d deletes the .old file.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HandPunch.Tests
{
    public class ConnectionStringSaverTests
    {
        [Fact]
        public void WritesTheTextToTheFile()
        {
            var file = Path.Combine(ProgramRunner.TempFolder(), "connection.db");

            // Both arguments are quoted: the temp path may contain spaces, and the connection
            // string does, so each must reach the program as one argument.
            var result = ProgramRunner.Run(ProgramRunner.Exe("ConnectionStringSaver"),
                "\"" + file + "\" \"Data Source=.;Initial Catalog=HandPunchData\"");

            Assert.Equal(0, result.Item1);
            // The file is compared exactly, so the program must write the text with no newline or
            // other framing.
            Assert.Equal("Data Source=.;Initial Catalog=HandPunchData", File.ReadAllText(file));
        }

        [Fact]
        public void FewerThanTwoArgumentsReturnMinusTwoSilently()
        {
            // A single argument must give -2 and print nothing.
            var result = ProgramRunner.Run(ProgramRunner.Exe("ConnectionStringSaver"), "only-a-file.txt");

            Assert.Equal(-2, result.Item1);
            Assert.Equal("", result.Item2);
        }

        [Fact]
        public void FailedWritePrintsTheMessageAndReturnsMinusOne()
        {
            // The "missing" subfolder is not created under the fresh temp folder, so the write
            // fails.
            var file = Path.Combine(ProgramRunner.TempFolder(), "missing", "connection.db");

            var result = ProgramRunner.Run(ProgramRunner.Exe("ConnectionStringSaver"), "\"" + file + "\" text");

            Assert.Equal(-1, result.Item1);
            // Only some printed message is required, not its wording.
            Assert.NotEqual("", result.Item2);
        }
    }

    public class UpdateConfigFileTests
    {
        /// <summary>
        /// {0} fills PathErrorLog, a carried-over setting, and {1} fills FullVersion, which is not
        /// carried over.
        /// </summary>
        private const string Settings =
            "<configuration><applicationSettings><HandPunchServiceManager.Properties.Settings>" +
            "<setting name=\"PathErrorLog\" serializeAs=\"String\"><value>{0}</value></setting>" +
            "<setting name=\"FullVersion\" serializeAs=\"String\"><value>{1}</value></setting>" +
            "</HandPunchServiceManager.Properties.Settings></applicationSettings></configuration>";

        /// <summary>
        /// The exe is copied beside the configs and run from there. The new config is named after
        /// the program argument, and the old one adds ".old". A null oldConfig leaves no .old file.
        /// </summary>
        private static string Prepare(string newConfig, string oldConfig)
        {
            var folder = ProgramRunner.TempFolder();
            File.Copy(ProgramRunner.Exe("UpdateConfigFile"), Path.Combine(folder, "UpdateConfigFile.exe"));
            File.WriteAllText(Path.Combine(folder, "HandPunchServiceManager.exe.config"), newConfig);
            if (oldConfig != null)
            {
                File.WriteAllText(Path.Combine(folder, "HandPunchServiceManager.exe.config.old"), oldConfig);
            }
            return folder;
        }

        [Fact]
        public void ListedSettingsOfTheManagersConfigAreCarriedOverAndOthersAreLeftAlone()
        {
            // The manager's real App.config is used, so this test follows whatever settings that
            // file declares.
            var config = File.ReadAllText(Path.Combine(ProgramRunner.RepositoryFolder(),
                "002_HandPunchServiceManager", "src", "App.config"));
            // The settings UpdateConfigFile carries over for the manager; FullVersion is not one.
            var listed = new[] { "PathErrorLog", "StartStopTimeout", "logDir", "LogFileClient", "*" };
            var old = XDocument.Parse(config);
            // Elements without a name attribute give null, which matches nothing. FullVersion is
            // marked too, to prove that an unlisted setting does not receive its old value.
            foreach (var element in old.Descendants())
            {
                var name = (string)element.Attribute("name");
                if (listed.Contains(name) || name == "FullVersion")
                {
                    element.SetAttributeValue("old", "1");
                }
            }
            // The new config is the unmarked App.config, and the .old config is the marked copy.
            var folder = Prepare(config, old.ToString());

            ProgramRunner.Run(Path.Combine(folder, "UpdateConfigFile.exe"), "HandPunchServiceManager");

            var updated = XDocument.Load(Path.Combine(folder, "HandPunchServiceManager.exe.config"));
            foreach (var element in updated.Descendants())
            {
                // A listed setting must come out with old="1", so its value was taken from the
                // .old file. Every other element, FullVersion included, must have no such
                // attribute.
                if (listed.Contains((string)element.Attribute("name")))
                {
                    Assert.Equal("1", (string)element.Attribute("old"));
                }
                else
                {
                    Assert.Null(element.Attribute("old"));
                }
            }
            // Without /d the .old file is kept.
            Assert.True(File.Exists(Path.Combine(folder, "HandPunchServiceManager.exe.config.old")));
        }

        [Fact]
        public void NothingIsWrittenWhenNothingDiffersAndSlashDDeletesTheOldFile()
        {
            var config = string.Format(Settings, @"C:\Logs", "True");
            // Only FullVersion differs (True against False). It is not carried over, so nothing
            // changes.
            var folder = Prepare(config, string.Format(Settings, @"C:\Logs", "False"));

            ProgramRunner.Run(Path.Combine(folder, "UpdateConfigFile.exe"), "HandPunchServiceManager /d");

            // The text must stay byte-identical, which means the file is not rewritten when no
            // carried-over setting differs.
            Assert.Equal(config, File.ReadAllText(Path.Combine(folder, "HandPunchServiceManager.exe.config")));
            Assert.False(File.Exists(Path.Combine(folder, "HandPunchServiceManager.exe.config.old")));
        }

        [Fact]
        public void NothingHappensWithoutTheOldFile()
        {
            var config = string.Format(Settings, @"C:\Logs", "True");
            var folder = Prepare(config, null);

            // With no .old file, even /d gives no output and leaves the config untouched.
            var result = ProgramRunner.Run(Path.Combine(folder, "UpdateConfigFile.exe"), "HandPunchServiceManager /d");

            Assert.Equal("", result.Item2);
            Assert.Equal(config, File.ReadAllText(Path.Combine(folder, "HandPunchServiceManager.exe.config")));
        }
    }
}
