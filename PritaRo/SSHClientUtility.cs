/*
 * Builds SSH.NET clients that answer every keyboard-interactive prompt with the given password,
 * accept whatever host key the server presents and log errors to the console. It also sorts
 * connection failure messages into credential, unknown or no error.
 * ProvisioningUtilities.CheckNVRForData connects with these clients and uses the error kind to
 * choose between a password popup and the connection wizard.
 */
using System;
using Renci.SshNet;

namespace PritaRo
{
    public static class SSHClientUtility
    {
        public enum SshErrorType
        {
            CredentialError,
            UnknownError,
            None
        }
        /// <summary>
        /// The client comes back unconnected, so callers must call Connect. The timeout is 15
        /// minutes and keep-alives are sent every 5 seconds. If construction throws, null is
        /// returned.
        /// </summary>
        public static SshClient GetSSHClient(string ipAddress, int port, string userName, string password)
        {
            SshClient sshClient = null;
            var keyboardInteractiveMethod = new KeyboardInteractiveAuthenticationMethod(userName);
            keyboardInteractiveMethod.AuthenticationPrompt += new EventHandler<Renci.SshNet.Common.AuthenticationPromptEventArgs>(
                    (object sender, Renci.SshNet.Common.AuthenticationPromptEventArgs args) =>
                    {
                        foreach (var prompt in args.Prompts)
                        {
                            prompt.Response = password;
                        }
                    }
                );
            var connectionInfo = new ConnectionInfo(ipAddress, port, userName, keyboardInteractiveMethod);
            connectionInfo.Timeout = TimeSpan.FromMinutes(15);
            System.Console.WriteLine("SSH client connection info encoding:" + connectionInfo.Encoding);
            try
            {
                sshClient = new SshClient(connectionInfo);
                sshClient.KeepAliveInterval = TimeSpan.FromSeconds(5);
                sshClient.ErrorOccurred += new EventHandler<Renci.SshNet.Common.ExceptionEventArgs>(
                    (object sender, Renci.SshNet.Common.ExceptionEventArgs e) =>
                    {
                        System.Console.WriteLine("SSHClient ErrorOccured:" + e.Exception.Message);
                    }
                );
                sshClient.HostKeyReceived += new EventHandler<Renci.SshNet.Common.HostKeyEventArgs>(
                    (object sender, Renci.SshNet.Common.HostKeyEventArgs e) =>
                    {
                        e.CanTrust = true;
                        System.Console.WriteLine("Host key received :" + e.HostKey);
                    }
                );
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception while creatinfg SshClient error:" + ex.Message);
            }
            return sshClient;
        }
        /// <summary>
        /// Messages containing "username" or starting with "Permission denied" are credential
        /// errors, checked before the empty case. "" is None, and anything else, such as
        /// "Connection refused", is UnknownError. A null message throws.
        /// </summary>
        public static SshErrorType GetSSHClientError(string errorMessage)
        {
            if (errorMessage.Contains("username") || errorMessage.StartsWith("Permission denied"))
            {
                return SshErrorType.CredentialError;
            }
            if (errorMessage == "")
            {
                return SshErrorType.None;
            }
            return SshErrorType.UnknownError;
        }
    }
}
