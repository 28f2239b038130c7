/*
 * Exercises IStreamService.HttpGet against an HttpListener on a free loopback port. Serve starts
 * waiting for one request before HttpGet is called. It records the method, Authorization, Cookie,
 * content type and body, and answers with a chosen status, an X-Session header and a reply. Get
 * calls HttpGet through reflection on the test thread, so its arguments go positionally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>The forms of IStreamService.HttpGet that the app's callers rely on, against a loopback server.</summary>
    public class HttpGetTests
    {
        static (HttpListener listener, string url) Listen()
        {
            // Binding port 0 makes the OS choose a free port. The probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            return (listener, $"http://127.0.0.1:{port}/");
        }

        static async Task<string> Serve(HttpListener listener, int status = 200, string reply = "ok")
        {
            var context = await listener.GetContextAsync();
            var request = context.Request;
            var body = new StreamReader(request.InputStream).ReadToEnd();
            // Fields are joined by single spaces, so each empty field leaves a double space. For
            // example, "GET Basic <b64>   " ends in three spaces, for the empty cookie, content
            // type and body.
            var seen = $"{request.HttpMethod} {request.Headers["Authorization"]} {request.Headers["Cookie"]} {request.ContentType} {body}";
            context.Response.StatusCode = status;
            context.Response.Headers["X-Session"] = "s1";
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return seen;
        }

        static object Get(params object[] args)
        {
            // Only the service lookup runs on the main thread; the request itself runs on the
            // calling thread.
            var service = Phone.OnMain(() => DependencyService.Get<IStreamService>());
            // Arguments must match HttpGet's parameters in count and order, or Invoke throws.
            return typeof(IStreamService).GetMethod("HttpGet").Invoke(service, args);
        }

        [Fact]
        public void BodyMeansPostAndThePutPrefixMeansPut()
        {
            var (listener, url) = Listen();
            using (listener)
            {
                var seen = Serve(listener);
                // A non-empty body makes the request a POST, and the third argument is sent as the
                // Authorization header unchanged.
                Assert.Equal("ok", Get(url, "", "Bearer t0k", "", "{\"a\":1}", 5000, false, "", "application/json", false));
                Assert.StartsWith("POST Bearer t0k  application/json", seen.Result);
                Assert.EndsWith("{\"a\":1}", seen.Result);

                seen = Serve(listener);
                Get(url, "sessionId=9", "", "", "__put__x=1", 5000, false, "", "", false);
                // The "__put__" prefix is stripped from the body and the method becomes PUT. The
                // Replace lets the check pass whether or not the text/plain content type is sent.
                Assert.Equal("PUT  sessionId=9  x=1", seen.Result.Replace("text/plain; charset=utf-8", ""));

                seen = Serve(listener);
                Get(url, "", "admin", "secret", "", 5000, false, "", "", false);
                // A user and password pair becomes a Basic header over base64 of "admin:secret".
                Assert.Equal("GET Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")) + "   ", seen.Result);
            }
        }

        [Fact]
        public void ErrorsGiveTheBodyTheHeaderNotFoundOrNull()
        {
            var (listener, url) = Listen();
            using (listener)
            {
                var seen = Serve(listener, 400, "{\"message\":\"bad\"}");
                Assert.Equal("{\"message\":\"bad\"}", Get(url, "", "", "", "", 5000, false, "", "", false));
                seen = Serve(listener, 404);
                // With the last argument true, a 404 gives the string "not found".
                Assert.Equal("not found", Get(url, "", "", "", "", 5000, false, "", "", true));
                seen = Serve(listener, 500);
                // With the seventh argument true, a 500 gives null.
                Assert.Null(Get(url, "", "", "", "", 5000, true, "", "", false));
                seen = Serve(listener);
                // A header name returns that response header's value instead of the body.
                Assert.Equal("s1", Get(url, "", "", "", "", 5000, false, "X-Session", "", false));
            }
            // The listener is disposed here, so the request gets no answer and HttpGet returns
            // null within its 2000 ms timeout.
            Assert.Null(Get(url, "", "", "", "", 2000, false, "", "", false));
        }
    }
}
