using System.Drawing;
using System.Windows.Forms;

namespace CaldeBex
{
    /// <summary>
    /// Focal length, aperture and focus distance in large type, filled by the main form.
    /// </summary>
    public class LargeStatusView : Form
    {
        public Label lblFocalLength;
        public Label lblAperture;
        public Label lblDistance;

        public LargeStatusView()
        {
            InitializeComponent();
        }

        // The main form keeps this window, so closing it only hides it.
        private void LargeStatusView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void InitializeComponent()
        {
            Font large = new Font("Microsoft Sans Serif", 36F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblFocalLength = new System.Windows.Forms.Label();
            this.lblAperture = new System.Windows.Forms.Label();
            this.lblDistance = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.lblFocalLength.Font = large;
            this.lblFocalLength.Location = new System.Drawing.Point(10, 10);
            this.lblFocalLength.Name = "lblFocalLength";
            this.lblFocalLength.Size = new System.Drawing.Size(400, 60);
            this.lblFocalLength.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblAperture.Font = large;
            this.lblAperture.Location = new System.Drawing.Point(10, 75);
            this.lblAperture.Name = "lblAperture";
            this.lblAperture.Size = new System.Drawing.Size(400, 60);
            this.lblAperture.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblDistance.Font = large;
            this.lblDistance.Location = new System.Drawing.Point(10, 140);
            this.lblDistance.Name = "lblDistance";
            this.lblDistance.Size = new System.Drawing.Size(400, 60);
            this.lblDistance.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 210);
            this.Controls.Add(this.lblFocalLength);
            this.Controls.Add(this.lblAperture);
            this.Controls.Add(this.lblDistance);
            this.Name = "LargeStatusView";
            this.Text = "Lens Status";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LargeStatusView_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
