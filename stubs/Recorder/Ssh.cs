// Stand-in for the recorder's SSH server (ports 23 and 1124), with Microsoft.DevTunnels.Ssh: user
// admin and the recorder's password, by keyboard-interactive (as the app logs in) or password; "exec"
// runs one command, "pty-req" and "shell" give the terminal a prompt that echoes what is typed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Algorithms;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Messages;
using Microsoft.DevTunnels.Ssh.Tcp;
using Buffer = Microsoft.DevTunnels.Ssh.Buffer;

namespace StandIn.Recorder;

public partial class Recorder
{
    readonly List<SshServer> sshServers = new List<SshServer>();
    static IKeyPair hostKey;

    void StartSsh()
    {
        // SSH.NET 2020 knows no rsa-sha2 host keys, so the host key is ECDSA.
        hostKey ??= SshAlgorithms.PublicKey.ECDsaSha2Nistp256.GenerateKeyPair();
        foreach (int port in new[] { SshPort, RmpSshPort })
        {
            var config = new SshSessionConfiguration();
            config.AuthenticationMethods.Clear();
            config.AuthenticationMethods.Add(AuthenticationMethods.KeyboardInteractive);
            config.AuthenticationMethods.Add(AuthenticationMethods.Password);
            var server = new SshServer(config, new TraceSource("recorder-ssh")) { Credentials = new[] { hostKey } };
            server.SessionAuthenticating += Authenticating;
            server.ChannelOpening += (sender, e) => e.Channel.DataReceived += (channel, data) => ((SshChannel)channel).AdjustWindow((uint)data.Count);
            server.ChannelRequest += ChannelRequest;
            Task listening = server.AcceptSessionsAsync(port, Address);
            if (listening.IsFaulted)
                listening.GetAwaiter().GetResult();
            sshServers.Add(server);
        }
    }

    void StopSsh()
    {
        foreach (var server in sshServers)
            server.Dispose();
        sshServers.Clear();
    }

    void Authenticating(object sender, SshAuthenticatingEventArgs e)
    {
        ClaimsPrincipal user = null;
        if (e.AuthenticationType == SshAuthenticationType.ClientPassword && CheckUser(e.Username, e.Password))
            user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, e.Username) }, "ssh"));
        else if (e.AuthenticationType == SshAuthenticationType.ClientInteractive && e.InfoResponse == null)
        {
            e.InfoRequest = new AuthenticationInfoRequestMessage("Password authentication");
            e.InfoRequest.AddPrompt("Password: ", false);
        }
        else if (e.AuthenticationType == SshAuthenticationType.ClientInteractive && e.InfoResponse.Responses.Count == 1 && CheckUser(e.Username, e.InfoResponse.Responses[0]))
            user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, e.Username) }, "ssh"));
        Note("ssh login " + e.Username + " (" + e.AuthenticationType + "): " + (user != null ? "accepted" : e.InfoRequest != null ? "prompted" : "refused"));
        e.AuthenticationTask = Task.FromResult(user);
    }

    void ChannelRequest(object sender, SshRequestEventArgs<ChannelRequestMessage> e)
    {
        var channel = (SshChannel)sender;
        e.IsAuthorized = e.Principal != null;
        if (!e.IsAuthorized)
            return;
        if (e.RequestType == ChannelRequestTypes.Command)
        {
            string command = e.Request.ConvertTo<CommandRequestMessage>().Command;
            e.ResponseContinuation = async _ =>
            {
                string output = Run(command, out int status);
                if (output != "")
                    await channel.SendAsync(Buffer.From(Encoding.UTF8.GetBytes(output)), CancellationToken.None);
                await channel.CloseAsync((uint)status, CancellationToken.None);
            };
        }
        else if (e.RequestType == ChannelRequestTypes.Shell)
        {
            var shell = new Shell(this, channel);
            channel.DataReceived += (s, data) => shell.Input(data.ToArray());
            e.ResponseContinuation = _ => shell.Send("Welcome to the " + ModelName + " recorder " + Serial + "\r\n~ $ ");
        }
        else
            e.IsAuthorized = e.RequestType == ChannelRequestTypes.Terminal || e.RequestType == "env";
    }

    // The terminal: typed characters are echoed, a line runs as a command, "setces" asks its questions.
    class Shell(Recorder recorder, SshChannel channel)
    {
        readonly StringBuilder line = new StringBuilder();
        readonly List<string> answers = new List<string>();
        string[] questions;
        bool carriageReturn, exit;
        Task sending = Task.CompletedTask;

        // Sends in order, after what was sent before; "exit" closes the channel once its echo is out.
        public Task Send(string text)
        {
            lock (this)
                return sending = sending.ContinueWith(_ => channel.SendAsync(Buffer.From(Encoding.UTF8.GetBytes(text)), CancellationToken.None)).Unwrap()
                    .ContinueWith(_ => exit ? channel.CloseAsync(0u, CancellationToken.None) : Task.CompletedTask).Unwrap();
        }

        public void Input(byte[] data)
        {
            var echo = new StringBuilder();
            foreach (char c in Encoding.UTF8.GetString(data))
            {
                if (c == '\n' && carriageReturn)
                    continue;
                carriageReturn = c == '\r';
                if (c == '\r' || c == '\n')
                {
                    echo.Append("\r\n").Append(Enter(line.ToString()));
                    line.Clear();
                }
                else if (c == '\b' || c == '\x7f')
                {
                    if (line.Length > 0)
                    {
                        line.Length--;
                        echo.Append("\b \b");
                    }
                }
                else
                {
                    line.Append(c);
                    echo.Append(questions != null && questions[answers.Count].Contains("assword") ? "" : c.ToString());
                }
            }
            if (echo.Length > 0)
                Send(echo.ToString());
        }

        string Enter(string text)
        {
            if (questions != null)
            {
                answers.Add(text.Trim());
                if (answers.Count < questions.Length)
                    return questions[answers.Count];
                string result = answers.Count == 1 ? (answers[0] == "y" ? recorder.UnregisterCes() : "Cancelled\n")
                    : answers[0] == "" || answers[1] == "" || answers[2] == "" ? "DVR not registered: login failed\n" : recorder.RegisterCes(answers[0], recorder.Ip, answers[3]);
                questions = null;
                answers.Clear();
                return result.Replace("\n", "\r\n") + "~ $ ";
            }
            string command = text.Trim();
            if (command == "exit")
            {
                exit = true;
                return "logout\r\n";
            }
            if (command == "setces" || command == "./setces")
            {
                questions = recorder.CesRegistered ? new[] { "Unregister from CES " + recorder.CesAddress + "? (y/n): " }
                    : new[] { "CES server address: ", "CES user name: ", "CES password: ", "Station ID: " };
                return questions[0];
            }
            return recorder.Run(command, out _).Replace("\n", "\r\n") + "~ $ ";
        }
    }
}
