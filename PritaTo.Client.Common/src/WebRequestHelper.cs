/*
 * Sends a string as an HTTP POST body to a set URL and returns the response body as text,
 * recording the status code in HttpCode. Error responses do not throw: their body is returned and
 * their status stored, so callers must check HttpCode after each Post.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PritaTo.Client.Common
{
    public class WebRequestHelper
    {
        /// <summary>
        /// Any use of this constructor fails compilation, because the Obsolete attribute has its
        /// error flag set.
        /// </summary>
        [Obsolete("Do not use.  Only for mocking during unit tests.", true)]
        public WebRequestHelper()
        {
        }

        public WebRequestHelper(string url)
        {
            _url = url;
        }

        private HttpStatusCode _httpCode;
        private string _url;

        private string _userAgent;

        public virtual string Url
        {
            get
            {

                return _url;
            }
            set
            {
                _url = value;
            }
        }

        public virtual HttpStatusCode HttpCode
        {
            get
            {
                return _httpCode;
            }
        }

        public virtual string UserAgent
        {
            get
            {
                return _userAgent;
            }
            set
            {
                _userAgent = value;
            }
        }

        private string _requestContentType;
        public virtual string RequestContentType
        {
            get
            {
                return _requestContentType;
            }
            set
            {
                _requestContentType = value;
            }
        }

        public virtual string Post(string postData)
        {
            if(String.IsNullOrEmpty(_url))
            {
                throw new InvalidOperationException("Url must be specified.");
            }
            if(!Uri.IsWellFormedUriString(_url, UriKind.Absolute))
            {
                throw new InvalidOperationException("Url must be absolute.");
            }
            // The length header below uses the UTF-8 byte count, which differs from the character
            // count for non-ASCII text; 'é' is one character but two bytes.
            var postBytes = Encoding.UTF8.GetBytes(postData);

            // This sets the protocol for the whole process, not just this request, so later
            // requests through ServicePointManager also use TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var webRequest = (HttpWebRequest)(WebRequest.Create(_url));
            webRequest.Method = "POST";
            if (!String.IsNullOrEmpty(_userAgent))
            {
                webRequest.UserAgent = _userAgent;
            }
            webRequest.ContentLength = postBytes.Length;
            if (!String.IsNullOrEmpty(_requestContentType))
            {
                webRequest.ContentType = _requestContentType;
            }
            using (var dataStream = webRequest.GetRequestStream())
            {
                dataStream.Write(postBytes, 0, postBytes.Length);
            }
            HttpWebResponse response;
            try
            {
                using (var webResponse = webRequest.GetResponse())
                {
                    using (var responseStream = webResponse.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(responseStream))
                        {
                            // Any response that GetResponse returns without throwing is recorded
                            // as OK, whatever its actual 2xx code.
                            _httpCode = HttpStatusCode.OK;
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws WebException for error status codes. In that case
                // ex.Response holds the server reply, such as a 404 page, whose code is stored and
                // whose body is returned as a normal result.
                response = (HttpWebResponse)ex.Response;
                if (response != null)
                {
                    _httpCode = response.StatusCode;
                    try
                    {
                        using (var errorStream = response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(errorStream))
                            {
                                string resp = sr.ReadToEnd();
                                return resp;
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        // If reading the error body fails, a new exception is thrown with that
                        // failure's message and the original WebException as inner.
                        throw new Exception(ex2.Message, ex);
                    }
                }
                // With no response at all, such as a connection failure, the exception is rethrown
                // and HttpCode keeps its previous value.
                throw;
            }
        }
    }
}
