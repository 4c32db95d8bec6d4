// Stand-in for the Windows Service Control Manager: a plain replacement of the few members of
// System.ServiceProcess that the launcher programs call, for machines that have no such manager.
// An installed service is one state file, named after the service, in the folder that the
// environment variable HANDPUNCH_SERVICES_DIR names (default: services/ under the temp folder);
// the file holds the service's status, e.g. "Stopped".
using System;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    [Flags]
    public enum ServiceType
    {
        KernelDriver = 1,
        FileSystemDriver = 2,
        Adapter = 4,
        RecognizerDriver = 8,
        Win32OwnProcess = 16,
        Win32ShareProcess = 32,
        InteractiveProcess = 256
    }

    public class ServiceController
    {
        private ServiceControllerStatus? _Status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceType ServiceType
        {
            get
            {
                StateFile();
                return ServiceType.Win32OwnProcess;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (_Status == null)
                {
                    var text = File.ReadAllText(StateFile()).Trim();
                    _Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), text, true);
                }
                return _Status.Value;
            }
        }

        public void Refresh()
        {
            _Status = null;
        }

        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Stopped);
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            File.WriteAllText(StateFile(), status.ToString());
            _Status = null;
        }

        private string StateFile()
        {
            var folder = Environment.GetEnvironmentVariable("HANDPUNCH_SERVICES_DIR");
            if (String.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "services");
            }

            var file = Path.Combine(folder, ServiceName);
            if (!File.Exists(file))
            {
                throw new InvalidOperationException(
                    String.Format("Service {0} was not found on computer '.'.", ServiceName));
            }
            return file;
        }
    }
}
