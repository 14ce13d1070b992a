using System;
using System.Drawing;
using System.Windows.Forms;

namespace A600_4G_01_debugger
{
    /// <summary>
    /// Progress dialog shown while a worker thread runs. It closes itself when timeout ms run out
    /// (if timeout is above 0), so it never stays open for good.
    /// </summary>
    public class DialogForm : Form
    {
        public Label title;
        public Label stateText;
        public ProgressBar progress;

        /// <summary>
        /// Called as the dialog closes, whoever closes it: the worker, the user or the timeout.
        /// </summary>
        public delegate void bfclose_cb_t();
        public bfclose_cb_t bfclose_cb;

        Timer tmr = new Timer();

        public DialogForm(int timeout)
        {
            title = new Label();
            title.Location = new Point(10, 10);
            title.Size = new Size(360, 20);
            stateText = new Label();
            stateText.Location = new Point(10, 35);
            stateText.Size = new Size(360, 20);
            progress = new ProgressBar();
            progress.Location = new Point(10, 60);
            progress.Size = new Size(360, 20);
            progress.Minimum = 0;
            progress.Maximum = 100;

            this.ClientSize = new Size(380, 90);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Controls.Add(title);
            this.Controls.Add(stateText);
            this.Controls.Add(progress);

            if (timeout > 0)
            {
                tmr.Interval = timeout;
                tmr.Tick += delegate(object sender, EventArgs e) { this.Close(); };
                this.Shown += delegate(object sender, EventArgs e) { tmr.Start(); };
            }
            this.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                tmr.Stop();
                if (bfclose_cb != null)
                {
                    bfclose_cb();
                }
            };
        }
    }
}
