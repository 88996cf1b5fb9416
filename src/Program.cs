/*
 * Starts the Windows Forms application on an STA thread with MainForm as the main window, after
 * hooking a process-wide handler that logs any unhandled exception through log4net.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace FenvoDor
{
    internal static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
        private static void Main()
        {
            // Hooked before the form is built, so exceptions during its construction are logged
            // too; the handler only logs and does not keep the process alive.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Forms.MainForm());
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so other objects are logged by their
            // string form.
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Log.Error("Exception in " + ex.TargetSite.Name, ex);
            }
            else
            {
                Log.Error("Fatal unhandled error! " + e.ExceptionObject);
            }
        }
    }
}
