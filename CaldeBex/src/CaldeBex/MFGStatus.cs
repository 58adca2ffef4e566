using System.Windows.Forms;

namespace CaldeBex
{
    /// <summary>
    /// Shows each result of a manufacturing comfile run, one line a result.
    /// </summary>
    public class MFGStatus : Form
    {
        private ListBox lstStatus;

        public MFGStatus()
        {
            InitializeComponent();
        }

        public void PostString(string s)
        {
            lstStatus.Items.Add(s);
            lstStatus.TopIndex = lstStatus.Items.Count - 1;
            lstStatus.Refresh();
        }

        private void InitializeComponent()
        {
            this.lstStatus = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.lstStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstStatus.HorizontalScrollbar = true;
            this.lstStatus.Name = "lstStatus";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 300);
            this.Controls.Add(this.lstStatus);
            this.Name = "MFGStatus";
            this.Text = "Manufacturing Status";
            this.ResumeLayout(false);
        }
    }
}
