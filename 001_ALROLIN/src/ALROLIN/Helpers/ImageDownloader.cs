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
            DownloadImageFile(ALROLIN_Client.serverurl + "images/Soudure_Profils.png", Path.Combine(ALROLIN_Client.datadir, "Soudure_Profils.png"));
            DownloadImageFile(ALROLIN_Client.serverurl + "images/Soudure_Nuances.png", Path.Combine(ALROLIN_Client.datadir, "Soudure_Nuances.png"));
            DownloadImageFile(ALROLIN_Client.serverurl + "images/Identification.png", Path.Combine(ALROLIN_Client.datadir, "Identification.png"));
            DownloadImageFile(ALROLIN_Client.serverurl + "images/Procedes.png", Path.Combine(ALROLIN_Client.datadir, "Procedes.png"));
            DownloadImageFile(ALROLIN_Client.serverurl + "images/Defauts_metalo.png", Path.Combine(ALROLIN_Client.datadir, "Defauts_metalo.png"));
        }

        public  bool DownloadImageFile(string uri, string fileName)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                return false;
            }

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
