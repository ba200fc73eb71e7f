/*
 * Runs the installer's Install and Uninstall while the SERVICES environment variable lists two
 * running services, and checks that each step leaves APCS stopped and Other running; once SERVICES
 * is cleared, Install still completes while querying APCS throws InvalidOperationException.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using PenPusher;
using Xunit;

namespace PenPusherPC.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallAndUninstallStopTheRunningPenService()
        {
            // Other must stay Running to show that only APCS is stopped.
            Environment.SetEnvironmentVariable("SERVICES", "Other=Running;APCS=Running");
            try
            {
                Installer1 installer = new Installer1 { Context = new InstallContext(null, new string[0]) };
                installer.Install(new Hashtable());
                Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("APCS").Status);
                installer.Uninstall(new Hashtable());
                Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("APCS").Status);
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController("Other").Status);

                Environment.SetEnvironmentVariable("SERVICES", null);
                installer.Install(new Hashtable());
                Assert.Throws<InvalidOperationException>(() => new ServiceController("APCS").Status);
            }
            finally
            {
                // Cleared in finally as well, so a failed assertion cannot leak the variable into
                // later tests.
                Environment.SetEnvironmentVariable("SERVICES", null);
            }
        }
    }
}
