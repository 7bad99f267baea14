// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2), whose Edge renderer cannot run
// under Mono: only the members this project calls. It renders no page; it shows the address it holds.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Settings
    {
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public CoreWebView2 NewWindow { get; set; }
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 view;

        internal CoreWebView2(WinForms.WebView2 view)
        {
            this.view = view;
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<object> WindowCloseRequested;

        public void Navigate(string uri)
        {
            view.Source = new Uri(uri);
        }

        /// <summary>Acts as the page's window.open(uri).</summary>
        public void OpenWindow(string uri)
        {
            CoreWebView2NewWindowRequestedEventArgs e = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri };
            NewWindowRequested?.Invoke(this, e);
            if (e.NewWindow != null) { e.NewWindow.Navigate(uri); return; }

            // Unrouted, WebView2 opens the address in a plain window of its own.
            WinForms.WebView2 popup = new WinForms.WebView2 { Dock = DockStyle.Fill, Source = new Uri(uri) };
            Form form = new Form();
            form.Controls.Add(popup);
            form.Show();
            popup.EnsureCoreWebView2Async();
        }

        /// <summary>Acts as the page's window.close().</summary>
        public void Close()
        {
            WindowCloseRequested?.Invoke(this, null);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control
    {
        private Uri source;

        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>The scripts given to ExecuteScriptAsync, in order; none of them runs.</summary>
        public List<string> Scripts { get; } = new List<string>();

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public Uri Source
        {
            get { return source; }
            set { source = value; if (CoreWebView2 != null) { Load(); } }
        }

        public Task EnsureCoreWebView2Async()
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(this);
                if (source != null) { Load(); }
            }
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            Scripts.Add(script);
            return Task.FromResult("null");
        }

        // A navigation completes later on the UI thread, as with the real control.
        private async void Load()
        {
            await Task.Yield();
            Invalidate();
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, source?.AbsoluteUri, Font, ClientRectangle, ForeColor);
        }
    }
}
