/*
 * Command-line example of the launcher library. It takes an action, a service name and an optional
 * timeout in seconds, and blocks on the matching async call. It then prints the service's status,
 * or the innermost error message.
 */
using System;
using WinserviceLauncher;

namespace WinserviceLauncherExample
{
    /// <summary>
    /// Example of the launcher library: WinserviceLauncherExample start|stop|restart|status NAME [seconds].
    /// Prints the service status afterwards, or the message of the error.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: WinserviceLauncherExample start|stop|restart|status NAME [seconds]");
                // Fewer than two arguments print the usage and give exit code 0, the same code as
                // no error.
                return 0;
            }

            try
            {
                ILauncher launcher = new Launcher(args[1]);
                // The timeout defaults to 5 seconds. A non-numeric third argument makes int.Parse
                // throw, which ends in the catch with -1.
                int timeout = args.Length > 2 ? int.Parse(args[2]) : 5;
                // An action other than the three, such as "status", matches no case and only
                // prints the status, still returning 1.
                switch (args[0].ToLower())
                {
                    case "start": launcher.StartAsync(timeout).Wait(); break;
                    case "stop": launcher.StopAsync(timeout).Wait(); break;
                    case "restart": launcher.RestartAsync(timeout).Wait(); break;
                }
                Console.WriteLine(launcher.GetStatus());
                return 1;
            }
            catch (Exception ex)
            {
                // Wait() wraps failures in an AggregateException, so GetBaseException reaches the
                // launcher's own message.
                Console.WriteLine(ex.GetBaseException().Message);
                return -1;
            }
        }
    }
}
