// Stand-in for the Windows service manager's ServiceController, which Mono lacks. A service is
// Running while mono-service runs it with the lock file /tmp/<ServiceName>.lock naming a live
// process; else it is Stopped, and GetServices leaves it out.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private const int SIGTERM = 15;

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get { return ProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles("/tmp", "*.lock")
                .Select(f => new ServiceController(Path.GetFileNameWithoutExtension(f)))
                .Where(s => s.Status == ServiceControllerStatus.Running).ToArray();
        }

        public void Stop()
        {
            int pid = ProcessId();
            if (pid > 0)
                kill(pid, SIGTERM);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.Now;
            while (Status != desiredStatus)
            {
                if (timeout != TimeSpan.MaxValue && DateTime.Now - start > timeout)
                    throw new System.ServiceProcess.TimeoutException("Service " + ServiceName + " did not reach " + desiredStatus);
                Thread.Sleep(100);
            }
        }

        public void Start()
        {
            // Unlike the .NET ServiceController, which asks the service manager to start the
            // service, this stub always throws.
            throw new InvalidOperationException("Only mono-service starts " + ServiceName);
        }

        public void ExecuteCommand(int command)
        {
            // This stub always throws, whereas the .NET class passes the custom command on to the
            // running service.
            throw new InvalidOperationException("mono-service takes no custom command");
        }

        public void Close()
        {
        }

        // The live process that the service's lock file names, or 0.
        private int ProcessId()
        {
            int pid;
            string lockFile = "/tmp/" + ServiceName + ".lock";
            if (File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid))
                return pid;
            return 0;
        }
    }
}
