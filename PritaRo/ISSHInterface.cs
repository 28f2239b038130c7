namespace PritaRo
{
    /// <summary>
    /// SSH through object handles: CreateSSH returns the handle every other member takes, and
    /// OpenSessionChannel gives the channel numbers the channel calls need.
    /// </summary>
    public interface ISSHInterface
    {
        object CreateSSH();
        bool UnlockComponent(object ssh, string unlockString);
        bool AuthenticatePw(object ssh, string user, string password);
        bool SendReqPty(object ssh, int channelNum, string termType, int widthInChars, int heightInChars, int widthInPixels, int heightInPixels);
        string GetLastError(object ssh);
        int OpenSessionChannel(object ssh);
        bool ChannelReceivedEof(object ssh, int channelNum);
        string GetReceivedText(object ssh, int channelNum, string charset);
        bool SendReqExec(object ssh, int channelNum, string commandLine);
        bool ChannelReceiveToClose(object ssh, int channelNum);
        bool Connect(object ssh, string domainName, int port);
        /// <summary>
        /// All timeouts here are in milliseconds, e.g. 5000 for five seconds.
        /// </summary>
        void SetIdleTimeoutMs(object ssh, int timeout);
        int GetIdleTimeoutMs(object ssh);
        void SetConnectionTimeoutMs(object ssh, int timeout);
        int GetConnectionTimeoutMs(object ssh);
        void SetReadTimeoutMs(object ssh, int timeout);
        int GetReadTimeoutMs(object ssh);
        int ChannelReadAndPoll(object ssh, int channelNum, int pollTimeoutMs);
        bool SendReqShell(object ssh, int channelNum);
        bool ChannelSendString(object ssh, int channelNum, string textData, string charset);
        void Disconnect(object ssh);
    }
}
