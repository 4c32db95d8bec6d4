/*
 * Starts, stops or restarts a Windows service named on the command line, with the action in the
 * first argument and the service name in the second. Restart takes an optional third argument, a
 * wait in seconds. The exit code is 0 for fewer than two arguments or an unknown action, 1 once
 * the requests are sent, and -1 after an exception.
 */
using System;
using System.ServiceProcess;

namespace WinserviceLauncherConsole
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                return 0;
            }
            try
            {
                string servicename = args[1];
                // The action is lowercased so "Start" or "STOP" also match; the service name is
                // passed on as given.
                string action = args[0].ToLower();
                switch (action)
                {
                    case "start":
                        {
                            ServiceController service = new ServiceController(servicename);
                            // Start and Stop send the request and return without waiting for the
                            // service to reach the new state.
                            service.Start();
                            break;
                        }
                    case "stop":
                        {
                            ServiceController service = new ServiceController(servicename);
                            service.Stop();
                            break;
                        }
                    case "restart":
                        {
                            int timeoutSeconds = 5;
                            if (args.Length > 2)
                            {
                                // TryParse sets timeoutSeconds to 0 on failure, so the default of
                                // 5 is restored here.
                                if (!int.TryParse(args[2], out timeoutSeconds))
                                {
                                    timeoutSeconds = 5;
                                }
                            }
                            ServiceController service = new ServiceController(servicename);
                            service.Stop();
                            // Polls every 500 ms for up to timeoutSeconds, e.g. timeoutSeconds 5 gives
                            // 10 polls, about 5 s; zero or negative skips waiting. Start is
                            // attempted even if the service never reached Stopped.
                            for (int i = 0; i<timeoutSeconds*2; i++)
                            {
                                System.Threading.Thread.Sleep(500);
                                service.Refresh();
                                if (service.Status == ServiceControllerStatus.Stopped)
                                {
                                    break;
                                }
                            }

                            service = new ServiceController(servicename);
                            service.Start();
                            break;
                        }
                    default: return 0;
                }
                // Success means the requests were sent, not that the service reached the requested
                // state.
                return 1;
            }
            catch (Exception ex)
            {
                // Any exception during lookup or control is reported only by its message.
                Console.WriteLine(ex.Message);
                return -1;
            }
        }
    }
}
