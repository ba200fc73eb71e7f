// Stand-in for the Windows service manager, built instead of the framework's System.ServiceProcess
// off Windows. The installed services and their states come from the SERVICES environment
// variable, e.g. "APCS=Running;Other=Stopped"; a name not listed is not installed. Stop sets the
// service Stopped for this process only.
namespace System.ServiceProcess
{
    using System.Collections.Generic;
    using System.Linq;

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

    public class ServiceController : ComponentModel.Component
    {
        private static readonly HashSet<string> stopped = new HashSet<string>();
        private ServiceControllerStatus? status;

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            this.ServiceName = name;
        }

        public string ServiceName { get; set; }

        /// <summary>
        /// Throws InvalidOperationException when the service is not installed.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (this.status == null)
                {
                    this.Refresh();
                }
                if (this.status == null)
                {
                    throw new InvalidOperationException("Service " + this.ServiceName + " was not found on computer '.'.");
                }
                return this.status.Value;
            }
        }

        public static ServiceController[] GetServices()
        {
            return Installed().Keys.Select(name => new ServiceController(name)).ToArray();
        }

        public void Refresh()
        {
            ServiceControllerStatus current;
            this.status = Installed().TryGetValue(this.ServiceName ?? "", out current) ? current : (ServiceControllerStatus?)null;
        }

        public void Stop()
        {
            if (this.Status != ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("Cannot stop service " + this.ServiceName + ".");
            }
            lock (stopped)
            {
                stopped.Add(this.ServiceName);
            }
            // The status changes here at once. The framework's Stop instead stops the dependent
            // services first, then only sends a stop request, and leaves Status unchanged until
            // Refresh, so callers there use WaitForStatus.
            this.status = ServiceControllerStatus.Stopped;
        }

        private static Dictionary<string, ServiceControllerStatus> Installed()
        {
            Dictionary<string, ServiceControllerStatus> services = new Dictionary<string, ServiceControllerStatus>();
            foreach (string entry in (Environment.GetEnvironmentVariable("SERVICES") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('=');
                services[parts[0].Trim()] = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), parts.Length > 1 ? parts[1].Trim() : "Running");
            }
            lock (stopped)
            {
                foreach (string name in stopped.Where(services.ContainsKey))
                {
                    services[name] = ServiceControllerStatus.Stopped;
                }
            }
            return services;
        }
    }
}
