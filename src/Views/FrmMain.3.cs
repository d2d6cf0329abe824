using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using DevExpress.Utils;
using FDMon.Controllers;
using FDMon.Helpers;
using FDMon.Models;
using FDMon.Parsing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using FDMon.Properties;
using FDMon.ViewModels;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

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
        private static readonly string LayoutSettingsFilePath = Path.Combine(LayoutSettingsDir, "MainGridLayout.xml");
    }
}
