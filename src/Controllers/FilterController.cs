/*
 * Saves and loads text filters as plain lines in a file the user picks. SaveFilter appends one
 * filter string per call, creating the file if it is missing. GetFilter replaces
 * FilterModel.FilterCollection with every line of the chosen file, so a file built by repeated
 * saves loads back as one entry per line. Both directions use the system default encoding, so the
 * text read back matches what was written.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using FDMon.Models;
using FDMon.Properties;

namespace FDMon.Controllers
{
    public class FilterController
    {
        public FilterController(FilterMd filterModel)
        {
            FilterModel = filterModel;
        }

        /// <summary>
        /// Set once in the constructor; GetFilter replaces the collection held on this model rather
        /// than adding to it.
        /// </summary>
        public FilterMd FilterModel { get; }

        public void SaveFilter(string filterString)
        {
            // The overwrite prompt is off because the chosen file is never truncated; an existing
            // file is appended to instead.
            using (var dialog = new SaveFileDialog
            {
                Filter = Resources.FilterController_SaveFilter_fdm,
                Title = Resources.FilterController_SaveFilter_Save_Filter,
                OverwritePrompt = false
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (string.IsNullOrEmpty(dialog.FileName))
                {
                    return;
                }

                // The notice appears only when the existing file has at least one line; an empty
                // existing file is appended to without a message.
                if (File.Exists(dialog.FileName))
                {
                    if (File.ReadLines(dialog.FileName).Any())
                    {
                        XtraMessageBox.Show(
                            @"You have selected a file that contains previously saved filters. The new filter will be appended to the file",
                            @"Pre-existing Filters",
                            MessageBoxButtons.OK);
                    }
                }

                // FileMode.Append creates a missing file and places writes at its end, so earlier
                // filters stay in place.
                using (var fs = new FileStream(dialog.FileName, FileMode.Append, FileAccess.Write))
                {
                    try
                    {
                        using (var writer = new StreamWriter(fs, Encoding.Default))
                        {
                            writer.WriteLine(filterString);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Write errors are shown to the user and not rethrown, so the caller
                        // cannot tell whether the save happened.
                        XtraMessageBox.Show(exception.Message, @"Error", MessageBoxButtons.OK);
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
            }
        }

        public void GetFilter()
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                var userProfile = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
                dialog.Title = Resources.FilterController_GetFilter_Select_File;
                dialog.Filter = Resources.OpenDialogFilter;
                // Browsing starts in the Desktop folder under the expanded user profile path;
                // RestoreDirectory puts the process working directory back after the dialog
                // closes.
                dialog.InitialDirectory = userProfile + @"\Desktop";
                dialog.FilterIndex = 2;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // With several files selected, FileName holds only the first one, so only that
                // file's lines are loaded.
                if (!string.IsNullOrEmpty(dialog.FileName))
                {
                    FilterModel.FilterCollection = File.ReadLines(dialog.FileName, Encoding.Default).ToList();
                }
            }
        }
    }
}
