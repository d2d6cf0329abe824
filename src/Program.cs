/*
 * Starts the Windows Forms application: it sets rendering, DPI and text options, installs a UI
 * synchronization context, then runs the main form until it closes.
 */
using DevExpress.XtraEditors;
using FDMon.Views;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace FDMon
{
    internal static class Program
    {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        private static void Main()
        {
            WindowsFormsSettings.ForceDirectXPaint();
            // Marks the process DPI-aware so Windows does not bitmap-scale its windows; this and
            // the two Application calls must precede creation of any window.
            SetProcessDPIAware();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
           
            // Makes AsyncOperation callbacks, such as BackgroundWorker events, post back to the UI
            // thread.
            AsyncOperationManager.SynchronizationContext = new WindowsFormsSynchronizationContext();
         
            Application.Run(new FrmMain());
        }
    }
}
