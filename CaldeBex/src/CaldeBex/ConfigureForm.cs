using System;
using System.Windows.Forms;

namespace CaldeBex
{
    /// <summary>
    /// The Configure Device dialog: baud rate, verbose and legacy mode. OK fills the settings it
    /// was given; Cancel marks them canceled.
    /// </summary>
    public class ConfigureForm : Form
    {
        private ConfigureFormSettings m_settings;
        private Label lblBaud;
        private ComboBox cmbBaudRate;
        private CheckBox chkVerbose;
        private CheckBox chkLegacy;
        private Button cmdOK;
        private Button cmdCancel;

        public ConfigureForm(ConfigureFormSettings settings)
        {
            InitializeComponent();
            m_settings = settings;
            m_settings.canceled = true;
            cmbBaudRate.SelectedItem = settings.baud_rate.ToString();
            chkVerbose.Checked = settings.verbose_mode;
            chkLegacy.Checked = settings.legacy_mode;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            m_settings.baud_rate = Convert.ToInt32(cmbBaudRate.Text);
            m_settings.verbose_mode = chkVerbose.Checked;
            m_settings.legacy_mode = chkLegacy.Checked;
            m_settings.canceled = false;
            Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            m_settings.canceled = true;
            Close();
        }

        private void InitializeComponent()
        {
            this.lblBaud = new System.Windows.Forms.Label();
            this.cmbBaudRate = new System.Windows.Forms.ComboBox();
            this.chkVerbose = new System.Windows.Forms.CheckBox();
            this.chkLegacy = new System.Windows.Forms.CheckBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblBaud.Location = new System.Drawing.Point(15, 18);
            this.lblBaud.Size = new System.Drawing.Size(70, 20);
            this.lblBaud.Text = "Baud rate:";
            this.cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaudRate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200", "230400" });
            this.cmbBaudRate.Location = new System.Drawing.Point(90, 15);
            this.cmbBaudRate.Name = "cmbBaudRate";
            this.cmbBaudRate.Size = new System.Drawing.Size(100, 21);
            this.chkVerbose.Location = new System.Drawing.Point(15, 48);
            this.chkVerbose.Name = "chkVerbose";
            this.chkVerbose.Size = new System.Drawing.Size(175, 20);
            this.chkVerbose.Text = "Verbose mode";
            this.chkLegacy.Location = new System.Drawing.Point(15, 72);
            this.chkLegacy.Name = "chkLegacy";
            this.chkLegacy.Size = new System.Drawing.Size(175, 20);
            this.chkLegacy.Text = "Legacy mode";
            this.cmdOK.Location = new System.Drawing.Point(30, 105);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.cmdCancel.Location = new System.Drawing.Point(115, 105);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(210, 145);
            this.Controls.Add(this.lblBaud);
            this.Controls.Add(this.cmbBaudRate);
            this.Controls.Add(this.chkVerbose);
            this.Controls.Add(this.chkLegacy);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Device";
            this.ResumeLayout(false);
        }
    }
}
