/*
 * Wraps a platform SSH object obtained through DependencyService and runs remote commands on it.
 * SshHandler forwards each call to ISSHInterface after checking IsSessionValid, and passes failure
 * results through HandleError. HandleError stores dialog texts and disables the handler, and from
 * then on every guarded call returns its failure value until ResetError. SSHUtilityClass builds on
 * it: ExecuteCommand connects, authenticates, opens a channel, runs one command, reads the output
 * and disconnects, while StartShell opens an interactive shell channel. The target and credentials
 * come from the handler's public fields.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PritaRo
{
    public class SshHandler
    {
        /// <summary>
        /// Handle returned by CreateSSH and passed back into every interface call; null if the
        /// platform returned none.
        /// </summary>
        private Object ssh;
        private ISSHInterface sshInterface;
        private Page callerPage;
        public string title = "";
        public string error = "";
        public string cancel = "";
        /// <summary>
        /// Set by a missing interface or by any failed checked call; while it is set,
        /// IsSessionValid returns false.
        /// </summary>
        bool functionsDisabled = false;
        /// <summary>
        /// These defaults are read by StartShell and ExecuteCommand, so set them before calling
        /// those helpers.
        /// </summary>
        public String sshUrl = SecurityAuditUtilities.NVRMainAddress;
        public String sshUser = "admin";
        public String sshPassword = "";
        public int sshPort = 23;

        public bool IsSessionValid()
        {
            if (functionsDisabled) { return false; }
            if (sshInterface == null) { return false; }

            return true;
        }

        public void ResetError()
        {
            // SetError always sets functionsDisabled, so clearing it must come after that call.
            SetError("", "", "");
            functionsDisabled = false;
        }

        /// <summary>
        /// Replaces the stored texts only when title is non-empty, but always disables the handler.
        /// </summary>
        void SetError(string title, string error, string cancel)
        {
            if (title != "")
            {
                this.title = title;
                this.error = error;
                this.cancel = cancel;
            }
            functionsDisabled = true;
        }

        /// <summary>
        /// A false result counts as an error; true passes through unchanged.
        /// </summary>
        bool HandleError(bool errorCheck, string title, string error, string cancel)
        {
            if (!errorCheck)
            {
                SetError(title, error, cancel);
                return false;
            }
            return (true);
        }
        /// <summary>
        /// Only -1 counts as failure; any other value, including other negatives, is returned as
        /// is.
        /// </summary>
        int HandleError(int errorCheck, string title, string error, string cancel)
        {
            if (errorCheck == -1)
            {
                SetError(title, error, cancel);
                return -1;
            }
            return (errorCheck);
        }

        /// <summary>
        /// Text results never trigger an error; the value is returned unchanged.
        /// </summary>
        string HandleError(string errorCheck, string title, string error, string cancel)
        {
            return (errorCheck);
        }
        /// <summary>
        /// Each timeout defaults to 15000 ms, and they are applied only when CreateSSH returns an
        /// object.
        /// </summary>
        public SshHandler(int connectionTimeoutMs = 15000, int readTimeoutMs = 15000, int idleTimeoutMs = 15000)
        {
            sshInterface = DependencyService.Get<ISSHInterface>();
            if (sshInterface != null)
            {
                ssh = sshInterface.CreateSSH();
                // If unlocking fails, HandleError disables the handler, so every later guarded
                // call fails until ResetError.
                UnlockComponent("SSH_UNLOCK_CODE_PLACEHOLDER");
                if (ssh != null)
                {
                    sshInterface.SetConnectionTimeoutMs(ssh, connectionTimeoutMs);
                    sshInterface.SetReadTimeoutMs(ssh, readTimeoutMs);
                    sshInterface.SetIdleTimeoutMs(ssh, idleTimeoutMs);
                }
            }
            else
            {
                functionsDisabled = true;
            }
        }

        /// <summary>
        /// Disconnects on garbage collection and swallows any exception, since one escaping a
        /// finalizer would end the process.
        /// </summary>
        ~SshHandler()
        {
            if(sshInterface != null && ssh != null)
            {
                try
                {
                    sshInterface.Disconnect(ssh);
                }
                catch (Exception ) { }
            }
        }
        public bool UnlockComponent(string unlockString)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.UnlockComponent(ssh, unlockString), "Unlock Component Error", "", "OK"));
        }

        public bool AuthenticatePw(string user, String password)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.AuthenticatePw(ssh, user, password), "Credentials Error!", "Invalid username/password", "OK"));
        }

        public bool SendReqPty(int channelNum, string termType, int widthInChars, int heightInChars, int widthInPixels, int heightInPixels)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.SendReqPty(ssh, channelNum, termType, widthInChars, heightInChars, widthInPixels, heightInPixels),"Error","Cannot Create Terminal","OK"));
        }

        /// <summary>
        /// Not guarded by IsSessionValid, so it still runs after an error has disabled the handler.
        /// </summary>
        public string GetLastError()
        {
            return (sshInterface.GetLastError(ssh));
        }

        /// <summary>
        /// Returns the channel number, or -1 when the handler is disabled or the open fails.
        /// </summary>
        public int OpenSessionChannel()
        {
            if (!IsSessionValid()) { return -1; }
            return (HandleError(sshInterface.OpenSessionChannel(ssh), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));

        }

        public string GetReceivedText(int channelNum, string charset)
        {
            if (!IsSessionValid()) { return ""; }
            return (HandleError(sshInterface.GetReceivedText(ssh, channelNum, charset), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));

        }
        public bool SendReqExec(int channelNum, string commandLine)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.SendReqExec(ssh, channelNum, commandLine), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));
        }
        public bool ChannelReceivedEof(int channelNum)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.ChannelReceivedEof(ssh, channelNum), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));
        }
        public bool ChannelReceiveToClose(int channelNum)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.ChannelReceiveToClose(ssh, channelNum), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));
        }

        public bool Connect(string domainName, int port)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.Connect(ssh, domainName, port), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));
        }

        public void SetIdleTimeoutMs(int timeout)
        {
            if (!IsSessionValid()) { return; }
            sshInterface.SetIdleTimeoutMs(ssh, timeout);
        }

        /// <summary>
        /// While the handler is disabled, the timeout getters return 0 and the setters do nothing.
        /// </summary>
        public int GetIdleTimeoutMs()
        {
            if (!IsSessionValid()) { return 0; }
            return (sshInterface.GetIdleTimeoutMs(ssh));
        }

        public void SetConnectionTimeoutMs(int timeout)
        {
            if (!IsSessionValid()) { return; }
            sshInterface.SetConnectionTimeoutMs(ssh, timeout);
        }

        public int GetReadTimeoutMs()
        {
            if (!IsSessionValid()) { return 0; }
            return (sshInterface.GetReadTimeoutMs(ssh));
        }

        public void SetReadTimeoutMs(int timeout)
        {
            if (!IsSessionValid()) { return; }
            sshInterface.SetReadTimeoutMs(ssh, timeout);
        }

        public int GetConnectionTimeoutMs()
        {
            if (!IsSessionValid()) { return 0; }
            return (sshInterface.GetConnectionTimeoutMs(ssh));
        }

        /// <summary>
        /// Returns the interface result; -1 is treated as failure, and -1 is also returned while
        /// the handler is disabled.
        /// </summary>
        public int ChannelReadAndPoll(int channelNum, int pollTimeoutMs)
        {
            if (!IsSessionValid()) { return -1; }
            return (HandleError(sshInterface.ChannelReadAndPoll(ssh, channelNum, pollTimeoutMs), "Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK"));
        }

        public bool SendReqShell(int channelNum)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.SendReqShell(ssh, channelNum), "Error", "Cannot Create Terminal Shell", "OK"));
        }
        public bool ChannelSendString(int channelNum, string textData, string NSCharacterSet)
        {
            if (!IsSessionValid()) { return false; }
            return (HandleError(sshInterface.ChannelSendString(ssh, channelNum, textData, NSCharacterSet),"Error","Cannot Execute Command","OK"));
        }


        /// <summary>
        /// Unguarded, so it disconnects even after an error; exceptions from the platform call are
        /// ignored.
        /// </summary>
        public void Disconnect()
        {
            if (sshInterface == null) { return; }
            try
            {
                sshInterface.Disconnect(ssh);
            }
            catch (Exception) { }
        }
    }

    public static class SSHUtilityClass
    {

        /// <summary>
        /// Runs the command on its own connection. With withAudit set, it runs a second, audit-mode
        /// pass whose output is discarded, so the result always comes from the first run.
        /// </summary>
        public static String SendCommand(SshHandler ssh, string commandToExecute, bool withAudit = false, bool noEcho = false)
        {
            String output ="";
            output = ExecuteCommand(ssh, commandToExecute, false, noEcho);
            if(withAudit)
            {
                ExecuteCommand(ssh, commandToExecute, true, noEcho);
            }

            return (output);
        }

        /// <summary>
        /// Later steps ignore earlier results, but a failed step disables the handler, so each
        /// following step also returns failure and the final SendReqShell result reflects every
        /// step. channelNum is -1 if the channel could not be opened.
        /// </summary>
        public static bool StartShell(SshHandler ssh, out int channelNum)
        {
            ssh.Connect(ssh.sshUrl, ssh.sshPort);
            ssh.AuthenticatePw(ssh.sshUser, ssh.sshPassword);
            channelNum = ssh.OpenSessionChannel();
            // Requests a dumb terminal of 120 by 40 characters, with both pixel sizes left at 0.
            ssh.SendReqPty(channelNum, "dumb", 120, 40, 0, 0);
            return (ssh.SendReqShell(channelNum));
        }

        static String ExecuteCommand(SshHandler ssh, string commandToExecute, bool audit = false, bool noEcho = false)
        {
            // Idle, read and connection timeouts are set to 60000 ms before connecting.
            ssh.SetIdleTimeoutMs(60000);
            ssh.SetReadTimeoutMs(60000);
            ssh.SetConnectionTimeoutMs(60000);
            // On failure it waits 500 ms, calls GetLastError and discards its text, then calls
            // Connect once more; a second failure returns an empty string.
            if (!ssh.Connect(ssh.sshUrl, ssh.sshPort))
            {
                Task.Delay(500).Wait();
                ssh.GetLastError();
                if (!ssh.Connect(ssh.sshUrl, ssh.sshPort))
                {
                    return "";
                }
            }
            // Authentication gets the same single retry; if it still fails, the session is
            // disconnected and an empty string is returned.
            if (!ssh.AuthenticatePw(ssh.sshUser, ssh.sshPassword))
            {
                Task.Delay(500).Wait();
                if(!ssh.AuthenticatePw(ssh.sshUser, ssh.sshPassword))
                { 
                    ssh.Disconnect();
                    return "";
                }
            }

            int a = ssh.OpenSessionChannel();
            // The text read here is discarded; only the read after the command is returned.
            ssh.GetReceivedText(a, "ansi");

            // With noEcho the command is sent as is; otherwise it follows an echo -e prefix, with
            // auditProv inserted in audit mode.
            if(noEcho)
            {
                ssh.SendReqExec(a, commandToExecute);
            }
            else if (!audit)
            {
                ssh.SendReqExec(a, "echo -e \"" + commandToExecute);
            }
            else
            {
                ssh.SendReqExec(a, "echo -e \"auditProv " + commandToExecute);
            }
            // Blocks the calling thread for 500 ms, then waits for the channel to close and
            // collects the output as ANSI text.
            Task.Delay(500).Wait();
            ssh.ChannelReceiveToClose(a);
            String str = ssh.GetReceivedText(a, "ansi");
            // Each call disconnects, so every command runs on a fresh connection.
            ssh.Disconnect();
            return (str);
        }
    }

}
