// Stand-in for the WinForms control of the WebView2 browser runtime (Microsoft.Web.WebView2.WinForms.WebView2).
// It hosts the stand-in CoreWebView2 and shows the loaded document's HTML as read-only text.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox _text;
        private Uri _source;

        public WebView2()
        {
            _text = new TextBox();
            _text.Multiline = true;
            _text.ReadOnly = true;
            _text.ScrollBars = ScrollBars.Vertical;
            _text.Dock = DockStyle.Fill;
            this.Controls.Add(_text);
        }

        public bool AllowExternalDrop { get; set; } = true;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            get { return this.CoreWebView2 != null ? new Uri(this.CoreWebView2.Source) : _source; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                _source = value;
                if (this.CoreWebView2 != null)
                    this.CoreWebView2.Navigate(value.AbsoluteUri);
            }
        }

        /// <summary>
        /// Unlike the runtime control, which starts the browser and completes later, this builds
        /// the core at once and returns an already finished task, with a fresh environment when
        /// none is passed.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (this.CoreWebView2 == null)
            {
                this.CoreWebView2 = new CoreWebView2(environment ?? new CoreWebView2Environment(), this, Show);
                if (_source != null)
                    this.CoreWebView2.Navigate(_source.AbsoluteUri);
            }
            return Task.FromResult(0);
        }

        private void Show(string html)
        {
            _text.Text = html.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
