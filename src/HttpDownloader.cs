/*
 * Component that downloads a URL asynchronously with HttpWebRequest, passing each chunk read into
 * one 1 MiB buffer to a content listener and keeping a percent progress. Download starts the
 * request; the response callback records the total length and starts reading, and the read
 * callback keeps reading until progress reaches 100. Callbacks run off the main thread, so
 * finished and failed listeners are posted through SyncHelp, while the content listener is called
 * on the worker thread. Update counts time until the first read, times out, and destroys the
 * component once IsStopped holds; OnDestroy tells the destroy listener when the file did not
 * finish.
 */
using System;
using System.IO;
using System.Net;
using UnityEngine;
using Debug = UnityEngine.Debug;
using URandom = UnityEngine.Random;

namespace Jalledex
{
    public class HttpDownloader : Behaviour
    {
        public DownloadFinishedListener finishedListener;
        public DownloadContentListener contentListener;
        public DownloadFailedListener failedListener;
        public DownloadDestroyListener destroyListener;

        public delegate void DownloadContentListener(byte[] buffer, int length);
        public delegate void DownloadDestroyListener();
        public delegate void DownloadFailedListener(Exception e);
        public delegate void DownloadFinishedListener();

        /// <summary>
        /// The same array is handed to the content listener every time; only its first length bytes
        /// are valid, and only until the listener returns, because the next read starts after that.
        /// </summary>
        private byte[] buffer = new byte[1024 * 1024];

        /// <summary>
        /// Whole-number percent of fileLength, counting bytes from the resume offset.
        /// </summary>
        public int progress;

        /// <summary>
        /// Seconds without a first read before the request is dropped; zero or less disables the
        /// timeout.
        /// </summary>
        public float timeout = 10;

        protected HttpWebRequest request;

        protected HttpWebResponse reponse;

        protected Stream stream;

        /// <summary>
        /// Bytes already held from before; a positive value asks the server for the rest only.
        /// </summary>
        protected long downloadedStartOffset = 0;

        protected long fileLength;

        protected long downloadedCount;

        private float startTime;

        /// <summary>
        /// Becomes true on the first read callback, on timeout, or when no response will come.
        /// After that Update stops counting time.
        /// </summary>
        private bool isResponse = false;

        private void HttpRespCallback(IAsyncResult ar)
        {
            HttpDownloader self = ar.AsyncState as HttpDownloader;
            try
            {
                var request = self.request;
                // A resumed request with no response is taken as already complete, so the finished
                // listener is told rather than the failed one.
                if (!request.HaveResponse && self.downloadedStartOffset > 0)
                {
                    self.isResponse = true;
                    self.Close();
                    if (self.finishedListener != null)
                    {
                        SyncHelp.Instance.Run(()=> {
                            self.finishedListener();
                        });
                    }
                    return;
                }

                var response = request.EndGetResponse(ar);
                if (response != null)
                {
                    self.reponse = (HttpWebResponse)response;
                }
                // The server sends only the rest, so the total adds the offset back; e.g. offset
                // 400 and ContentLength 600 give 1000.
                self.fileLength = self.downloadedStartOffset + self.reponse.ContentLength;
                // The offset is counted only once, on the first response; with 400 of 1000
                // progress starts at 40.
                if (self.downloadedCount <= 0)
                {
                    self.downloadedCount += self.downloadedStartOffset;
                    if (self != null) self.progress = (int)(self.downloadedCount * 100 / self.fileLength);

                }

                Stream stream = self.reponse.GetResponseStream();
                self.stream = stream;
                stream.BeginRead(self.buffer, 0, self.buffer.Length, new AsyncCallback(HttpReadCallback), self);
            }
            catch (Exception e)
            {
                // No response will come, so Update stops waiting and lets the downloader go. The
                // stream is closed on the worker thread. The listener runs on the main thread,
                // unless the timeout dropped the request and has told it already.
                self.isResponse = true;
                self.Close();
                if (self.failedListener != null && self.request != null)
                {
                    SyncHelp.Instance.Run(() => {
                        self.failedListener(e);
                    });
                }
            }
        }

