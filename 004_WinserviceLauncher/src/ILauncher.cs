/*
 * Defines asynchronous start, stop and restart operations for a Windows service, plus a
 * synchronous status query.
 */
using System.ServiceProcess;
using System.Threading.Tasks;

namespace WinserviceLauncher
{
    public interface ILauncher
    {
        Task StartAsync(int timeoutSeconds = 5);
        Task StopAsync(int timeoutSeconds = 5);
        Task RestartAsync(int timeoutSeconds = 5);

        ServiceControllerStatus GetStatus();
    }
}
