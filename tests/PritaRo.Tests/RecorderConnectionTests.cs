using PritaRo.SourceCode.AuditReport;
using Xunit;

namespace PritaRo.Tests
{
    public class RecorderConnectionTests
    {
        [Fact]
        public void TheAppReadsVersionPortsAndSecurityOverSshAndTheInfoPageOverHttps()
        {
            var nvr = Phone.Recorder;
            Phone.Home();
            // Dropping any cached recorder session makes the checks below connect afresh.
            Phone.ForgetRecorderSession();
            using var ssh = SSHClientUtility.GetSSHClient(SecurityAuditUtilities.NVRMainAddress, 23, "admin", "Str0ng-pass");
            ssh.Connect();
            Assert.Equal(nvr.Version, SecurityAuditUtilities.GetVersionInfo(ssh, "Str0ng-pass", out string model));
            Assert.Equal(nvr.ModelName, model);
            string info = "";
            // With secure mode off on the recorder the status is red. Turning SecureActive on and
            // setting its admin password turns the same call green, so the rating follows the
            // recorder's state rather than the call's arguments.
            Assert.Equal(SecurityAuditUtilities.Status.red, SecurityAuditUtilities.SetSecureStatus(ssh, "Str0ng-pass", false, ref info));

            nvr.SecureActive = true;
            nvr.SecureAdminPassword = "Str0ng-pass";
            Assert.Equal(SecurityAuditUtilities.Status.green, SecurityAuditUtilities.SetSecureStatus(ssh, "Str0ng-pass", false, ref info));
            // GetInfoPage takes its user, password and HTTPS port from these App statics, so they
            // are set before the call.
            App.provisioningUser = "admin";
            App.provisioningPass = "Str0ng-pass";
            App.provisioningHttpsPort = nvr.AgentHttpsPort.ToString();
            var page = AuditUtilities.GetInfoPage(SecurityAuditUtilities.NVRMainAddress, "").Result;
            Assert.True(page.Item1);
            Assert.Contains("system.details.serial: " + nvr.Serial, page.Item2);
        }

        [Fact]
        public void AWrongAdminPasswordIsRefused()
        {
            // The value is discarded; the property is read only for its effect before the SSH
            // attempt.
            _ = Phone.Recorder;
            using var ssh = SSHClientUtility.GetSSHClient(SecurityAuditUtilities.NVRMainAddress, 23, "admin", "wrong");
            Assert.ThrowsAny<Renci.SshNet.Common.SshAuthenticationException>(() => ssh.Connect());
        }
    }
}
