/*
 * With --init-install as the first argument it only runs LicenseManager.Initialize and exits
 * without a window. Otherwise it allows one instance per session, loads licence state and runs
 * MainWindow. Exceptions escaping startup or the message loop are logged and shown.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace VelneNo
{
    internal static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                if (args != null && args.Length > 0 && args[0] == "--init-install")
                {
                    LicenseManager.Initialize();
                    return;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                bool createdNew;
                // The Local\ prefix scopes the mutex to the current session, and the using block
                // keeps it owned until Application.Run returns.
                using (new Mutex(true, @"Local\VelneRa.VelneNo", out createdNew))
                {
                    if (!createdNew)
                    {
                        MessageBox.Show("KlidKlik již běží. Přepněte se do otevřeného okna.", "KlidKlik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    LicenseManager.Initialize();
                    Application.Run(new MainWindow());
                }
            }
            catch (Exception exc)
            {
                AppDiagnostics.Write("Spuštění", exc);
                MessageBox.Show("KlidKlik se nepodařilo spustit:\n" + exc.Message, "KlidKlik – chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
