// Stand-in for the DevExpress splash screen manager and wait form: the wait form is a plain form
// shown over its parent, and commands reach it on its own thread.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
    public class SplashScreenManager
    {
        private static Form _form;

        public static SplashScreenManager Default { get; } = new SplashScreenManager();

        public static void ShowForm(Form parentForm, Type formType, bool useFadeIn, bool useFadeOut, bool throwExceptionIfAlreadyOpened)
        {
            if (_form != null && !_form.IsDisposed)
            {
                return;
            }

            _form = (Form)Activator.CreateInstance(formType);
            _form.Show(parentForm);
            _form.Location = new System.Drawing.Point(
                parentForm.Left + (parentForm.Width - _form.Width) / 2,
                parentForm.Top + (parentForm.Height - _form.Height) / 2);
        }

        public static void CloseForm()
        {
            var form = _form;
            _form = null;
            if (form == null || form.IsDisposed)
            {
                return;
            }

            if (form.InvokeRequired)
            {
                form.BeginInvoke((MethodInvoker)form.Close);
            }
            else
            {
                form.Close();
            }
        }

        /// <summary>
        /// Hands the command to the open wait form's ProcessCommand on the form's thread; callers
        /// may be on a worker thread.
        /// </summary>
        public void SendCommand(Enum cmd, object arg)
        {
            if (!(_form is XtraWaitForm.WaitForm form) || form.IsDisposed)
            {
                return;
            }

            if (form.InvokeRequired)
            {
                form.BeginInvoke((MethodInvoker)(() => form.ProcessCommand(cmd, arg)));
            }
            else
            {
                form.ProcessCommand(cmd, arg);
            }
        }
    }
}

namespace DevExpress.XtraWaitForm
{
    public class WaitForm : Form
    {
        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
        }

        public virtual void ProcessCommand(Enum cmd, object arg)
        {
        }
    }
}
