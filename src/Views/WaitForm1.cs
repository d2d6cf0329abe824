using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraWaitForm;

namespace FDMon.Views
{
    /// <summary>
    /// Shown while logs load: the progress and the text of each step; Cancel asks the worker that
    /// parses to stop.
    /// </summary>
    public class WaitForm1 : WaitForm
    {
        private BackgroundWorker _worker;
        private ProgressBar progressBar;
        private Label lblDescription;
        private Button btnCancel;

        public WaitForm1()
        {
            InitializeComponent();
        }

        public enum WaitFormCommand
        {
            SetCancelationWorker,
            SetProgress,
            SetDescription
        }

        public override void ProcessCommand(Enum cmd, object arg)
        {
            switch ((WaitFormCommand)cmd)
            {
                case WaitFormCommand.SetCancelationWorker:
                    _worker = (BackgroundWorker)arg;
                    break;
                case WaitFormCommand.SetProgress:
                    progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, (int)arg));
                    break;
                case WaitFormCommand.SetDescription:
                    lblDescription.Text = Convert.ToString(arg);
                    break;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _worker?.CancelAsync();
        }

        private void InitializeComponent()
        {
            progressBar = new ProgressBar();
            lblDescription = new Label();
            btnCancel = new Button();
            SuspendLayout();
            lblDescription.Location = new Point(12, 12);
            lblDescription.Size = new Size(396, 40);
            lblDescription.Text = "Loading...";
            progressBar.Location = new Point(12, 56);
            progressBar.Size = new Size(396, 20);
            btnCancel.Location = new Point(333, 86);
            btnCancel.Text = "Cancel";
            btnCancel.Click += btnCancel_Click;
            ClientSize = new Size(420, 140);
            Controls.AddRange(new Control[] { lblDescription, progressBar, btnCancel });
            Text = "Please wait";
            ResumeLayout(false);
        }
    }
}
