// Stand-in for the core API of the WebView2 browser runtime (Microsoft.Web.WebView2.Core), which cannot run here.
// Navigating fetches the page over HTTP, follows redirects one hop at a time and raises the runtime's
// navigation events on the UI thread; there is no script engine and no rendering, the HTML is shown as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        internal readonly CookieContainer Cookies = new CookieContainer();

        internal CoreWebView2Environment()
        {
        }

        /// <summary>
        /// Both folder arguments are ignored here, while the runtime uses them to find the browser
        /// and to keep profile data; each environment only holds an in-memory cookie container.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            return Task.Run(() => new CoreWebView2Environment());
        }

        /// <summary>
        /// This gives a fixed text, not the version of an installed runtime.
        /// </summary>
        public static string GetAvailableBrowserVersionString()
        {
            return "0.0 (stand-in: HTTP fetch, text view)";
        }

        /// <summary>
        /// The Headers argument is dropped, unlike the runtime, which applies it to the response.
        /// </summary>
        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream Content, int StatusCode, string ReasonPhrase, string Headers)
        {
            return new CoreWebView2WebResourceResponse { Content = Content, StatusCode = StatusCode, ReasonPhrase = ReasonPhrase };
        }
    }

    public class CoreWebView2
    {
        private const int MaxRedirects = 20;

        private readonly Control _owner;
        private readonly Action<string> _show;
        private readonly List<Regex> _filters = new List<Regex>();
        private string _document = "";
        private int _navigation;

        internal CoreWebView2(CoreWebView2Environment environment, Control owner, Action<string> show)
        {
            this.Environment = environment;
            this.Settings = new CoreWebView2Settings();
            _owner = owner;
            _show = show;
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        /// <summary>
        /// This stub never raises NewWindowRequested or WebMessageReceived; the runtime raises them
        /// when a page opens a new window or posts a web message.
        /// </summary>
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public CoreWebView2Environment Environment { get; }

        public CoreWebView2Settings Settings { get; }

        public string Source { get; private set; } = "about:blank";

        public string DocumentTitle { get; private set; } = "";

        public void Navigate(string uri)
        {
            Load(new Uri(uri).AbsoluteUri, null);
        }

        public void NavigateToString(string htmlContent)
        {
            Load("data:text/html;charset=utf-8;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(htmlContent)), htmlContent);
        }

        /// <summary>
        /// The resource context argument is ignored, so every request whose URI matches the
        /// wildcard pattern is offered to WebResourceRequested.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext)
        {
            _filters.Add(new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase));
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            // Without a script engine only the document's markup can be read back; any other script yields null.
            if (javaScript.Trim() == "document.documentElement.outerHTML")
                return Task.FromResult(HttpUtility.JavaScriptStringEncode(_document, true));
            return Task.FromResult("null");
        }

        private async void Load(string uri, string html)
        {
            int navigation = ++_navigation;
            Page page;
            for (int hop = 0; ; hop++)
            {
                var starting = new CoreWebView2NavigationStartingEventArgs(uri);
                NavigationStarting?.Invoke(this, starting);
                if (starting.Cancel)
                {
                    NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.OperationCanceled));
                    return;
                }
                if (html != null)
                {
                    page = new Page { Status = 200, Html = html };
                    uri = "about:blank";
                    break;
                }

                page = FromFilter(uri);
                if (page == null)
                {
                    string target = uri;
                    page = await Task.Run(() => Fetch(target, this.Environment.Cookies));
                }
                if (navigation != _navigation || _owner.IsDisposed)
                    return;
                if (page.Location == null || page.Status / 100 != 3)
                    break;
                if (hop == MaxRedirects)
                {
                    page = new Page { Error = CoreWebView2WebErrorStatus.RedirectFailed };
                    break;
                }
                uri = new Uri(new Uri(uri), page.Location).AbsoluteUri;
            }

            _document = page.Html ?? "";
            Match title = Regex.Match(_document, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            this.Source = uri;
            this.DocumentTitle = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : uri;
            _show(page.Html ?? "Cannot open " + uri + ": " + page.Error);
            SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
            bool success = page.Status >= 200 && page.Status < 400;
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(success, page.Error));
        }

        private Page FromFilter(string uri)
        {
            if (!_filters.Exists(f => f.IsMatch(uri)))
                return null;
            var e = new CoreWebView2WebResourceRequestedEventArgs(uri);
            WebResourceRequested?.Invoke(this, e);
            if (e.Response == null)
                return null;
            string html = "";
            if (e.Response.Content != null)
            {
                using (var reader = new StreamReader(e.Response.Content))
                    html = reader.ReadToEnd();
            }
            return new Page { Status = e.Response.StatusCode, Html = html };
        }

        private static Page Fetch(string uri, CookieContainer cookies)
        {
            if (uri == "about:blank")
                return new Page { Status = 200, Html = "" };

            HttpWebResponse response;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = false;
                request.CookieContainer = cookies;
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            catch (WebException ex)
            {
                var error = ex.Status == WebExceptionStatus.NameResolutionFailure ? CoreWebView2WebErrorStatus.HostNameNotResolved
                    : ex.Status == WebExceptionStatus.ConnectFailure ? CoreWebView2WebErrorStatus.CannotConnect
                    : ex.Status == WebExceptionStatus.Timeout ? CoreWebView2WebErrorStatus.Timeout
                    : CoreWebView2WebErrorStatus.Unknown;
                return new Page { Error = error };
            }
            catch (Exception)
            {
                // A scheme that is not http or https.
                return new Page { Error = CoreWebView2WebErrorStatus.Unknown };
            }

            // The body is always read as UTF-8, whatever charset the response declares, while the
            // runtime honors the declared encoding.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new Page
                {
                    Status = (int)response.StatusCode,
                    Location = response.Headers[HttpResponseHeader.Location],
                    Html = reader.ReadToEnd()
                };
            }
        }

        private sealed class Page
        {
            public int Status;
            public string Location;
            public string Html;
            public CoreWebView2WebErrorStatus Error;
        }
    }

    /// <summary>
    /// None of these settings is read by this stub, so changing them has no effect, unlike in the
    /// runtime.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public enum CoreWebView2WebErrorStatus
    {
        Unknown = 0,
        Timeout = 7,
        CannotConnect = 12,
        HostNameNotResolved = 13,
        OperationCanceled = 14,
        RedirectFailed = 15
    }

    public enum CoreWebView2WebResourceContext
    {
        All = 0
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            this.Uri = uri;
        }

        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
        {
            this.IsSuccess = isSuccess;
            this.WebErrorStatus = webErrorStatus;
        }

        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri)
        {
            this.Uri = uri;
        }

        public string Uri { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            _message = message;
        }

        public string TryGetWebMessageAsString()
        {
            return _message;
        }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(string uri)
        {
            this.Request = new CoreWebView2WebResourceRequest(uri);
        }

        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri)
        {
            this.Uri = uri;
        }

        public string Uri { get; }
    }

    public class CoreWebView2WebResourceResponse
    {
        internal CoreWebView2WebResourceResponse()
        {
        }

        public Stream Content { get; internal set; }
        public int StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; }
    }
}
