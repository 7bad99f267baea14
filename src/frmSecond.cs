namespace WelvaTix
{
    /// <summary>
    /// Second pop-up window, for the monitor page; it works as the first one does.
    /// </summary>
    public class frmSecond : frmFirst
    {
    }
}
