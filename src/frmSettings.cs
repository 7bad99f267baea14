/*
 * Edits config.xml beside the program. On load it copies the url, proxy, agent path and two
 * monitor numbers into its fields. On save it writes them back, saves the file, raises
 * OnSaveSettings with the new values and closes. A failure in either step is only logged, and the
 * dialog stays as it is.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace WelvaTix
{
    public partial class frmSettings : Form
    {
        public delegate void SaveAction(string url, string proxy, string agent, int screen1, int screen2);

        public event SaveAction OnSaveSettings;

        private string configFile = Path.Combine(Application.StartupPath, "config.xml");
        private XmlDocument doc = new XmlDocument();

        public frmSettings()
        {
            InitializeComponent();
            // Monitor numbers are zero-based indexes into Screen.AllScreens, so with two screens
            // the highest allowed value is 1.
            this.numFirst.Maximum = Screen.AllScreens.Length - 1;
            this.numSecond.Maximum = Screen.AllScreens.Length - 1;
        }

        private XmlAttribute Entry(string node, string name)
        {
            // Finds the first element of that name anywhere in the document. If the element or the
            // attribute is missing, the result is null and the caller's .Value throws into its
            // catch.
            return doc.SelectSingleNode("//" + node).Attributes[name];
        }

        private void frmSettings_Load(object sender, EventArgs e)
        {
            try
            {
                // Entries are read in order, so a failing entry leaves the fields before it filled
                // and the fields after it empty.
                doc.Load(configFile);
                txtUrl.Text = Entry("settings", "url").Value;
                txtProxy.Text = Entry("settings", "proxy").Value;
                txtAgent.Text = Entry("agent", "path").Value;

                // An empty monitor entry stands for monitor 0, as in frmMain.
                int screen;
                int.TryParse(Entry("monitor", "first").Value, out screen);
                // A number above Maximum throws. For example, second="1" on a machine with one
                // screen throws here, and the error is only logged.
                numFirst.Value = screen;
                int.TryParse(Entry("monitor", "second").Value, out screen);
                numSecond.Value = screen;
            }
            catch (Exception ex)
            {
                Global.Log("frmSettings_Load: " + ex.Message);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Proxy and agent are read at the next start; url and monitors apply at once.
                Entry("settings", "url").Value = txtUrl.Text;
                Entry("settings", "proxy").Value = txtProxy.Text;
                Entry("agent", "path").Value = txtAgent.Text;
                Entry("monitor", "first").Value = numFirst.Value.ToString();
                Entry("monitor", "second").Value = numSecond.Value.ToString();
                // The file is saved before the event is raised, so a handler already finds the new
                // values on disk.
                doc.Save(configFile);

                // If any write or the save fails, neither the event nor the close happens, and the
                // dialog stays open.
                OnSaveSettings?.Invoke(txtUrl.Text, txtProxy.Text, txtAgent.Text, (int)numFirst.Value, (int)numSecond.Value);
                this.Close();
            }
            catch (Exception ex)
            {
                Global.Log("frmSettings_Save: " + ex.Message);
            }
        }
    }
}
