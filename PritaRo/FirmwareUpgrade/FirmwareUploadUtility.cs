using System;
using System.Threading.Tasks;
using static PritaRo.FirmwareUpgrade.FirmwareUpgradeUtility;

namespace PritaRo.SourceCode.FirmwareUpgrade
{
    // Sends a software upgrade to a recorder's agent, which takes it from the Command user.
    public class FirmwareUploadUtility
    {
        Action<ActivityIndicatorStatus, string> activityIndicator;
        CustomHttpWebRequestUtility httpWebRequestUtility;

        public FirmwareUploadUtility(Action<ActivityIndicatorStatus, string> activityIndicator, CustomHttpWebRequestUtility httpWebRequestUtility)
        {
            this.activityIndicator = activityIndicator;
            this.httpWebRequestUtility = httpWebRequestUtility;
        }

        // Asks the recorder over SSH, as its admin, for a one-time Command user password; without one
        // the admin credentials are given back. A refused SSH login (a wrong admin password) throws.
        public Task<(string user, string pass)> GetCommandPassword(string address, int port, string user, string adminPass)
        {
            return Task.Run(() =>
            {
                var sshClient = SSHClientUtility.GetSSHClient(address, port, user, adminPass);
                sshClient.Connect();
                try
                {
                    string reply = sshClient.RunCommand("echo -e \"showorsetces oneTimeUsrPwd guru_temp_user\" > /admin/bin/infifo; cat /admin/bin/outfifo;").Result;
                    string password = reply.Contains("CES_devicePassword=") ? reply.Split(new string[] { "CES_devicePassword=" }, StringSplitOptions.None)[1].Split('\n')[0].Trim() : "";
                    return password == "" ? (user, adminPass) : ("guru_temp_user", password);
                }
                finally
                {
                    sshClient.Disconnect();
                }
            });
        }

        public Task<string> SendHttpRequest(string url, string contentType, string cookie, string method, byte[] data, int timeout)
        {
            activityIndicator(ActivityIndicatorStatus.changeTitle, "Uploading software upgrade (" + (data == null ? 0 : data.Length / 1048576) + " MB)...");
            return httpWebRequestUtility.SendHttpRequest(url, contentType, cookie, method, data, timeout);
        }
    }
}
