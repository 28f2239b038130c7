/*
 * Gives WebRequest blocking GetResponse and GetRequestStream calls by starting the asynchronous
 * Begin operation, waiting on a ManualResetEvent that the callback sets, and returning what the
 * callback captured. Each wait is bounded (five seconds for the response, fifteen for the stream)
 * and yields null on timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace PritaRo
{
    public static class ExtensionMethods
    {
        public static WebResponse GetResponse(this WebRequest request)
        {
            var evt = new ManualResetEvent(false);
            WebResponse response = null;
            bool error = false;
            // The callback runs on another thread; response is assigned before Set, so the waiting
            // thread reads it only after the signal.
            request.BeginGetResponse(ar => {
                try {
                    response = request.EndGetResponse(ar);
                    evt.Set();
                }catch(Exception) {
                    error = true;
                }
            }, null);

            if (!evt.WaitOne(5000))
            {
                return null;
            }
            if(error)
            {
                return null;
            }
            return response;
        }

        public static Stream GetRequestStream(this WebRequest request)
        {
            var evt = new ManualResetEvent(false);
            Stream requestStream = null;

            request.BeginGetRequestStream(ar =>
            {
                try {
                    requestStream = request.EndGetRequestStream(ar);
                }catch(Exception) {
                    requestStream = null;
                }
                evt.Set();

            }, null);

            if (!evt.WaitOne(15000))
            {
                return null;
            }

            return requestStream;
        }
    }
}
