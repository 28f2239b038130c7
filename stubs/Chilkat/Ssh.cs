// Stand-in for Chilkat's Ssh class (the native Chilkat library cannot be had), with only the
// members sshtest/Droid/SSHInterface.cs calls. UnlockComponent always refuses: the licence check
// stays in force, it returns false and sets LastErrorXml to say the component is not unlocked;
// there is no key and no way around it. The rest hands on to SSH.NET (Renci.SshNet 2020.0.2).
// Charset "ansi" or any unknown name means UTF-8. ClientIdentifier and IdleTimeoutMs are only
// kept (SSH.NET sends its own identifier).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Renci.SshNet;

namespace Chilkat
{
    public class Ssh
    {
        class Chan
        {
            public string Term = "dumb";
            public uint W = 80, H = 24, Pw, Ph;
            public ShellStream Shell;
            public SshCommand Cmd;
            public IAsyncResult Run;
            public MemoryStream Buf = new MemoryStream();
        }

        readonly Dictionary<int, Chan> chans = new Dictionary<int, Chan>();
        SshClient client;
        string host;
        int port, next;

        public string ClientIdentifier { get; set; }
        public string LastErrorXml { get; private set; } = "";
        public int IdleTimeoutMs { get; set; }
        public int ConnectTimeoutMs { get; set; } = 30000;
        public int ReadTimeoutMs { get; set; }

        bool Fail(string msg)
        {
            LastErrorXml = "<error>" + SecurityElement.Escape(msg) + "</error>";
            return false;
        }

        static Encoding Enc(string charset)
        {
            try { return Encoding.GetEncoding(charset); } catch { return Encoding.UTF8; }
        }

        public bool UnlockComponent(string unlockCode)
        {
            return Fail("Component is not unlocked: no Chilkat licence in this build.");
        }

        /// <summary>
        /// Only checks that a TCP connection can be made within ConnectTimeoutMs and then closes
        /// it, keeping host and port. The SSH connection itself is opened in AuthenticatePw,
        /// whereas Chilkat's Connect already makes the SSH connection, so a server that accepts TCP
        /// but refuses SSH fails here only at authentication.
        /// </summary>
        public bool Connect(string domainName, int port)
        {
            Disconnect();
            try
            {
                using (var tcp = new TcpClient())
                    if (!tcp.ConnectAsync(domainName, port).Wait(ConnectTimeoutMs > 0 ? ConnectTimeoutMs : -1))
                        return Fail("Timed out connecting to " + domainName + ":" + port);
            }
            catch (Exception e) { return Fail(e.GetBaseException().Message); }
            host = domainName;
            this.port = port;
            return true;
        }

        public bool AuthenticatePw(string login, string password)
        {
            if (host == null) return Fail("Not connected.");
            client?.Dispose();
            client = null;
            var kbi = new KeyboardInteractiveAuthenticationMethod(login);
            kbi.AuthenticationPrompt += (s, e) => { foreach (var p in e.Prompts) p.Response = password; };
            var info = new ConnectionInfo(host, port, login, kbi, new PasswordAuthenticationMethod(login, password));
            if (ConnectTimeoutMs > 0) info.Timeout = TimeSpan.FromMilliseconds(ConnectTimeoutMs);
            var c = new SshClient(info);
            try { c.Connect(); }
            catch (Exception e) { c.Dispose(); return Fail(e.Message); }
            client = c;
            return true;
        }

        public int OpenSessionChannel()
        {
            if (client == null || !client.IsConnected) { Fail("Not authenticated."); return -1; }
            lock (chans) { chans[++next] = new Chan(); return next; }
        }

        Chan Get(int ch)
        {
            lock (chans) if (chans.TryGetValue(ch, out var c)) return c;
            Fail("No channel " + ch + ".");
            return null;
        }

        /// <summary>
        /// Only records the terminal settings for a later SendReqShell on the same channel, so
        /// nothing reaches the server and an exec channel never uses them; Chilkat sends the pty
        /// request to the server when this is called. Negative sizes become 0.
        /// </summary>
        public bool SendReqPty(int channelNum, string termType, int widthInChars, int heightInChars, int widthInPixels, int heightInPixels)
        {
            var c = Get(channelNum);
            if (c == null) return false;
            c.Term = termType;
            c.W = (uint)Math.Max(widthInChars, 0);
            c.H = (uint)Math.Max(heightInChars, 0);
            c.Pw = (uint)Math.Max(widthInPixels, 0);
            c.Ph = (uint)Math.Max(heightInPixels, 0);
            return true;
        }

