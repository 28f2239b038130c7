/*
 * Implements the shared ISSHInterface on Android by forwarding each call to the native SSH client
 * wrapper, and registers itself with the Xamarin.Forms dependency service so shared code can
 * resolve it. Shared code sees the client only as the object returned by CreateSSH and passes it
 * back to every other method, which casts it to Ssh. Any other object makes the cast throw
 * InvalidCastException. Channel methods take the number returned by OpenSessionChannel. The class
 * holds no state of its own.
 */
using PritaRo;
using Chilkat;

[assembly: Xamarin.Forms.Dependency(typeof(sshtest.Droid.SSHInterface))]

namespace sshtest.Droid
{
    class SSHInterface: ISSHInterface
    {

        public object CreateSSH()
        {
            return new Ssh();
        }

        public bool UnlockComponent(object ssh, string unlockString)
        {
            // The client identifier is set only after a successful unlock. If unlocking fails, the
            // client keeps its default identifier and false is returned.
            var b= ((Ssh)ssh).UnlockComponent(unlockString);
            if (b)
                ((Ssh)ssh).ClientIdentifier = "SSH-2.0-PuTTY_Release_0.65";
            return b;
        }

        public bool AuthenticatePw(object ssh, string user, string password)
        {
            return ((Ssh)ssh).AuthenticatePw(user, password);
        }

        public bool SendReqPty(object ssh, int channelNum, string termType, int widthInChars,int heightInChars, int widthInPixels, int heightInPixels)
        {
            return ((Ssh)ssh).SendReqPty(channelNum, termType, widthInChars, heightInChars, widthInPixels, heightInPixels);
        }

        public string GetLastError(object ssh)
        {
            // Returns the XML form of the last error, not the plain-text form.
            return ((Ssh)ssh).LastErrorXml;
        }

        public int OpenSessionChannel(object ssh)
        {
            return ((Ssh)ssh).OpenSessionChannel();
        }

        public bool ChannelReceivedEof(object ssh,int channelNum)
        {
            return ((Ssh)ssh).ChannelReceivedEof(channelNum);
        }

        public string GetReceivedText(object ssh, int channelNum, string charset)
        {
            return ((Ssh)ssh).GetReceivedText(channelNum, charset);
        }

        public bool SendReqExec(object ssh,int channelNum, string commandLine)
        {
            return ((Ssh)ssh).SendReqExec(channelNum, commandLine);
        }

        public bool ChannelReceiveToClose(object ssh,int channelNum)
        {
            return ((Ssh)ssh).ChannelReceiveToClose(channelNum);
        }

        public bool Connect(object ssh, string domainName, int port)
        {
            return ((Ssh)ssh).Connect(domainName, port);
        }

        /// <summary>
        /// Each timeout setter and getter pair writes and reads the same millisecond property on
        /// the wrapped client.
        /// </summary>
        public void SetIdleTimeoutMs(object ssh, int timeout) {
            ((Ssh)ssh).IdleTimeoutMs = timeout;
        }

        public int GetIdleTimeoutMs(object ssh)
        {
            return((Ssh)ssh).IdleTimeoutMs;
        }

        public void SetConnectionTimeoutMs(object ssh, int timeout)
        {
            ((Ssh)ssh).ConnectTimeoutMs = timeout;
        }

        public int GetConnectionTimeoutMs(object ssh)
        {
            return ((Ssh)ssh).ConnectTimeoutMs;
        }

        public void SetReadTimeoutMs(object ssh, int timeout)
        {
            ((Ssh)ssh).ReadTimeoutMs = timeout;
        }

        public int GetReadTimeoutMs(object ssh)
        {
            return((Ssh)ssh).ReadTimeoutMs;
        }

        public int ChannelReadAndPoll(object ssh, int channelNum, int pollTimeoutMs)
        {
            // The integer result of polling comes back unchanged, so callers must read its meaning
            // from the wrapped client.
            return ((Ssh)ssh).ChannelReadAndPoll(channelNum, pollTimeoutMs);
        }

        public bool SendReqShell(object ssh, int channelNum)
        {
            return ((Ssh)ssh).SendReqShell(channelNum);
        }

        public bool ChannelSendString(object ssh, int channelNum, string textData, string NSCharacterSet)
        {
            // The last argument names the charset used to encode the text. It is passed through as
            // given.
            return ((Ssh)ssh).ChannelSendString(channelNum, textData, NSCharacterSet);
        }

        /// <summary>
        /// This disconnects the client but does not dispose the wrapped object.
        /// </summary>
        public void Disconnect(object ssh)
        {
            ((Ssh)ssh).Disconnect();
        }
    }
}
