/*
 * Covers the credential store across a restart, and HttpUtility's recorder login. RecorderLogin
 * plays a single HTTPS recorder on a loopback listener with a throwaway self-signed certificate.
 * It accepts one connection, reads the request head and the Content-Length body, and answers 200
 * with a session cookie only for a POST to /Login carrying the expected form. It returns the form
 * it received, so the test can check what GetDeviceSession sent.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PritaRo.Tests
{
    public class StoreAndSessionTests
    {
        [Fact]
        public void TheStoredPortalLoginSurvivesARestartUntilDeleted()
        {
            Phone.OnMain(() =>
            {
                // A password with a quote, a semicolon and dashes checks that the store keeps such
                // characters as given.
                DatabaseHandler.PartnersPortalCredentialsHandler.UpdateUserCredentials("installer@example.com", "pa'ss;--", "installer@example.com");
                DatabaseHandler.PartnersPortalCredentialsHandler.SetUserLMSEnabled(true);
                return 0;
            });
            Phone.Restart();
            Phone.OnMain(() =>
            {
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out var u, out var p, out var e);
                Assert.Equal(("installer@example.com", "pa'ss;--", "installer@example.com"), (u, p, e));
                Assert.True(DatabaseHandler.PartnersPortalCredentialsHandler.GetUserLMSStatus());

                // After deletion, the fields read back as empty strings and the LMS flag reads
                // false.
                DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials();
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out u, out p, out e);
                Assert.Equal(("", "", ""), (u, p, e));
                Assert.False(DatabaseHandler.PartnersPortalCredentialsHandler.GetUserLMSStatus());
                return 0;
            });
        }

        /// <summary>A recorder's login page on loopback with a self-signed certificate: admin/secret gets a session.</summary>
        static async Task<string> RecorderLogin(TcpListener listener)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=recorder", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Valid from a day before now to a day after, so clock drift cannot make it expired or
            // not yet valid.
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var client = await listener.AcceptTcpClientAsync();
            using var tls = new SslStream(client.GetStream());
            // The PFX round trip yields a certificate loaded together with its private key, for
            // server-side authentication.
            await tls.AuthenticateAsServerAsync(X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null));
            var reader = new StreamReader(tls, Encoding.ASCII);
            string line, head = "";
            int length = 0;
            // The head ends at the first empty line. "Content-Length:" is 15 characters long, so
            // Substring(15) leaves just the number.
            while ((line = await reader.ReadLineAsync()) != "")
            {
                head += line + "\n";
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(line.Substring(15).Trim());
            }
            var body = new char[length];
            // ReadAsync may return fewer characters than asked for, so it loops until length
            // characters are in; a zero length skips the loop.
            for (int read = 0; read < length;)
                read += await reader.ReadAsync(body, read, length - read);
            var form = new string(body);
            // The & in the password must arrive percent-encoded as %26. StartsWith lets extra
            // fields such as force=true follow.
            var ok = head.StartsWith("POST /Login ") && form.StartsWith("username=admin&password=s%26cret");
            var reply = ok ? "HTTP/1.1 200 OK\r\nSet-Cookie: sessionId=abc123; Path=/; Secure\r\nContent-Length: 0\r\n\r\n"
                           : "HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\n\r\n";
            await tls.WriteAsync(Encoding.ASCII.GetBytes(reply));
            return form;
        }

        [Theory]
        [InlineData("s&cret", true, "sessionId=abc123", "username=admin&password=s%26cret&force=true")]
        [InlineData("wrong", false, "", "username=admin&password=wrong")]
        public async Task DeviceSessionIsTheCookieOfTheRecordersLogin(string password, bool force, string session, string form)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            var recorder = RecorderLogin(listener);
            // GetDeviceSession blocks, so it runs on the thread pool while the recorder task
            // answers. Row one sends force=true and gets the cookie's name=value; row two gets a
            // 401, an empty session, and no force field.
            Assert.Equal(session, await Task.Run(() => HttpUtility.GetDeviceSession("127.0.0.1", port, "admin", password, force)));
            Assert.Equal(form, await recorder);
            listener.Stop();
        }

        [Fact]
        public void DeviceSessionIsEmptyWhenNoRecorderAnswers()
        {
            // Starting and stopping the listener picks a free port with nothing listening on it,
            // so the connection fails and GetDeviceSession returns "".
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Assert.Equal("", HttpUtility.GetDeviceSession("127.0.0.1", port, "admin", "secret", false));
        }

        [Fact]
        public void XmlEncodeEscapesMarkup()
        {
            // All five XML special characters are replaced by their entities.
            Assert.Equal("R&amp;D &lt;1&gt; &quot;a&quot; &apos;b&apos;", HttpUtility.XMLEncode("R&D <1> \"a\" 'b'"));
        }
    }
}
