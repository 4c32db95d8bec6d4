using System;
using System.Diagnostics;
using System.IO;

namespace HandPunch.Tests
{
    /// <summary>
    /// Runs one of the console programs as users do (under Mono on Linux) and gives back its exit code
    /// and output. The programs lie beside the tests, as they lie together in bin/.
    /// </summary>
    internal static class ProgramRunner
    {
        public static readonly string ServicesFolder = CreateServicesFolder();

        public static string Exe(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
        }

        public static string RepositoryFolder()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "HandPunch.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        public static string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "handpunch-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Installs a service in the Service Control Manager stand-in's folder.</summary>
        public static string InstallService(string status)
        {
            var name = "Test" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(ServicesFolder, name), status);
            return name;
        }

        public static string ServiceStatus(string name)
        {
            return File.ReadAllText(Path.Combine(ServicesFolder, name)).Trim();
        }

        public static Tuple<int, string> Run(string exe, string arguments, string user = null)
        {
            bool onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var info = new ProcessStartInfo
            {
                FileName = onWindows ? exe : (user == null ? "mono" : "runuser"),
                Arguments = onWindows ? arguments
                    : (user == null ? "" : "-u " + user + " -- mono ") + "\"" + exe + "\" " + arguments,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["HANDPUNCH_SERVICES_DIR"] = ServicesFolder;
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Unix keeps only the low byte of an exit code: -1 arrives as 255.
                int exitCode = !onWindows && process.ExitCode > 127 ? process.ExitCode - 256 : process.ExitCode;
                return Tuple.Create(exitCode, output.Trim());
            }
        }

        private static string CreateServicesFolder()
        {
            var folder = TempFolder();
            Environment.SetEnvironmentVariable("HANDPUNCH_SERVICES_DIR", folder);
            return folder;
        }
    }
}
