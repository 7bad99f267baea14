using System;
using System.IO;
using System.Windows.Forms;

namespace WelvaTix
{
    public static class Global
    {
        /// <summary>
        /// Appends one timestamped line to log.txt beside the program.
        /// </summary>
        public static void Log(string message)
        {
            File.AppendAllText(Path.Combine(Application.StartupPath, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "   " + message + Environment.NewLine);
        }
    }
}
