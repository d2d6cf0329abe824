using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraSplashScreen;
using FDMon.Views;

namespace FDMon.Tests
{
    /// <summary>
    /// Runs a test against the main window on a UI thread of its own, as Program.Main starts it;
    /// message boxes are answered by the test and their captions recorded.
    /// </summary>
    internal sealed class Ui
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private Ui(FrmMain form)
        {
            Form = form;
        }

        public FrmMain Form { get; }

        public List<string> Messages { get; } = new List<string>();

        public DialogResult Answer { get; set; } = DialogResult.OK;

        /// <summary>
        /// The one UI thread of the tests: Mono's WindowsFormsSynchronizationContext posts every
        /// completion to the thread that made the first one, so all windows live there.
        /// </summary>
        private static readonly Control Dispatcher;

        static Ui()
        {
            // The window keeps its grid layout under the user's local data; the tests keep theirs
            // apart from it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fdmon-tests"));
            Dispatcher = StartUiThread();
        }

        /// <summary>
        /// Where the window saves its grid layout.
        /// </summary>
        public static string LayoutFile =>
            (string)typeof(FrmMain).GetField("LayoutSettingsFilePath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        private static Control StartUiThread()
        {
            Control dispatcher = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                AsyncOperationManager.SynchronizationContext = new WindowsFormsSynchronizationContext();
                dispatcher = new Control();
                dispatcher.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return dispatcher;
        }

        public static void Run(Action<Ui> test)
        {
            Exception error = null;
            Dispatcher.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    using (var form = new FrmMain())
                    {
                        var ui = new Ui(form);
                        XtraMessageBox.Answer = (text, caption, buttons) =>
                        {
                            ui.Messages.Add(caption);
                            return ui.Answer;
                        };
                        form.Show();
                        ui.WaitFor(() => form.Visible);
                        test(ui);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    SplashScreenManager.CloseForm();
                    XtraMessageBox.Answer = null;
                }
            }));
            if (error != null)
            {
                throw new Exception(error.Message, error);
            }
        }

        /// <summary>
        /// Pumps the window's messages until the condition holds.
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    throw new TimeoutException("The window did not get there in time. " + Form.Enabled + " " + string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Visible)));
                }

                Application.DoEvents();
                Thread.Sleep(5);
            }

            Application.DoEvents();
        }

        public T Get<T>(string field)
        {
            return (T)typeof(FrmMain).GetField(field, Private).GetValue(Form);
        }

        /// <summary>
        /// Calls one of the window's event handlers, as its control does.
        /// </summary>
        public void Raise(string handler, EventArgs args)
        {
            typeof(FrmMain).GetMethod(handler, Private).Invoke(Form, new object[] { Form, args });
        }

        /// <summary>
        /// The raw log grid's view.
        /// </summary>
        public GridView RawView => Get<GridView>("gridViewRawLogs");

        /// <summary>
        /// The table in which the raw log grid shows its rows.
        /// </summary>
        public DataGridView RawTable => Get<GridControl>("rawLogGrid").Controls[0].Controls.OfType<DataGridView>().Single();

        /// <summary>
        /// A press of the left mouse button on the control at the point, as the mouse gives it.
        /// </summary>
        public static void Press(Control control, int x, int y)
        {
            typeof(Control).GetMethod("OnMouseDown", Private)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks a button or a menu item of the window.
        /// </summary>
        public void Click(string field)
        {
            var control = typeof(FrmMain).GetField(field, Private).GetValue(Form);
            if (control is ToolStripItem item)
            {
                item.PerformClick();
            }
            else
            {
                ((Button)control).PerformClick();
            }

            Application.DoEvents();
        }

        /// <summary>
        /// Does the action on the dialog with the given title as soon as it is open.
        /// </summary>
        public void OnDialog(string title, Action<Form> action)
        {
            Form.BeginInvoke((MethodInvoker)(() =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                if (dialog == null)
                {
                    OnDialog(title, action);
                    return;
                }

                action(dialog);
            }));
        }

        /// <summary>
        /// Drops the files on the window and waits until the load has ended.
        /// </summary>
        public void Drop(params string[] paths)
        {
            var data = new DataObject(DataFormats.FileDrop, paths);
            Raise("FrmMain_DragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            WaitFor(() => Form.Enabled && !Application.OpenForms.OfType<WaitForm1>().Any());
        }

        /// <summary>
        /// A log of a.etl's header and its data buffers repeated, big enough to take a while.
        /// </summary>
        public static string BigLog(int copies)
        {
            var bytes = File.ReadAllBytes(TestData.Path("a.etl"));
            var header = BitConverter.ToInt32(bytes, 0);
            var path = Path.Combine(Path.GetTempPath(), "fdmon-big.etl");
            using (var file = File.Create(path))
            {
                file.Write(bytes, 0, header);
                for (var i = 0; i < copies; i++)
                {
                    file.Write(bytes, header, bytes.Length - header);
                }
            }

            return path;
        }
    }
}
