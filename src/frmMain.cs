/*
 * Hosts a kiosk-style WebView2 browser whose start page, proxy, helper process and monitor indices
 * come from config.xml beside the executable. Load reads the config, optionally starts the helper
 * process and checks connectivity, then wires the browser so popups open inside two pre-created
 * forms, each placed on its configured screen. A keyboard hook catches Alt+S to open the settings
 * window and Alt+F11 to switch both popup forms between framed and borderless-maximized. Saved
 * settings flow back through Form_OnSaveSettings, which changes the start page and the screen
 * indices used for later popups.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using System.Xml;
using System.Net;

namespace WelvaTix
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Only active while this form is active; OnActivated and OnDeactivate switch it, and
        /// closing switches it off.
        /// </summary>
        private Hook hook = new Hook();

        /// <summary>
        /// Created once and reused for every popup, so their WebView controls keep the same
        /// instances across openings.
        /// </summary>
        private frmFirst firstForm = new frmFirst();
        private frmSecond secondForm = new frmSecond();

        private bool IsF11 = false;
        private bool gate = false;

        private Microsoft.Web.WebView2.WinForms.WebView2 webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
        
        private Process p;

        /// <summary>
        /// Screen indices handed to showOnScreen; they stay 0 when the config attribute is empty.
        /// </summary>
        private int firstScreen = 0;
        private int secondScreen = 0;

        private bool isToggleF11 = false;

        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs config loading before browser setup; a config error is logged and shown, but
        /// browser setup is still attempted with whatever values were read before the error.
        /// </summary>
        private async void frmMain_Load(object sender, EventArgs e)
        {
            string tmpUrl = "";
            string tmpProxy = "";

            foreach (Screen s in Screen.AllScreens)
            {
                Global.Log(s.DeviceName + "   " + s.Primary.ToString() + "   " + s.WorkingArea.Width.ToString() + "*" + s.WorkingArea.Height.ToString());
            }

            try
            {

                #region KEYBOARD HOOK
                Hook.KeyAction += new Hook.Notify(Hook_KeyAction);
                #endregion

                #region BROWSER
                this.webView21.Dock = DockStyle.Fill;
                this.Controls.Add(this.webView21);
                #endregion

                #region CONFIGURATION

                XmlDocument doc = new XmlDocument();
                doc.Load(System.Windows.Forms.Application.StartupPath + "\\config.xml");
                XmlNode nodeSettings = doc.SelectSingleNode("//settings");

                tmpUrl = nodeSettings.Attributes["url"].Value;
                tmpProxy = nodeSettings.Attributes["proxy"].Value;

                // An empty url shows a blank page and starts the one-shot 1000 ms timer, which
                // then opens the settings window.
                if (string.IsNullOrEmpty(tmpUrl)) { tmpUrl = "about:blank"; timer.Enabled = true; }

                string agent = doc.SelectSingleNode("//agent").Attributes["path"].Value;

                if (!String.IsNullOrEmpty(agent))
                {
                    try
                    {
                        p = Process.Start(agent, "sparkagent://none?display=hidden&scheme=https");
                    }
                    catch (Exception ex)
                    {
                        Global.Log("Start agent: " + ex.Message);
                        MessageBox.Show("Der Prozess " + agent + " konnte nicht gestartet werden");
                    }
                }

                XmlNode nodeMonitor = doc.SelectSingleNode("//monitor");

                if (nodeMonitor.Attributes["first"].Value != "")
                {
                    this.firstScreen = Convert.ToInt32(nodeMonitor.Attributes["first"].Value);
                }
                if (nodeMonitor.Attributes["second"].Value != "")
                {
                    this.secondScreen = Convert.ToInt32(nodeMonitor.Attributes["second"].Value);
                }

                XmlNode nodeCheck = doc.SelectSingleNode("//check");

                if (nodeCheck.Attributes["internet"].Value == "1")
                {
                    string checkUrl = "https://www.google.de";

                    if (!string.IsNullOrEmpty(nodeCheck.Attributes["url"].Value)) { checkUrl = nodeCheck.Attributes["url"].Value; }

                    // Returning here skips the whole browser block below, so the window stays
                    // without a page.
                    if (!HasInternet(checkUrl, tmpProxy)) { MessageBox.Show("Aktuell besteht kein Zugriff auf das Internet!"); return; }
                }

                #endregion
            }
            catch (Exception ex)
            {
                Global.Log("frmMain_Load -> Config: " + ex.Message);
                MessageBox.Show("Die Konfigurations-Datei wurde nicht gefunden oder enthält fehlerhafte Einträge!");
            }

            try
            {
                webView21.Source = new Uri(tmpUrl);

                // CoreWebView2 is null until this await finishes, so the event wiring below must
                // follow it.
                await webView21.EnsureCoreWebView2Async();

                // Routes popups by their URL: monitor.html into the second form, about:blank into
                // the first; any other URL gets no NewWindow assigned.
                webView21.CoreWebView2.NewWindowRequested += (s, ev) =>
                {
                    ((CoreWebView2)s).Settings.IsStatusBarEnabled = false;

                    if (ev.Uri.Contains("monitor.html")) 
                    {
                        ev.NewWindow = secondForm.GetWebView();
                        this.secondForm.showOnScreen(this.secondScreen); 
                    }
                    if (ev.Uri.Contains("about:blank")) 
                    {
                        ev.NewWindow = this.firstForm.GetWebView();
                        this.firstForm.showOnScreen(this.firstScreen);
                        // The same WebView is reused for every popup, so removing before adding
                        // keeps exactly one close handler attached.
                        ev.NewWindow.WindowCloseRequested -= this.NewWindow_WindowCloseRequested_First;
                        ev.NewWindow.WindowCloseRequested += this.NewWindow_WindowCloseRequested_First;
                    }
                };

                webView21.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs>(WebView21_NavigationCompleted);

                // Both forms are shown far off-screen so they already exist before the first popup
                // is routed into them.
                this.firstForm.Location = new Point(-1000, -1000);
                this.firstForm.Show();
                this.secondForm.Location = new Point(-1000, -1000);
                this.secondForm.Show();

            }
            catch (Exception ex)
            {
                Global.Log("frmMain_Load -> Browser: " + ex.Message);
            }
        }

        /// <summary>
        /// Each shortcut is matched separately on key-down and key-up, and both halves are
        /// swallowed so the page never sees them; other keys pass through unchanged.
        /// </summary>
        private void Hook_KeyAction(Hook.KeyboardHookEventArgs e)
        {
            try
            {
                // Alt+S opens the settings window on key-up.
                // The key-down is swallowed as well, so neither half reaches the page.
                if (e.IsAlt == true && e.KeyCode == Keys.S && e.IsKeyUp == true)
                {
                    frmSettings f = new frmSettings();
                    f.OnSaveSettings += new frmSettings.SaveAction(this.Form_OnSaveSettings);
                    f.Show();

                    e.PassThrough = false;
                } 
                if (e.IsAlt == true && e.KeyCode == Keys.S && e.IsKeyUp == false) { e.PassThrough = false; } 

                // Each Alt+F11 release flips the mode: true gives movable framed windows, false
                // returns both forms to borderless maximized.
                if (e.IsAlt == true && e.KeyCode == Keys.F11 && e.IsKeyUp == true)
                {
                    isToggleF11 = !isToggleF11;
                    if (isToggleF11)
                    {
                        firstForm.WindowState = FormWindowState.Normal;
                        firstForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                        secondForm.WindowState = FormWindowState.Normal;
                        secondForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                    }
                    else
                    {
                        firstForm.FormBorderStyle = FormBorderStyle.None;
                        firstForm.WindowState = FormWindowState.Maximized;
                        secondForm.FormBorderStyle = FormBorderStyle.None;
                        secondForm.WindowState = FormWindowState.Maximized;
                    }

                    e.PassThrough = false;
                } 
                if (e.IsAlt == true && e.KeyCode == Keys.F11 && e.IsKeyUp == false) { e.PassThrough = false; }
            }
            catch(Exception ex)
            {
                Global.Log("Hook_KeyAction: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets both popup forms when the first one asks to close: blanks their pages,
        /// un-maximizes them and parks them off-screen again, matching their state after Load.
        /// </summary>
        private void NewWindow_WindowCloseRequested_First(object sender, object e)
        {
            try
            {
                firstForm.GetWebView().Navigate("about:blank");
                secondForm.GetWebView().Navigate("about:blank");

                firstForm.WindowState = FormWindowState.Normal;
                secondForm.WindowState = FormWindowState.Normal;

                firstForm.Location = new Point(-1000, -1000);
                secondForm.Location = new Point(-1000, -1000);
            }
            catch(Exception ex)
            {
                Global.Log("NewWindow_WindowCloseRequested_First: " + ex.Message);
            }
        }

        private void WebView21_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // When the main view finishes loading a URL containing remote/usermain, the page
            // function TalviNor_Activate is invoked by script.
            if (((Microsoft.Web.WebView2.WinForms.WebView2)sender).Source.AbsoluteUri.Contains("remote/usermain")) { webView21.ExecuteScriptAsync("TalviNor_Activate()"); }
        }

        protected override void OnActivated(EventArgs e)
        {
            hook.Activate();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            hook.Deactivate();
        }

        /// <summary>
        /// Returns true only when the download succeeds with a non-empty body; any exception,
        /// including a proxy failure, gives false.
        /// </summary>
        private bool HasInternet(string url, string proxyUrl)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // If GetProxy returns null, the assignment below leaves the client without a
                    // proxy.
                    if (!string.IsNullOrEmpty(proxyUrl)) { client.Proxy = GetProxy(proxyUrl); }

                    string response = client.DownloadString(url);

                    if (!string.IsNullOrEmpty(response)) { return true; }
                }
            }
            catch (Exception ex)
            {
                Global.Log("HasInternet: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Accepts either a full URL starting with http, used as is, or the form
        /// user:password@host:port, where the credentials and port are optional; returns null for
        /// empty input or on any exception.
        /// </summary>
        public WebProxy GetProxy(string proxyUrl)
        {
            try
            {
                string server = "";
                string user = "";
                string passwd = "";
                ICredentials myCreds = null;
                WebProxy myProxy = null;
                int port = 80;

                if (!String.IsNullOrEmpty(proxyUrl))
                {
                    proxyUrl = proxyUrl.Trim();

                    if (!String.IsNullOrEmpty(proxyUrl))
                    {
                        if (proxyUrl.ToLower().StartsWith("http")) { myProxy = new WebProxy(proxyUrl); }
                        else
                        {
                            if (proxyUrl.Contains("@"))
                            {
                                string[] x = proxyUrl.Split('@'); server = x[1];
                                if (x[0].Contains(":")) { string[] y = x[0].Split(':'); user = y[0]; passwd = y[1]; }
                            }
                            else { server = proxyUrl; }

                            // Continuing the example, server becomes proxy.local and port 8080; a
                            // non-numeric port is ignored and leaves the default 80.
                            if (server.Contains(":")) { string[] x = server.Split(':'); try { server = x[0]; } catch { } try { port = Convert.ToInt32(x[1]); } catch { } }

                            // Credentials are attached only when a user name was found; otherwise
                            // the proxy is built from host and port alone.
                            if (!String.IsNullOrEmpty(user)) { Uri newUri = new Uri(string.Format("http://{0}:{1}", server, port)); myCreds = new NetworkCredential(user, passwd); myProxy = new WebProxy(newUri, false, null, myCreds); }
                            else { myProxy = new WebProxy(new Uri(string.Format("http://{0}:{1}", server, port))); }
                        }

                        return myProxy;
                    }
                }
            }
            catch(Exception ex)
            {
                Global.Log("ERROR Proxy Get: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Stops the hook before the window goes away and ends the helper process started in Load,
        /// if one was started.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                hook.Deactivate();

                if(p != null) { p.Kill(); };
            }
            catch(Exception ex)
            {
                Global.Log("frmMain_FormClosing: " + ex.Message);
            }
        }

        /// <summary>
        /// Disabled first so the settings window opens only once, on the first tick after an empty
        /// start URL.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            frmSettings f = new frmSettings();
            f.OnSaveSettings += new frmSettings.SaveAction(this.Form_OnSaveSettings);
            f.Show();
        }

        private void Form_OnSaveSettings(string url, String proxy, string agent, int screen1, int screen2)
        {
            // Navigates only when the saved URL is non-empty and differs from the current one,
            // which avoids reloading the same page.
            if (!string.IsNullOrEmpty(url) && webView21.Source?.AbsoluteUri != url) { webView21.Source = new Uri(url); }
            
            // New screen indices are used the next time a popup is routed to its form, not for
            // already shown windows.
            this.firstScreen = screen1;
            this.secondScreen = screen2;
        }
    }
}
