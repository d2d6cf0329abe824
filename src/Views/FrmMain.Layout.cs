using System;
using System.IO;

namespace FDMon.Views
{
    public partial class FrmMain : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Layout is kept per user under local application data, so the saved grid layout follows
        /// the Windows account, not the install folder.
        /// </summary>
        private static readonly string LayoutSettingsDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Quamenia", "FDMon");
        private static readonly string LayoutSettingsFilePath = Path.Combine(LayoutSettingsDir, LayoutSettingsFileName);
    }
}
