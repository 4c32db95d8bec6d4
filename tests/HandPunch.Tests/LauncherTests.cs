/*
 * Tests the WinserviceLauncherConsole program and the Launcher class against services that
 * ProgramRunner.InstallService creates with a given initial status and ProgramRunner.ServiceStatus
 * reads back. A service's status is also readable as the text of the file at ServicesFolder/name,
 * which the restart test polls while the launcher works. The remaining tests cover an unknown
 * service, a second call while one runs, and a run as an unprivileged user on a non-Windows host.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using WinserviceLauncher;
using Xunit;

namespace HandPunch.Tests
{
    public class WinserviceLauncherConsoleTests
    {
        [Fact]
        public void StartStopAndRestartReachTheWantedStatus()
        {
            var exe = ProgramRunner.Exe("WinserviceLauncherConsole");
            var name = ProgramRunner.InstallService("Stopped");

            // Success is exit code 1. "STOP" in capitals must work, so the action is matched
            // without regard to case.
            Assert.Equal(1, ProgramRunner.Run(exe, "start " + name).Item1);
            Assert.Equal("Running", ProgramRunner.ServiceStatus(name));
            Assert.Equal(1, ProgramRunner.Run(exe, "STOP " + name).Item1);
            Assert.Equal("Stopped", ProgramRunner.ServiceStatus(name));
            // The optional third argument passes a timeout of 1 second.
            Assert.Equal(1, ProgramRunner.Run(exe, "restart " + name + " 1").Item1);
            Assert.Equal("Running", ProgramRunner.ServiceStatus(name));
        }

        [Fact]
        public void UnknownActionOrTooFewArgumentsReturnZero()
        {
            var exe = ProgramRunner.Exe("WinserviceLauncherConsole");

            // An unknown action and a missing name both give 0 here, whereas the example program
            // returns 1 for an unknown action.
            Assert.Equal(0, ProgramRunner.Run(exe, "pause " + ProgramRunner.InstallService("Running")).Item1);
            Assert.Equal(0, ProgramRunner.Run(exe, "start").Item1);
        }

        [Fact]
        public void UnknownServicePrintsTheMessageAndReturnsMinusOne()
        {
            var result = ProgramRunner.Run(ProgramRunner.Exe("WinserviceLauncherConsole"), "start NoSuchService");

            Assert.Equal(-1, result.Item1);
            // The message must name the missing service, with exit code -1.
            Assert.Contains("NoSuchService", result.Item2);
        }
    }

    public class LauncherTests
    {
        [Fact]
        public async Task StartStopAndRestartLeaveTheServiceInTheWantedStatus()
        {
            var launcher = new Launcher(ProgramRunner.InstallService("Stopped"));

            // The launcher's default timeouts are used throughout.
            await launcher.StartAsync();
            Assert.Equal(ServiceControllerStatus.Running, launcher.GetStatus());
            await launcher.StopAsync();
            Assert.Equal(ServiceControllerStatus.Stopped, launcher.GetStatus());
            await launcher.RestartAsync();
            Assert.Equal(ServiceControllerStatus.Running, launcher.GetStatus());
        }

        [Fact]
        public async Task RestartOfAStoppedServiceStartsItWithoutStoppingItAgain()
        {
            var name = ProgramRunner.InstallService("Stopped");
            var path = Path.Combine(ProgramRunner.ServicesFolder, name);
            // seen collects each status read, adding it only when it differs from the last one
            // added. For example, reads of Stopped, Stopped, Running give "StoppedRunning".
            var seen = "";

            var restart = new Launcher(name).RestartAsync();
            while (!restart.IsCompleted)
            {
                // Read as the launcher writes, sharing the file so that its writes never fail.
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    var status = reader.ReadToEnd().Trim();
                    // An empty read, as when the file is caught between truncation and the new
                    // text, is skipped.
                    if (status.Length > 0 && !seen.EndsWith(status))
                        seen += status;
                }
                // Polling every 50 ms can miss a very brief status, so this test can only show
                // that stopping did not last long enough to be seen.
                await Task.Delay(50);
            }
            await restart;

            // Stopping the service first would have shown Running before Stopped.
            Assert.DoesNotContain("RunningStopped", seen);
            Assert.Equal("Running", ProgramRunner.ServiceStatus(name));
        }

        [Fact]
        public async Task MissingServiceIsNotFound()
        {
            // ThrowsAsync requires the exact type, so the launcher must throw a plain Exception,
            // not a subclass, with exactly this message.
            var error = await Assert.ThrowsAsync<Exception>(() => new Launcher("NoSuchService").StartAsync());

            Assert.Equal("Service \"NoSuchService\" not found!", error.Message);
        }

        [Fact]
        public async Task SecondCallWhileTheFirstRunsIsRefused()
        {
            var launcher = new Launcher(ProgramRunner.InstallService("Stopped"));

            // The first call is not awaited, so the second finds it running. The first is awaited
            // afterwards so the service settles before the test ends.
            var first = launcher.StartAsync();
            // The exact type InvalidOperationException is required.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => launcher.StopAsync());
            await first;

            Assert.Equal("Launcher is Busy!", error.Message);
        }

        [Fact]
        public void WithoutAdministratorRightsTheConsoleProgramDoesTheWork()
        {
            // This test does work only on a non-Windows host run as root; elsewhere it returns at
            // once and passes.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.UserName != "root")
            {
                return;
            }
            var name = ProgramRunner.InstallService("Stopped");
            // chmod 666 lets the unprivileged user read and write the state file.
            System.Diagnostics.Process.Start("chmod", "666 \"" + Path.Combine(ProgramRunner.ServicesFolder, name) + "\"").WaitForExit();

            // The programs are copied to a folder that the other user can read, as an install would be.
            var folder = ProgramRunner.TempFolder();
            // WinserviceLauncherConsole.exe is copied alongside the example, since the test
            // expects it to be used when the user lacks rights.
            foreach (var file in new[] { "WinserviceLauncherExample.exe", "WinserviceLauncher.dll",
                "WinserviceLauncherConsole.exe", "System.ServiceProcess.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file),
                    Path.Combine(folder, file));
            }

            // The third argument runs the example as the user "nobody". Its output must be just
            // the status it prints.
            var result = ProgramRunner.Run(Path.Combine(folder, "WinserviceLauncherExample.exe"), "start " + name, "nobody");

            Assert.Equal("Running", result.Item2);
            Assert.Equal("Running", ProgramRunner.ServiceStatus(name));
        }
    }
}
