using System.Windows.Forms;

namespace WelvaTix
{
    /// <summary>
    /// Keyboard hook for the shortcuts. It filters the key messages of this application while it
    /// is activated, as a low-level hook of user32 cannot run under Mono.
    /// </summary>
    public class Hook : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105;

        public delegate void Notify(KeyboardHookEventArgs e);

        public static event Notify KeyAction;

        public class KeyboardHookEventArgs
        {
            public Keys KeyCode { get; set; }
            public bool IsAlt { get; set; }
            public bool IsKeyUp { get; set; }
            /// <summary>False swallows the key.</summary>
            public bool PassThrough { get; set; } = true;
        }

        public void Activate()
        {
            Application.RemoveMessageFilter(this);
            Application.AddMessageFilter(this);
        }

        public void Deactivate()
        {
            Application.RemoveMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (KeyAction == null || (m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYDOWN && m.Msg != WM_SYSKEYUP)) { return false; }

            KeyboardHookEventArgs e = new KeyboardHookEventArgs();
            e.KeyCode = (Keys)(int)m.WParam;
            e.IsAlt = m.Msg == WM_SYSKEYDOWN || m.Msg == WM_SYSKEYUP;
            e.IsKeyUp = m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP;
            KeyAction(e);
            return !e.PassThrough;
        }
    }
}
