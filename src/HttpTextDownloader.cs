/*
 * Downloads a URL into memory and hands the result to the caller as a string. Every received chunk
 * is appended to a byte list. On finish, the list is converted with Util.BytesToString and passed
 * to textFinishedListener. Failures go directly to the caller's failed listener, and no destroy
 * handler is given.
 */
using System.Collections.Generic;


namespace Jalledex
{
    public class HttpTextDownloader : HttpDownloader
    {
        /// <summary>
        /// 下载完成后接收字符串监听器
        /// </summary>
        /// <param name="text">Text.</param>
        public delegate void DownloadTextFinishedListener( string text );

        /// <summary>
        /// 文本下载
        /// </summary>
        /// <param name="downloadUrl">Download Url.</param>
        /// <param name="failedListener">Failed listener.</param>
        /// <param name="textFinishedListener">Text finished listener.</param>
        public void Download( string downloadUrl, DownloadFailedListener failedListener,  DownloadTextFinishedListener textFinishedListener, float timeout = 10, bool isGet = true){
            List<byte> received = new List<byte>();
            DownloadContentListener contentListener = (buffer, length) => {

                // Only length bytes are copied, because the rest of buffer is not part of this
                // chunk.
                for (int i = 0; i < length; i++)
                {
                    received.Add(buffer[i]);
                }
                    
            };

            DownloadFinishedListener finishedListener = () => {
                if (textFinishedListener != null)
                    textFinishedListener(Util.BytesToString(received.ToArray()));
            };

            // Passes start offset 0 because nothing is kept between calls, and the request method
            // follows isGet.
            Download(downloadUrl, contentListener, finishedListener, failedListener, null, 0, timeout, isGet );
        }
    }
}
