/*
 * Controls one named Windows service by starting, stopping or restarting it on a thread-pool task,
 * then polling its status until it reaches the target state or the timeout runs out. Each public
 * async method rejects overlapping calls through a busy flag and clamps the timeout before running
 * a private synchronous worker. Workers first confirm the service exists and return early if it is
 * already in the target state. With administrator rights they call the ServiceController directly;
 * otherwise they launch a helper console executable from the application folder and require exit
 * code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace WinserviceLauncher
{
    public class Launcher : ILauncher
    {
        #region Variables

        private readonly ServiceController _ServiceController;
        /// <summary>
        /// Set while a public operation is pending; each public method checks it first and throws
        /// if an earlier call has not finished.
        /// </summary>
        private bool _IsBusy;

        #endregion

        #region Constructors

        public Launcher(string serviceName)
        {
            if (String.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("Do not defined the service name.");
            }

            _ServiceController = new ServiceController(serviceName);
        }

        #endregion

        #region Methods

        public async Task StartAsync(int timeoutSeconds = 5)
        {
            if (_IsBusy)
            {
                throw new InvalidOperationException("Launcher is Busy!");
            }

            try
            {
                _IsBusy = true;

                // Clamps the timeout to 5 to 30 seconds before the worker runs; the finally block
                // clears the busy flag even when the worker throws.
                timeoutSeconds = AllowedTimeout(timeoutSeconds);
                await Task.Factory.StartNew(() => { Start(timeoutSeconds); });
            }
            finally
            {
                _IsBusy = false;
            }
        }

        public async Task StopAsync(int timeoutSeconds = 5)
        {
            if (_IsBusy)
            {
                throw new InvalidOperationException("Launcher is Busy!");
            }

            try
            {
                _IsBusy = true;

                timeoutSeconds = AllowedTimeout(timeoutSeconds);
                await Task.Factory.StartNew(() => { Stop(timeoutSeconds); });
            }
            finally
            {
                _IsBusy = false;
            }
        }

        public async Task RestartAsync(int timeoutSeconds = 5)
        {
            if (_IsBusy)
            {
                throw new InvalidOperationException("Launcher is Busy!");
            }

            try
            {
                _IsBusy = true;

                timeoutSeconds = AllowedTimeout(timeoutSeconds);
                await Task.Factory.StartNew(() => { Restart(timeoutSeconds); });
            }
            finally
            {
                _IsBusy = false;
            }
        }

        public ServiceControllerStatus GetStatus()
        {
            _ServiceController.Refresh();
            return _ServiceController.Status;
        }

        private void Start(int timeoutSeconds)
        {
            // Throws if the service is missing, and returns without waiting when the service is
            // already running.
            if (IsAlreadyIn(ServiceControllerStatus.Running))
            {
                return;
            }

            // The non-admin path passes the helper a fixed 5-second timeout, while the wait below
            // uses the caller's clamped timeout.
            if (IsInAdminRole())
            {
                //Run in admin mode.
                _ServiceController.Start();
            }
            else
            {
                //Run in normal mode.
                RunConsole("start", 5);
            }

            //Aguarda até o processo ser determinado por concluído.
            WaitingForEnd(timeoutSeconds, ServiceControllerStatus.Running);
        }

        private bool IsAlreadyIn(ServiceControllerStatus status)
        {
            // The existence check throws a general Exception naming the service, so every worker
            // fails before acting on an absent service.
            if (!ServiceExists())
            {
                throw new Exception(String.Format("Service \"{0}\" not found!", _ServiceController.ServiceName));
            }

            // Refresh is needed because ServiceController caches Status; without it, a stale value
            // read earlier would be compared.
            _ServiceController.Refresh();

            return _ServiceController.Status == status;
        }

        private void WaitingForEnd(int timeoutSeconds, ServiceControllerStatus status)
        {
            // Polls every 500 ms, twice per second of timeout, so 10 seconds gives 20 polls; on
            // timeout it simply returns, and callers are not told the target state was missed.
            for (int i = 0; i < timeoutSeconds * 2; i++)
            {
                Thread.Sleep(500);
                _ServiceController.Refresh();

                if (_ServiceController.Status == status)
                {
                    break;
                }
            }
        }

        private void RunConsole(string command, int timeoutSeconds = 5)
        {
            // The helper executable must sit beside this assembly; it receives the command, the
            // quoted service name with inner quotes escaped, and the timeout, e.g. start
            // "MyService" 5.
            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinserviceLauncherConsole.exe");

            using var process = new Process()
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = String.Format("{0} \"{1}\" {2}",
                        command, _ServiceController.ServiceName.Replace("\"", "\\\""), timeoutSeconds),
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
            // First waits up to twice the timeout in milliseconds (5 gives 10000 ms); the loop
            // then allows up to 70 more half-second checks, about 35 seconds, before the exit code
            // is read.
            process.WaitForExit(timeoutSeconds * 2000);

            for (int i = 0; i < 70; i++)
            {
                if (process.HasExited)
                {
                    break;
                }
                Thread.Sleep(500);
            }

            // Only exit code 1 counts as success; any other code, including 0, throws.
            if (process.ExitCode != 0x1)
            {
                throw new InvalidOperationException("Operation failed!");
            }
        }

        private void Stop(int timeoutSeconds)
        {
            if (IsAlreadyIn(ServiceControllerStatus.Stopped))
            {
                return;
            }

            if (IsInAdminRole())
            {
                //Run in admin mode.
                _ServiceController.Stop();
            }
            else
            {
                //Run in normal mode.
                RunConsole("stop", 5);
            }

            //Aguarda até o processo ser determinado por concluído.
            WaitingForEnd(timeoutSeconds, ServiceControllerStatus.Stopped);
        }

        private void Restart(int timeoutSeconds)
        {
            // A stopped service is simply started, and Start does its own wait, which is why this
            // branch returns early.
            if (IsAlreadyIn(ServiceControllerStatus.Stopped))
            {
                Start(timeoutSeconds);
                return;
            }

            if (IsInAdminRole())
            {
                // Stop blocks until the service is Stopped or the timeout expires; Start is then
                // called directly, skipping the existence and already-running checks.
                Stop(timeoutSeconds);
                _ServiceController.Start();
            }
            else
            {
                // The helper performs the whole restart and receives the caller's clamped timeout,
                // unlike the start and stop paths.
                RunConsole("restart", timeoutSeconds);
            }

            // Both branches end by waiting for Running with the same timeout.
            WaitingForEnd(timeoutSeconds, ServiceControllerStatus.Running);
        }

        private bool ServiceExists()
        {
            try
            {
                // Only services of type Win32OwnProcess count as existing; any exception while
                // reading the property, such as for an unknown name, yields false.
                return _ServiceController.ServiceType == ServiceType.Win32OwnProcess;
            }
            catch
            {
                return false;
            }
        }

        private bool IsInAdminRole()
        {
            // Checks whether the current process identity belongs to the built-in Administrators
            // role.
            var currentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private int AllowedTimeout(int timeoutSeconds)
        {
            // Clamp examples: 2 becomes 5, 45 becomes 30, and 12 stays 12.
            if (timeoutSeconds < 5)
            {
                return 5;
            }
            else if (timeoutSeconds > 30)
            {
                return 30;
            }
            else
            {
                return timeoutSeconds;
            }
        }

        #endregion
    }
}
