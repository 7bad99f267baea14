/*
 * A borderless window filled by one browser control. Its core browser object is created when the
 * form loads. showOnScreen moves the window onto a chosen monitor and maximizes it there.
 */
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace WelvaTix
{
    /// <summary>
    /// Pop-up window: a borderless browser that frmMain routes pop-ups to and moves onto a screen.
    /// </summary>
    public class frmFirst : Form
    {
        private WebView2 webView = new WebView2();

        public frmFirst()
        {
            this.webView.Dock = DockStyle.Fill;
            this.Controls.Add(this.webView);
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Load += new EventHandler(this.frmFirst_Load);
        }

        private async void frmFirst_Load(object sender, EventArgs e)
        {
            // Until this await has finished, GetWebView returns null, so callers must let the form
            // load before they use its browser.
            await webView.EnsureCoreWebView2Async();
        }

        public CoreWebView2 GetWebView()
        {
            return webView.CoreWebView2;
        }

        public void showOnScreen(int screen)
        {
            // The window is restored to Normal first so that the new bounds place it on the target
            // monitor before it is maximized there again.
            this.WindowState = FormWindowState.Normal;
            // The index is zero-based, so a screen number at or above Screen.AllScreens.Length
            // throws IndexOutOfRangeException.
            this.Bounds = Screen.AllScreens[screen].Bounds;
            this.WindowState = FormWindowState.Maximized;
        }
    }
}
