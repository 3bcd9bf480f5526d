/*
 * Fetches five image files from the server into the local data directory over HTTP. DownloadImages
 * builds each source URL by appending a path constant to ALROLIN_Client.serverurl, and each target
 * path by combining ALROLIN_Client.datadir with a file-name constant. It then calls
 * DownloadImageFile for each pair in turn. That method returns a success flag, which
 * DownloadImages does not check, so one failed download does not stop the others.
 */
using System;
using System.Net;
using System.IO;
using ALROLIN.Models;

namespace ALROLIN.Helpers
{
    public class ImageDownloader
    {

        public void DownloadImages()
        {
            DownloadImageFile(ALROLIN_Client.serverurl + DataIOHelper.PATH_IMAGE_PROFILS, Path.Combine(ALROLIN_Client.datadir, DataIOHelper.FILE_IMAGE_PROFILS));
            DownloadImageFile(ALROLIN_Client.serverurl + DataIOHelper.PATH_IMAGE_NUANCES, Path.Combine(ALROLIN_Client.datadir, DataIOHelper.FILE_IMAGE_NUANCES));
            DownloadImageFile(ALROLIN_Client.serverurl + DataIOHelper.PATH_IMAGE_IDENTIFICATION, Path.Combine(ALROLIN_Client.datadir, DataIOHelper.FILE_IMAGE_IDENTIFICATION));
            DownloadImageFile(ALROLIN_Client.serverurl + DataIOHelper.PATH_IMAGE_PROCEDES, Path.Combine(ALROLIN_Client.datadir, DataIOHelper.FILE_IMAGE_PROCEDES));
            DownloadImageFile(ALROLIN_Client.serverurl + DataIOHelper.PATH_IMAGE_DEFAUTS, Path.Combine(ALROLIN_Client.datadir, DataIOHelper.FILE_IMAGE_DEFAUTS));
        }

        public  bool DownloadImageFile(string uri, string fileName)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            HttpWebResponse response;
            try
            {
                // GetResponse throws a WebException for error statuses such as 404 or 500 and for
                // network failures. Every exception ends here as false, with no file written.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                return false;
            }

            // A file is written only for status 200, 301 or 302 with a Content-Type that begins
            // with "image" in any case, so "IMAGE/PNG" also matches. Anything else falls through
            // to return false.
            if (response.StatusCode == HttpStatusCode.OK ||
                response.StatusCode == HttpStatusCode.Moved ||
                response.StatusCode == HttpStatusCode.Found)
            {

                // if the remote file was found, download oit
                if (response.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream inputStream = response.GetResponseStream())
                    using (Stream outputStream = File.Create(fileName))
                    {
                        byte[] buffer = new byte[4096];
                        int bytesRead;
                        // Copies 4096 bytes at a time until Read returns 0 at the end of the
                        // stream. That last pass writes zero bytes.
                        do
                        {
                            bytesRead = inputStream.Read(buffer, 0, buffer.Length);
                            outputStream.Write(buffer, 0, bytesRead);
                        } while (bytesRead != 0);
                    }
                    return true;
                }
            }
            response.Close();
            return false;
        }

    }
}
