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
// stand-in's OpenWindow, Close and Source act as the page.
public class KioskTests
{
    static readonly string Dir = Application.StartupPath;

    static frmMain Start(string url, string proxy = "", string agent = "", string internet = "0", string checkUrl = "")
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) { form.Close(); }
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        // Windows of earlier tests still listen to the static hook event.
        typeof(Hook).GetField("KeyAction", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        File.Delete(Path.Combine(Dir, "log.txt"));
        File.Delete(Path.Combine(Dir, "config.xml"));
        if (url != null)
        {
            File.WriteAllText(Path.Combine(Dir, "config.xml"), $"<config><settings url=\"{url}\" proxy=\"{proxy}\" /><agent path=\"{agent}\" /><monitor first=\"0\" second=\"1\" /><check internet=\"{internet}\" url=\"{checkUrl}\" /></config>");
        }
        frmMain main = new frmMain();
        main.Show();
        return main;
    }

    static WebView2 View(object form) => ((Form)form).Controls.OfType<WebView2>().Single();

    [Fact]
    public void Start_loads_the_configured_url()
    {
        Assert.Equal("http://kiosk.test/start", View(Start("http://kiosk.test/start")).Source.AbsoluteUri);
    }
}
