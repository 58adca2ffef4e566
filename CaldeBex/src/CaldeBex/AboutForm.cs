using System;
using System.Windows.Forms;

namespace CaldeBex
{
    /// <summary>
    /// The About box; the main form fills in the logo.
    /// </summary>
    public class AboutForm : Form
    {
        public PictureBox pctMellariaEngineering;
        private Label lblProduct;
        private Label lblVersion;
        private Button cmdOK;

        public AboutForm()
        {
            InitializeComponent();
            lblVersion.Text = "Version " + Module1.GetApplicationVersion();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.pctMellariaEngineering = new System.Windows.Forms.PictureBox();
            this.lblProduct = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.cmdOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pctMellariaEngineering)).BeginInit();
            this.SuspendLayout();
            this.pctMellariaEngineering.Location = new System.Drawing.Point(15, 15);
            this.pctMellariaEngineering.Name = "pctMellariaEngineering";
            this.pctMellariaEngineering.Size = new System.Drawing.Size(150, 75);
            this.pctMellariaEngineering.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.lblProduct.Location = new System.Drawing.Point(180, 25);
            this.lblProduct.Size = new System.Drawing.Size(200, 20);
            this.lblProduct.Text = "DRAMEREX Device Interface";
            this.lblVersion.Location = new System.Drawing.Point(180, 50);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(200, 20);
            this.cmdOK.Location = new System.Drawing.Point(305, 100);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 135);
            this.Controls.Add(this.pctMellariaEngineering);
            this.Controls.Add(this.lblProduct);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.pctMellariaEngineering)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
