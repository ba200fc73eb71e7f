/*
 * Acts as a setup installer class that stops a running APCS Windows service before install and
 * uninstall. After a successful commit, it can also launch PenPusherPC.exe from the installer
 * assembly's folder. Each stop request is guarded by a lookup of installed services, and launch
 * failures are only logged.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;


namespace PenPusher
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find and run this class from the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private IContainer components;
        private ServiceController apcsServiceController;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            // Installer1
            this.apcsServiceController = new ServiceController();
            this.apcsServiceController.ServiceName = "APCS";
        }

        public Installer1()
        {
            this.InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            Context.LogMessage("Installing..");
            // ServiceExists is checked first because reading Status on a ServiceController for a
            // service that is not installed throws InvalidOperationException.
            if (ServiceExists("APCS") && apcsServiceController.Status == ServiceControllerStatus.Running)
            {
                Context.LogMessage("Stopping APCS service..");
                apcsServiceController.Stop();
            }

            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            Context.LogMessage("Stopping APCS service..");
            if (ServiceExists("APCS") && apcsServiceController.Status == ServiceControllerStatus.Running)
            {
                apcsServiceController.Stop();
            }

            base.Uninstall(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // Launch happens only after base.Commit succeeds, and only when the RUN parameter
            // equals "yes" ignoring case, for example RUN=YES.
            if (Context.Parameters.ContainsKey("RUN") && Context.Parameters["RUN"].ToLowerInvariant() == "yes")
            {
                RunPenPusher();
            }
        }


        /// <summary>
        /// Scans every installed service and compares names with an exact, case-sensitive match,
        /// returning on the first hit.
        /// </summary>
        private bool ServiceExists(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == serviceName)
                {
                    Context.LogMessage(string.Format("{0} service is installed", serviceName));
                    return true;
                }
            }
            return false;
        }

        private void RunPenPusher()
        {
            Context.LogMessage("Running PenPusher");
            try
            {
                // Setting the working directory to the assembly's folder lets the started program
                // resolve relative paths against its install location; any exception is logged
                // rather than rethrown, so a failed launch does not fail the commit.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                System.Diagnostics.Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PenPusherPC.exe");
            }
            catch (System.Exception ex)
            {
                Context.LogMessage("Caught exception running PenPusher: " + ex.Message);
            }
        }
    }
}
