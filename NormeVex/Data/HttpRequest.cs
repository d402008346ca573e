/*
 * Small helpers around HttpWebRequest that fetch a URI, optionally with network credentials, and
 * return either the body text or the raw response.
 */
using MineRia;
using System;
using System.IO;
using System.Net;

namespace NormeVex.Data
{

    public static class HttpRequest
    {
        public static string SendRequest(Uri uri, string contentType = "GET", string userName = null, string password = null)
        {
            return SendRequest(uri.AbsoluteUri, contentType, userName, password);
        }

        /// <summary>
        /// Returns the whole response body, or null if creating, sending or reading the request
        /// throws. Such failures are not logged here.
        /// </summary>
        public static string SendRequest(string uri, string contentType = "GET", string userName = null, string password = null)
        {
            string res = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);

                // Credentials are attached when either name or password is given; a missing one is
                // passed as null.
                if (userName != null || password != null)
                {
                    request.Credentials = new NetworkCredential(userName, password);
                }

                // The contentType argument, "GET" by default, is sent as the Content-Type header.
                // The request method itself stays at its default.
                request.ContentType = contentType;

                using (var response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        res = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                res = null;
            }
            return res;
        }

        public static WebResponse Get(string uri, string userName = null, string password = null)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);

                if (userName != null || password != null)
                {
                    request.Credentials = new NetworkCredential(userName, password);
                }

                request.ContentType = "GET";

                // The caller owns the returned response and must dispose it. On failure the error
                // is logged and null is returned.
                return request.GetResponse();
            }
            catch (Exception err)
            {
                ErrorLog.Log("HttpRequest.Get", err);
            }
            return null;
        }

        public static string ReadResponse(WebResponse response)
        {
            if (response != null)
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            // A null response, as Get returns on failure, reads as an empty string.
            return string.Empty;
        }

    }
}
