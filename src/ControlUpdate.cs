using System.Windows.Forms;

namespace UartControl
{
    /// <summary>
    /// Changes controls from worker threads. Each change runs on the thread that owns the control
    /// (Invoke when called from another thread), else directly.
    /// </summary>
    public class ControlUpdate
    {
        void run(Control c, MethodInvoker change)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(change);
            }
            else
            {
                change();
            }
        }
        public void UpdateText(Control c, string text)
        {
            run(c, delegate() { c.Text = text; });
        }
        /// <summary>
        /// Scroll bars show only on a multi-line box, so the box becomes multi-line too.
        /// </summary>
        public void scrollBarEn(TextBox tb, ScrollBars bars)
        {
            run(tb, delegate()
            {
                tb.Multiline = true;
                tb.ScrollBars = bars;
            });
        }
        public void ProgressUpdate(ProgressBar pb, int value)
        {
            run(pb, delegate() { pb.Value = value; });
        }
        public void FormClose(Form f)
        {
            run(f, delegate() { f.Close(); });
        }
    }
}
