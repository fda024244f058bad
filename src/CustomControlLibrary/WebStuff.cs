using System;
using System.IO;
using System.Net;

namespace CustomControlLibrary
{
    /// <summary>
    /// Small web helpers.
    /// </summary>
    public static class WebStuff
    {
        /// <summary>
        /// Reads the page at url through the default proxy with a short timeout. Returns the body
        /// and "OK" in res; on any failure returns "" and the error in res.
        /// </summary>
        public static string GetWebContent(string url, out string res)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 5000;
                request.ReadWriteTimeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string content = reader.ReadToEnd();
                    res = "OK";
                    return content;
                }
            }
            catch (Exception e)
            {
                res = e.Message;
                return "";
            }
        }
    }
}
