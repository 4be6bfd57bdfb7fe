/*
 * Tests the text and file downloader components against an HttpListener on a loopback port,
 * advancing frames until their callbacks fire. The constructor finds a free port by briefly
 * opening a TcpListener on port 0, then starts a background thread that answers requests. That
 * thread shares two fields with the tests: `range` holds the last Range header and `slow` holds
 * the unanswered /slow request. /cut declares five more bytes than it sends and then aborts, so
 * the client gets a truncated body. Dispose closes the listener, and that ends the serving loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Jalledex.Tests
{
    /// <summary>
    /// Downloads from an HttpListener on this machine: /text and /file serve Body (honouring a
    /// "bytes=N-" range), /slow is held for the test to answer, anything else is 404.
    /// </summary>
    public class HttpTests : IDisposable
    {
        // Frames run faster than real time here, so the timeout is counted in frame time that
        // outlasts a slow first request.
        const float Patience = 600;
        /// <summary>
        /// The body holds non-ASCII characters, so its UTF-8 byte length is greater than its
        /// character count; every offset and length below is in bytes.
        /// </summary>
        static readonly byte[] Body = Encoding.UTF8.GetBytes("下载的内容, 0123456789 abcdefghij");
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        /// <summary>
        /// Written by the serving thread on each /text or /file request, and null when the request
        /// had no Range header; the tests read it only after a download has ended.
        /// </summary>
        string range;
        /// <summary>
        /// Holds the /slow request without a reply, so a test can decide when, or whether, to
        /// answer it.
        /// </summary>
        HttpListenerContext slow;

        public HttpTests()
        {
            Harness.Restart();
            // Port 0 makes the system pick a free port; the probe is stopped before the
            // HttpListener registers a prefix with that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the test process alive if the loop never ends.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives; after Dispose closes the listener
                    // it throws, and the catch returns to end the thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                if (path == "/slow")
                {
                    // The response is left open, so the client keeps waiting until the test
                    // answers or its own timeout fires.
                    slow = context;
                    continue;
                }
                if (path == "/cut")
                {
                    context.Response.ContentLength64 = Body.Length + 5;
                    context.Response.OutputStream.Write(Body, 0, Body.Length);
                    // Abort drops the connection after Body.Length bytes, five short of the
                    // declared length, so the client cannot read a complete body.
                    context.Response.Abort();
                    continue;
                }
                if (path != "/text" && path != "/file")
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                range = context.Request.Headers["Range"];
                // For "bytes=10-", Substring(6) skips "bytes=" to leave "10-", and TrimEnd('-')
                // leaves "10"; with no header the body is sent from byte 0.
                int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                // Status 206 is set only for a nonzero offset, so "bytes=0-" gets a plain 200 with
                // the whole body.
                if (from > 0)
                    context.Response.StatusCode = 206;
                // The declared length is the remaining byte count, so a request from offset 10
                // gets Body.Length - 10 bytes.
                context.Response.ContentLength64 = Body.Length - from;
                context.Response.OutputStream.Write(Body, from, Body.Length - from);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void TextDownloadArrivesOnTheMainThreadAndTheDownloaderGoes()
        {
            HttpTextDownloader downloader = new GameObject("text").AddComponent<HttpTextDownloader>();
            string text = null;
            Exception failed = null;
            // The text downloader takes the failure callback before the result callback; the file
            // downloader takes its finished callback first.
            downloader.Download(url + "text", e => failed = e, t => text = t, Patience);
            Assert.True(Harness.RunUntil(() => text != null || failed != null));
            Assert.Null(failed);
            Assert.Equal(Encoding.UTF8.GetString(Body), text);
            StandIn.Frames(2);
            // Unity's overloaded == treats a destroyed component as null, which shows the
            // downloader removed itself within two frames of finishing.
            Assert.True(downloader == null);
        }

        [Fact]
        public void FileDownloadResumesWithARangeRequest()
        {
            string file = Path.Combine(Harness.Streaming, "download.bin");
            // Writing the first 10 bytes beforehand makes the next download a resume instead of a
            // fresh fetch.
            File.WriteAllBytes(file, Body.Take(10).ToArray());
            HttpFileDownloader downloader = new GameObject("file").AddComponent<HttpFileDownloader>();
            bool finished = false;
            Exception failed = null;
            downloader.Download(file, url + "file", () => finished = true, e => failed = e, Patience);
            Assert.True(Harness.RunUntil(() => finished || failed != null));
            Assert.Null(failed);
            // The resume asked for bytes from offset 10, the size of the partial file, and the
            // file now holds the full body.
            Assert.Equal("bytes=10-", range);
            Assert.Equal(Body, File.ReadAllBytes(file));

            downloader = new GameObject("again").AddComponent<HttpFileDownloader>();
            finished = false;
            // With the extra true argument, no Range header is sent (range is null), yet the file
            // still equals Body, so it was rewritten from the start and not appended to.
            downloader.Download(file, url + "file", () => finished = true, e => failed = e, Patience, true);
            Assert.True(Harness.RunUntil(() => finished || failed != null));
            Assert.Null(failed);
            Assert.Null(range);
            Assert.Equal(Body, File.ReadAllBytes(file));

            // Resuming from a port nothing listens on ends with the finished call alone.
            listener.Close();
            downloader = new GameObject("closed").AddComponent<HttpFileDownloader>();
            finished = false;
            downloader.Download(file, url + "file", () => finished = true, e => failed = e, Patience);
            Assert.True(Harness.RunUntil(() => finished));
            // A very short timeout makes any timer still pending fire within the next two frames;
            // failed staying null shows that nothing reports after the finished call.
            downloader.timeout = 0.01f;
            StandIn.Frames(2);
            Assert.Null(failed);
            Assert.True(downloader == null);
        }

        [Fact]
        public void FailedRequestAndTimeoutReachTheFailedListener()
        {
            Exception missing = null;
            int failures = 0;
            string text = null;
            HttpTextDownloader downloader = new GameObject("missing").AddComponent<HttpTextDownloader>();
            downloader.Download(url + "missing", e => { missing = e; failures++; }, t => text = t, Patience);
            Assert.True(Harness.RunUntil(() => missing != null));
            // The 404 from the server reaches the failure callback as a WebException.
            Assert.IsType<WebException>(missing);
            Assert.Null(text);
            downloader.timeout = 0.01f;
            StandIn.Frames(2);
            // The count is still 1, so the timeout set after the failure produced no second
            // report.
            Assert.Equal(1, failures);
            Assert.True(downloader == null);

            downloader = new GameObject("cut").AddComponent<HttpTextDownloader>();
            downloader.Download(url + "cut", e => { missing = e; failures++; }, t => text = t, Patience);
            // The truncated /cut response is the second failure.
            Assert.True(Harness.RunUntil(() => failures == 2));
            StandIn.Frames(2);
            Assert.True(downloader == null);

            Exception late = null;
            new GameObject("slow").AddComponent<HttpTextDownloader>().Download(url + "slow", e => { late = e; failures++; }, t => text = t, 0.2f);
            // This is a real-time wait of up to ten seconds for the serving thread to park the
            // request, independent of frame time.
            Assert.True(SpinWait.SpinUntil(() => slow != null, 10000));
            StandIn.Frames(10);
            // Ten frames are not enough for the 0.2 limit to expire, but fifteen are, and the
            // timeout reports an exception with the message "Http Time Out".
            Assert.Null(late);
            StandIn.Frames(5);
            Assert.Equal("Http Time Out", late.Message);

            // An answer after the timeout is never read.
            try
            {
                slow.Response.ContentLength64 = Body.Length;
                slow.Response.OutputStream.Write(Body, 0, Body.Length);
                slow.Response.Close();
            }
            catch (Exception)
            {
            }
            // RunUntil returns false here: within 200 the text callback never fires, and failures
            // stays at 3, one each for the 404, the cut and the timeout.
            Assert.False(Harness.RunUntil(() => text != null, 200));
            Assert.Equal(3, failures);
        }
    }
}