        public bool SendReqShell(int channelNum)
        {
            var c = Get(channelNum);
            if (c == null) return false;
            if (c.Shell != null || c.Cmd != null) return Fail("Channel already in use.");
            try { c.Shell = client.CreateShellStream(c.Term, c.W, c.H, c.Pw, c.Ph, 65536); }
            catch (Exception e) { return Fail(e.Message); }
            return true;
        }

        public bool SendReqExec(int channelNum, string commandLine)
        {
            var c = Get(channelNum);
            if (c == null) return false;
            if (c.Shell != null || c.Cmd != null) return Fail("Channel already in use.");
            try
            {
                c.Cmd = client.CreateCommand(commandLine);
                c.Run = c.Cmd.BeginExecute();
            }
            catch (Exception e) { return Fail(e.Message); }
            return true;
        }

        public bool ChannelSendString(int channelNum, string textData, string charset)
        {
            var c = Get(channelNum);
            if (c == null) return false;
            // Fails on an exec channel, which Chilkat would accept, sending the text as input to
            // the command.
            if (c.Shell == null) return Fail("No shell on channel " + channelNum + ".");
            try
            {
                var b = Enc(charset).GetBytes(textData);
                lock (c.Shell)
                {
                    c.Shell.Write(b, 0, b.Length);
                    c.Shell.Flush();
                }
            }
            catch (Exception e) { return Fail(e.Message); }
            return true;
        }

        // True once the shell or command has finished or the connection is gone.
        bool Ended(Chan c)
        {
            if (client == null || !client.IsConnected) return true;
            if (c.Shell != null)
                try { lock (c.Shell) c.Shell.Flush(); return false; }
                catch { return true; }
            return c.Run != null && c.Run.IsCompleted;
        }

        // Moves what has arrived into the channel's buffer without blocking; returns the byte count.
        int Pull(Chan c)
        {
            Stream s = (Stream)c.Shell ?? c.Cmd?.OutputStream;
            if (s == null) return 0;
            var b = new byte[8192];
            int total = 0, n;
            lock (c)
                while (s.Length > 0 && (n = s.Read(b, 0, (int)Math.Min(s.Length, b.Length))) > 0)
                {
                    c.Buf.Write(b, 0, n);
                    total += n;
                }
            return total;
        }

        public int ChannelReadAndPoll(int channelNum, int pollTimeoutMs)
        {
            var c = Get(channelNum);
            if (c == null) return -1;
            if (c.Shell == null && c.Cmd == null) { Fail("No shell or command on channel."); return -1; }
            var end = Environment.TickCount64 + Math.Max(pollTimeoutMs, 0);
            while (true)
            {
                bool ended = Ended(c);
                int n = Pull(c);
                if (n > 0) return n;
                if (ended) { Fail("Channel closed."); return -1; }
                if (Environment.TickCount64 >= end) return 0;
                Thread.Sleep(10);
            }
        }

        public bool ChannelReceiveToClose(int channelNum)
        {
            var c = Get(channelNum);
            if (c == null) return false;
            if (c.Shell == null && c.Cmd == null) return Fail("No shell or command on channel.");
            var last = Environment.TickCount64;
            while (true)
            {
                bool ended = Ended(c);
                if (Pull(c) > 0) last = Environment.TickCount64;
                else if (ended) return true;
                else if (ReadTimeoutMs > 0 && Environment.TickCount64 - last >= ReadTimeoutMs)
                    return Fail("Read timed out.");
                else Thread.Sleep(10);
            }
        }

        public bool ChannelReceivedEof(int channelNum)
        {
            var c = Get(channelNum);
            return c != null && (c.Shell != null || c.Cmd != null) && Ended(c);
        }

        public string GetReceivedText(int channelNum, string charset)
        {
            var c = Get(channelNum);
            if (c == null) return "";
            lock (c)
            {
                var text = Enc(charset).GetString(c.Buf.GetBuffer(), 0, (int)c.Buf.Length);
                c.Buf.SetLength(0);
                return text;
            }
        }

        public void Disconnect()
        {
            lock (chans)
            {
                foreach (var c in chans.Values)
                {
                    try { c.Shell?.Dispose(); } catch { }
                    try { c.Cmd?.Dispose(); } catch { }
                }
                chans.Clear();
            }
            try { client?.Dispose(); } catch { }
            client = null;
            host = null;
        }
    }
}
