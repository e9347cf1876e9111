/*
 * Runs the Windows Forms message loop on an STA thread until frmMain closes.
 */
namespace se;

internal static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new frmMain());
    }
}
