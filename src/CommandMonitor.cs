/*
 * Shows a scrolling list of text lines passed to ADD from any thread and keeps only the newest
 * max_lines of them. The caption comes from the message table, and the window is shrunk when the
 * shrink setting is on.
 */
using System;
using System.Windows.Forms;

namespace StarTrek
{
    /// <summary>
    /// 制御コマンドモニタ: every command sent to the controller, with its time, units and result.
    /// </summary>
    public class CommandMonitor : System.Windows.Forms.Form
    {
        private const int max_lines = 1000;
        private System.Windows.Forms.ListBox lines;

        public CommandMonitor(main form)
        {
            InitializeComponent();
            this.Text = MSG.main(60, form.S);
            if (form.S.current.shrink) Shrink.do_it(this);
        }

        private void InitializeComponent()
        {
            this.lines = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lines
            // 
            this.lines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lines.Font = new System.Drawing.Font("Monospace", 9F);
            this.lines.IntegralHeight = false;
            this.lines.Name = "lines";
            this.lines.TabIndex = 0;
            // 
            // CommandMonitor
            // 
            this.ClientSize = new System.Drawing.Size(320, 360);
            this.Controls.Add(this.lines);
            this.Name = "CommandMonitor";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        /// <summary>一行追加（どのスレッドからでも可）</summary>
        public void ADD(string line)
        {
            // A call from another thread is re-queued onto the UI thread. If BeginInvoke throws
            // InvalidOperationException, for instance before the window handle exists, the line is
            // dropped.
            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke(new Action<string>(ADD), line);
                }
                catch (InvalidOperationException)
                {
                }
                return;
            }
            // The oldest line is removed before the new one is added, so the list never holds more
            // than 1000 entries, and the view then scrolls to the last line.
            if (lines.Items.Count >= max_lines) lines.Items.RemoveAt(0);
            lines.Items.Add(line);
            lines.TopIndex = Math.Max(0, lines.Items.Count - 1);
        }
    }
}