        private void HttpReadCallback(IAsyncResult ar)
        {
            HttpDownloader self = ar.AsyncState as HttpDownloader;
            try
            {
                self.isResponse = true;
                Stream stream = self.stream;
                int length = stream.EndRead(ar);
                if (length > 0)
                {
                    self.downloadedCount += length;
                    // The long product is divided before the int cast; e.g. 950 of 1000 gives 95.
                    var progress = (int)(self.downloadedCount * 100 / self.fileLength);
                    if (self.contentListener != null)
                    {
                        // Runs on the worker thread, not through SyncHelp.
                        self.contentListener(self.buffer, length);
                    }
                    if (self != null)
                    {
                        self.progress = progress;
                    }
                    
                    // Reading stops on reaching 100 percent, not on end of stream.
                    if (progress >= 100)
                    {
                        self.Close();
                        if (self.finishedListener != null)
                        {
                            SyncHelp.Instance.Run(() => {
                                self.finishedListener();
                            });
                        }
                    }
                    else stream.BeginRead(self.buffer, 0, self.buffer.Length, new AsyncCallback(HttpReadCallback), self);
                    return;
                }
                // A zero-length read before 100 percent is treated as a failure.
                throw new Exception("Http can't be readed!");
            }
            catch (Exception e)
            {
                // As in HttpRespCallback; dropping the request then lets Update remove this
                // downloader.
                self.Close();
                if (self.failedListener != null && self.request != null)
                {
                    SyncHelp.Instance.Run(() => {
                        self.failedListener(e);
                    });
                }
                // Dropping the request makes IsStopped true, since isResponse is already set, so
                // Update destroys the component.
                self.request = null;
            }
        }

        public string downloadUrl { get; internal set; }

        public bool IsStopped()
        {
            // Stopped means the wait has ended and either every byte arrived or the request was
            // dropped.
            return isResponse && (IsFinish() || request == null);
        }

        public bool IsFinish()
        {
            // Both counters start at zero, so this also holds before a response has set
            // fileLength.
            return fileLength == downloadedCount;
        }

        /// <summary>
        /// Fields are nulled as they close, so calling Close again does nothing; the request itself
        /// is left as it is.
        /// </summary>
        public void Close()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
            if (reponse != null)
            {
                reponse.Close();
                reponse = null;
            }
        }

        /// <summary>
        /// Runs from Update on the main thread, so the listener is called directly. The request is
        /// dropped before it is aborted, so a late answer is never read and nothing more is told.
        /// </summary>
        void OnTimeout()
        {
            HttpWebRequest timedOut = request;
            request = null;
            if (timedOut != null)
            {
                timedOut.Abort();
            }
            Close();
            if (failedListener != null)
            {
                failedListener(new Exception("Http Time Out"));
            }
        }

        public void Download(string downloadUrl, DownloadContentListener contentListener, DownloadFinishedListener finishedListener, DownloadFailedListener failedListener, DownloadDestroyListener destroyListener, long downloadedStartOffset = 0, float timeout = 10.0f, bool isGet = true)
        {
            Close();
            isResponse = false;
            this.downloadUrl = downloadUrl;
            this.downloadedStartOffset = downloadedStartOffset;
            this.timeout = timeout;
            this.contentListener = contentListener;
            this.finishedListener = finishedListener;
            this.failedListener = failedListener;
            this.destroyListener = destroyListener;

            // These ServicePointManager settings are process-wide and apply to every later
            // request, not just this one.
            ServicePointManager.DefaultConnectionLimit = 2;
            ServicePointManager.Expect100Continue = false;

            WebRequest.DefaultWebProxy = null;

            request = (HttpWebRequest)WebRequest.Create(downloadUrl);
            request.KeepAlive = false;
            request.Proxy = null;

            if (!isGet)
            {
                request.Method = "POST";
            }
            if (downloadedStartOffset > 0)
            {
                // The offset is cast to int, so it has to stay below 2^31 bytes.
                request.AddRange((int)downloadedStartOffset);
            }
            request.BeginGetResponse(new AsyncCallback(HttpRespCallback), this);
        }

        void Update()
        {
            if (!isResponse && timeout > 0)
            {
                startTime += Time.deltaTime;
                if (startTime > timeout)
                {
                    OnTimeout();
                    // Set after OnTimeout, which has already dropped the request, so IsStopped is
                    // true in the same frame.
                    isResponse = true;
                }
            }
            if (IsStopped())
            {
                Destroy(this);
            }
        }

        void OnDestroy()
        {
            Close();
            if (destroyListener != null && !IsFinish())
            {
                // Only a download that ends short of fileLength reports here.
                destroyListener();
            }
        }
    }
}
