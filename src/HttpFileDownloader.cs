/*
 * Downloads a URL into a local file and can resume an earlier partial download. An existing file
 * is reopened for appending, and its length is passed to the base Download as the bytes already
 * saved. When forceRestart is set, the file is deleted first and the download starts from zero.
 * The shared FileStream is captured by every wrapped callback, and whichever of finish, failure or
 * destroy runs first closes it.
 */
using System;

using System.IO;

namespace Jalledex
{
    //文件下载
    public class HttpFileDownloader : HttpDownloader
    {
        public void Download(string downloadFilePath, string downloadUrl, DownloadFinishedListener finishedListener, DownloadFailedListener failedListener, float timeout = 10, bool forceRestart = false)
        {
            FileStream fs;
            long curSize = 0;

            bool fileExist = File.Exists( downloadFilePath );
            // forceRestart deletes any partial file and clears fileExist, so the branch below
            // creates a fresh file with curSize 0.
            if (forceRestart) {
                if (fileExist)
                    File.Delete (downloadFilePath);

                fileExist = false;
            }

            if ( fileExist){
                
                // Append mode puts new writes after the existing bytes, so fs.Length counts what
                // is already saved; a 4096-byte partial file gives curSize 4096.
                fs = new FileStream(downloadFilePath, FileMode.Append);
                curSize = fs.Length;

            }else{

                fs = new FileStream(downloadFilePath, FileMode.Create);
                curSize = 0;

            }

            // Each chunk goes straight to disk, and only the first length bytes of buffer are
            // written.
            DownloadContentListener contentListener = (buffer, length) => {
                fs.Write(buffer, 0, length);
            };

            // The stream is closed before finishedListener runs. The finally block still calls the
            // caller's listener if Close throws.
            DownloadFinishedListener fileFinishedListener = () => {
                try
                {
                    if (fs != null){
                        fs.Close();
                        fs = null;
                    }
                }
                catch(Exception e)
                {
                    Debugger.Error(e.ToString());
                }
                finally{
                    if (finishedListener != null)
                        finishedListener();
                }
            };

            // Failure closes the file the same way and then forwards the error to the caller's
            // listener, keeping whatever bytes were written for a later resume.
            DownloadFailedListener fileFailedListener = (e) => {
                try
                {
                    if (fs != null){
                        fs.Close();
                        fs = null;
                    }
                }
                catch(Exception ex)
                {
                    Debugger.Error(ex.ToString());
                }
                finally{
                    if (failedListener != null)
                        failedListener(e);
                }
            };

            // Destroy closes the stream without notifying the caller. Setting fs to null in every
            // handler means only the first closer acts.
            DownloadDestroyListener fileDestroyListener = () => {
                try{
                    if (fs != null){
                        fs.Close();
                        fs = null;
                    }
                }
                catch(Exception e)
                {
                    Debugger.Error(e.ToString());
                }
            };

            // curSize tells the base downloader how many bytes are already on disk.
            Download( downloadUrl, contentListener, fileFinishedListener, fileFailedListener, fileDestroyListener, curSize, timeout, true);
        }
    }
}
