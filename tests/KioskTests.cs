/*
 * Drives frmMain end to end on the test thread. Each test writes a fresh config, shows the main
 * window and pumps messages by hand until a condition holds. Private fields are read by
 * reflection, and key presses are fed straight through the application's message filters. A timer
 * records and closes message boxes. A one-shot local TCP server answers the internet check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using WelvaTix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test writes config.xml beside this exe and starts frmMain as Program does; the WebView2
// stand-in's OpenWindow, Close and Source act as the page. Message boxes are closed and kept.
public class KioskTests
{
    static readonly string Dir = Application.StartupPath;
    static readonly List<string> Boxes = new List<string>();
    /// <summary>
    /// The timer ticks only while messages are pumped, so it also fires inside a message box's own
    /// modal loop and closes the box there.
    /// </summary>
    static readonly System.Windows.Forms.Timer BoxCloser = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };

    static KioskTests()
    {
        BoxCloser.Tick += (s, e) =>
        {
            // The box is matched by its type name. ToList copies the list first because closing a
            // form changes Application.OpenForms during the loop.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                // The text is taken before Close so that assertions can compare the exact wording.
                Boxes.Add((string)Private(box, "msgbox_text"));
                box.Close();
            }
        };
    }

    static frmMain Start(string url, string proxy = "", string agent = "", string internet = "0", string checkUrl = "")
    {
        // This closes whatever the previous test left open, including its main window and pop-ups.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) { form.Close(); }
        // An installed WinForms context makes awaits inside the forms resume through the message
        // queue, which Pump then empties.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        // Windows of earlier tests still listen to the static hook event.
        typeof(Hook).GetField("KeyAction", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Boxes.Clear();
        // With the log deleted, Log() sees only this test's entries, and it throws if nothing was
        // logged.
        File.Delete(Path.Combine(Dir, "log.txt"));
        File.Delete(Path.Combine(Dir, "config.xml"));
        // A null url writes no config.xml at all, which tests the missing-config path.
        if (url != null)
        {
            // Values are put into attributes unescaped, so they must hold no quotes or ampersands.
            // The monitors are fixed at 0 and 1, so tests that read Screen.AllScreens[1] need two
            // screens.
            File.WriteAllText(Path.Combine(Dir, "config.xml"), $"<config><settings url=\"{url}\" proxy=\"{proxy}\" /><agent path=\"{agent}\" /><monitor first=\"0\" second=\"1\" /><check internet=\"{internet}\" url=\"{checkUrl}\" /></config>");
        }
        frmMain main = new frmMain();
        // The window is shown without Application.Run, so Load runs inside Show, and anything
        // posted later needs Pump.
        main.Show();
        return main;
    }

    /// <summary>
    /// Stops silently on timeout, so the caller's next assertion is the one that reports the
    /// failure.
    /// </summary>
    static void Pump(Func<bool> until, int milliseconds = 5000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!until() && watch.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
    }

    // Mono's WindowState getter misreads the window manager's state on 64-bit machines, so the
    // state last set is read from its field "window_state".
    static object Private(object target, string field)
    {
        // Walks up the base types because a private field declared on a base class is invisible to
        // GetField on a derived type. A name found nowhere ends in a NullReferenceException once
        // the type becomes null.
        for (Type type = target.GetType(); ; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            if (info != null) { return info.GetValue(target); }
        }
    }

    /// <summary>
    /// Single fails unless the form directly holds exactly one browser control.
    /// </summary>
    static WebView2 View(object form) => ((Form)form).Controls.OfType<WebView2>().Single();

    static string Log() => File.ReadAllText(Path.Combine(Dir, "log.txt"));

    /// <summary>
    /// Returns true when a filter swallowed the message. 0x104 and 0x105 are Alt key-down and
    /// key-up, and 0x101 is a plain key-up, as Hook defines them.
    /// </summary>
    static bool Key(int message, Keys key)
    {
        Message m = Message.Create(IntPtr.Zero, message, (IntPtr)(int)key, IntPtr.Zero);
        return Application.FilterMessage(ref m);
    }

    /// <summary>
    /// Alt+F11 key-down is sent until one is swallowed, which shows that the main window's filter
    /// is active. In the shortcut test only key-up toggles, so these key-downs change nothing.
    /// </summary>
    static frmSettings OpenSettings(frmMain main)
    {
        main.Activate();
        Pump(() => Key(0x104, Keys.F11));
        Assert.True(Key(0x104, Keys.S));
        Assert.True(Key(0x105, Keys.S));
        return Application.OpenForms.OfType<frmSettings>().Single();
    }

    // Answers one HTTP request with a body and hands on its request line.
    static int Serve(Action<string> request)
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // One thread serves exactly one connection and then stops listening, so a later request to
        // the same port is refused.
        new Thread(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream);
                // Only the request line is passed on. Sent through a proxy, it carries the full
                // URL.
                request(reader.ReadLine());
                while (reader.ReadLine() != "") { }
                // The Content-Length of 2 matches the body "ok".
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                stream.Write(answer, 0, answer.Length);
            }
            listener.Stop();
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    [Fact]
    public void Start_loads_the_configured_url_or_reports_a_missing_config()
    {
        Assert.Equal("http://kiosk.test/start", View(Start("http://kiosk.test/start")).Source.AbsoluteUri);
        Assert.Empty(Boxes);

        // Without config.xml, exactly one message box is expected, recorded by the timer during
        // its modal loop.
        Start(null);
        Assert.Equal(new[] { "Die Konfigurations-Datei wurde nicht gefunden oder enthält fehlerhafte Einträge!" }, Boxes);
        Assert.Contains("frmMain_Load -> Config:", Log());
    }

    [Fact]
    public void First_start_without_url_loads_a_blank_page_and_opens_the_settings_a_second_later()
    {
        // An empty url is expected to load about:blank at once but to open the settings dialog
        // only later, so the dialog is waited for with Pump.
        Assert.Equal("about:blank", View(Start("")).Source.AbsoluteUri);
        Assert.Empty(Application.OpenForms.OfType<frmSettings>());
        Pump(() => Application.OpenForms.OfType<frmSettings>().Any());
        Assert.Single(Application.OpenForms.OfType<frmSettings>());
    }

    [Fact]
    public void Agent_runs_until_the_main_window_closes_and_a_wrong_path_is_reported()
    {
        frmMain main = Start("http://kiosk.test/", agent: Path.GetFullPath(Path.Combine(Dir, "../../../../stubs/agent")));
        // "p" is the main window's private process field. The expected arguments are fixed
        // whatever the config holds.
        Process agent = (Process)Private(main, "p");
        Assert.Equal("sparkagent://none?display=hidden&scheme=https", agent.StartInfo.Arguments);
        Assert.False(agent.HasExited);
        main.Close();
        // WaitForExit returns false after five seconds, so a process that stays alive fails the
        // test instead of hanging it.
        Assert.True(agent.WaitForExit(5000));

        main = Start("http://kiosk.test/", agent: "/nonexistent/agent");
        Assert.Equal(new[] { "Der Prozess /nonexistent/agent konnte nicht gestartet werden" }, Boxes);
        Assert.Contains("Start agent:", Log());
        // Even after a failed agent start, the page is still expected to load.
        Assert.Equal("http://kiosk.test/", View(main).Source.AbsoluteUri);
    }

    [Fact]
    public void Internet_check_needs_an_answer_directly_or_through_the_proxy()
    {
        string request = null;
        int port = Serve(line => request = line);
        // Nothing waits between Start and the next assertion, so the check must have finished
        // inside Start.
        Assert.NotNull(View(Start("http://kiosk.test/", internet: "1", checkUrl: $"http://127.0.0.1:{port}/check")).Source);
        Assert.Equal("GET /check HTTP/1.1", request);

        port = Serve(line => request = line);
        // Here the one-shot server acts as the proxy, so its request line holds the absolute check
        // URL.
        Assert.NotNull(View(Start("http://kiosk.test/", proxy: $"127.0.0.1:{port}", internet: "1", checkUrl: "http://check.test/")).Source);
        Assert.Equal("GET http://check.test/ HTTP/1.1", request);

        // That port is closed now.
        frmMain main = Start("http://kiosk.test/", internet: "1", checkUrl: $"http://127.0.0.1:{port}/");
        // A failed check leaves Source null, so no navigation happened.
        Assert.Null(View(main).Source);
        Assert.Equal(new[] { "Aktuell besteht kein Zugriff auf das Internet!" }, Boxes);
        // The page is then loaded by saving the settings.
        ((Button)OpenSettings(main).Controls["btnSave"]).PerformClick();
        // The unchanged URL is loaded on save here because Source was still null. In the last
        // test, an unchanged URL does not reload.
        Assert.Equal("http://kiosk.test/", View(main).Source.AbsoluteUri);
    }

    [Fact]
    public void GetProxy_reads_every_address_form()
    {
        // The form is never shown, so neither config nor Load is involved in these calls.
        frmMain main = new frmMain();
        Assert.Equal(new Uri("http://proxy.test:8080"), main.GetProxy("http://proxy.test:8080").Address);
        WebProxy withUser = main.GetProxy("user:secret@proxy.test:3128");
        Assert.Equal(new Uri("http://proxy.test:3128"), withUser.Address);
        Assert.Equal("user:secret", ((NetworkCredential)withUser.Credentials).UserName + ":" + ((NetworkCredential)withUser.Credentials).Password);
        Assert.Equal(new Uri("http://proxy.test:3128"), main.GetProxy("proxy.test:3128").Address);
        // A missing port becomes 80, and a non-numeric port such as "x" also becomes 80.
        Assert.Equal(new Uri("http://proxy.test:80"), main.GetProxy("proxy.test").Address);
        Assert.Equal(new Uri("http://proxy.test:80"), main.GetProxy("proxy.test:x").Address);
        // An empty string yields no proxy.
        Assert.Null(main.GetProxy(""));
    }

    [Fact]
    public void Popups_go_by_address_to_their_window_and_screen_and_a_close_request_resets_both()
    {
        frmMain main = Start("http://kiosk.test/");
        Form first = (Form)Private(main, "firstForm"), second = (Form)Private(main, "secondForm");

        // The monitor page is expected in the second window, on screen 1 from second="1",
        // maximized, while the first window stays empty.
        View(main).CoreWebView2.OpenWindow("http://kiosk.test/monitor.html");
        Assert.Equal("http://kiosk.test/monitor.html", View(second).Source.AbsoluteUri);
        Assert.Equal(Screen.AllScreens[1].Bounds, second.Bounds);
        Assert.Equal(FormWindowState.Maximized, Private(second, "window_state"));
        Assert.Null(View(first).Source);

        // about:blank is expected in the first window, on screen 0.
        View(main).CoreWebView2.OpenWindow("about:blank");
        Assert.Equal("about:blank", View(first).Source.AbsoluteUri);
        Assert.Equal(Screen.AllScreens[0].Bounds, first.Bounds);
        Assert.Equal(FormWindowState.Maximized, Private(first, "window_state"));

        // Any other address changes neither window.
        View(main).CoreWebView2.OpenWindow("http://kiosk.test/other");
        Assert.Equal("about:blank", View(first).Source.AbsoluteUri);
        Assert.Equal("http://kiosk.test/monitor.html", View(second).Source.AbsoluteUri);

        // A close request from one window resets both: blank page, Normal state, and a position of
        // (-1000, -1000).
        View(first).CoreWebView2.Close();
        foreach (Form popup in new[] { first, second })
        {
            Assert.Equal("about:blank", View(popup).Source.AbsoluteUri);
            Assert.Equal(FormWindowState.Normal, Private(popup, "window_state"));
            Assert.Equal(new Point(-1000, -1000), popup.Location);
        }
    }

    [Fact]
    public void Page_function_runs_once_after_remote_usermain_only()
    {
        WebView2 view = View(Start("http://kiosk.test/other"));
        int loads = 0;
        view.NavigationCompleted += (s, e) => loads++;
        // The handler is added after Start, so the first count is the initial load, whose
        // completion arrives only through Pump.
        Pump(() => loads == 1);
        Assert.Empty(view.Scripts);

        view.Source = new Uri("http://kiosk.test/remote/usermain");
        Pump(() => loads == 2);
        // Only a completed navigation to remote/usermain is expected to send TalviNor_Activate(),
        // and only once.
        Assert.Equal(new[] { "TalviNor_Activate()" }, view.Scripts);
    }

    [Fact]
    public void Shortcuts_act_and_are_swallowed_only_while_the_main_window_is_active()
    {
        frmMain main = Start("http://kiosk.test/");
        Form[] popups = { (Form)Private(main, "firstForm"), (Form)Private(main, "secondForm") };
        main.Activate();
        Pump(() => Key(0x104, Keys.F11));
        // Each Alt+F11 key-up is swallowed. The first one gives the pop-ups borders and Normal
        // state, and the second makes them borderless and maximized again.
        Assert.True(Key(0x105, Keys.F11));
        Assert.All(popups, p => Assert.Equal(FormBorderStyle.FixedToolWindow, p.FormBorderStyle));
        Assert.All(popups, p => Assert.Equal(FormWindowState.Normal, Private(p, "window_state")));
        Assert.True(Key(0x105, Keys.F11));
        Assert.All(popups, p => Assert.Equal(FormBorderStyle.None, p.FormBorderStyle));
        Assert.All(popups, p => Assert.Equal(FormWindowState.Maximized, Private(p, "window_state")));
        // Alt+A, which has no shortcut, and a plain S key-up are not swallowed.
        Assert.False(Key(0x104, Keys.A));
        Assert.False(Key(0x101, Keys.S));

        frmSettings settings = OpenSettings(main);
        settings.Activate();
        // With the dialog active, Alt+F11 must pass through, and Alt+S must not open a second
        // dialog.
        Pump(() => !Key(0x104, Keys.F11));
        Assert.False(Key(0x105, Keys.S));
        Assert.Same(settings, Application.OpenForms.OfType<frmSettings>().Single());
    }

    [Fact]
    public void Settings_are_saved_to_the_config_and_applied()
    {
        // The check url is given so that the saved file can be shown to keep the check element as
        // it was.
        frmMain main = Start("http://kiosk.test/old", checkUrl: "http://check.test/");
        WebView2 view = View(main);
        int loads = 0;
        view.NavigationCompleted += (s, e) => loads++;
        frmSettings settings = OpenSettings(main);
        Assert.Equal("http://kiosk.test/old", settings.Controls["txtUrl"].Text);
        settings.Controls["txtUrl"].Text = "http://kiosk.test/new";
        settings.Controls["txtProxy"].Text = "proxy.test:3128";
        settings.Controls["txtAgent"].Text = "/opt/agent";
        ((NumericUpDown)settings.Controls["numFirst"]).Value = 1;
        ((NumericUpDown)settings.Controls["numSecond"]).Value = 0;
        ((Button)settings.Controls["btnSave"]).PerformClick();

        // Two loads are expected: the initial one and the new URL applied on save.
        Pump(() => loads == 2);
        Assert.Equal("http://kiosk.test/new", view.Source.AbsoluteUri);
        Assert.True(settings.IsDisposed);
        // Line breaks and double spaces are removed so the comparison ignores how the saved file
        // is indented.
        Assert.Equal("<config><settings url=\"http://kiosk.test/new\" proxy=\"proxy.test:3128\" /><agent path=\"/opt/agent\" /><monitor first=\"1\" second=\"0\" /><check internet=\"0\" url=\"http://check.test/\" /></config>", File.ReadAllText(Path.Combine(Dir, "config.xml")).Replace("\n", "").Replace("  ", ""));
        view.CoreWebView2.OpenWindow("about:blank");
        view.CoreWebView2.OpenWindow("http://kiosk.test/monitor.html");
        // The new monitors apply at once: the first window now goes to screen 1 and the second to
        // screen 0.
        Assert.Equal(Screen.AllScreens[1].Bounds, ((Form)Private(main, "firstForm")).Bounds);
        Assert.Equal(Screen.AllScreens[0].Bounds, ((Form)Private(main, "secondForm")).Bounds);

        // Neither the same URL nor an empty one reloads the page.
        ((Button)OpenSettings(main).Controls["btnSave"]).PerformClick();
        settings = OpenSettings(main);
        settings.Controls["txtUrl"].Text = "";
        ((Button)settings.Controls["btnSave"]).PerformClick();
        Assert.True(settings.IsDisposed);
        // The short pump gives an unwanted reload time to show up before loads is checked.
        Pump(() => false, 500);
        Assert.Equal(2, loads);
        Assert.Equal("http://kiosk.test/new", view.Source.AbsoluteUri);
    }
}
