using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CaldeBex
{
    /// <summary>
    /// Edits the saved settings the program reads. Key fields take the key pressed in them, in
    /// the form Module1.GetStringForKeypress gives. OK saves through Prefs.Settings.
    /// </summary>
    public class PreferencesForm : Form
    {
        /// <summary>
        /// Indexed together with s_keyCaptions and m_keyBoxes, so all three must keep the same
        /// order and length; InitializeComponent reads s_keyCaptions up to s_keySettings.Length.
        /// </summary>
        private static readonly string[] s_keySettings = { "FocusInFineString", "FocusInCourseString", "FocusOutFineString", "FocusOutCourseString", "ApertureOpenString", "ApertureCloseString" };
        private static readonly string[] s_keyCaptions = { "Focus in, fine:", "Focus in, coarse:", "Focus out, fine:", "Focus out, coarse:", "Aperture open:", "Aperture close:" };

        private TextBox[] m_keyBoxes;
        private CheckBox chkExtendedBaudSearch;
        private CheckBox chkAutoSearchOnStart;
        private CheckBox chkRememberWindowPosition;
        private Label lblApertureSpeed;
        private NumericUpDown numApertureSpeed;
        private RadioButton rdbMetric;
        private RadioButton rdbImperial;
        private Label lblPortsToIgnore;
        private TextBox txtPortsToIgnore;
        private Button cmdOK;
        private Button cmdCancel;

        public PreferencesForm()
        {
            InitializeComponent();
            Dictionary<string, string> settings = Prefs.Settings.RetrieveSettings();
            for (int i = 0; i < s_keySettings.Length; i++)
            {
                m_keyBoxes[i].Text = Module1.GetStringForKey(settings, s_keySettings[i]);
            }
            chkExtendedBaudSearch.Checked = Module1.GetBooleanForKey(settings, "ExtendedBaudSearch");
            chkAutoSearchOnStart.Checked = Module1.GetBooleanForKey(settings, "AutoSearchOnStart");
            chkRememberWindowPosition.Checked = Module1.GetBooleanForKey(settings, "RememberWindowPosition");
            // NumericUpDown throws when Value is set outside Minimum..Maximum, so the stored
            // number is clamped to 1..10 first: a stored 0 shows as 1, a stored 15 as 10.
            numApertureSpeed.Value = Math.Max(1, Math.Min(10, Module1.GetIntForKey(settings, "ApertureSpeed")));
            // Any stored value other than "m", a missing one included, selects feet.
            rdbMetric.Checked = (Module1.GetStringForKey(settings, "DistanceUnits") == "m");
            rdbImperial.Checked = !rdbMetric.Checked;
            // Stored as one semicolon-joined string. Empty entries are dropped, so "COM5;;COM7"
            // gives two lines.
            txtPortsToIgnore.Lines = Module1.GetStringForKey(settings, "PortsToIgnore").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private void KeyBox_KeyDown(object sender, KeyEventArgs e)
        {
            // a modifier alone is not a key of its own
            if ((e.KeyCode != Keys.ShiftKey) && (e.KeyCode != Keys.ControlKey) && (e.KeyCode != Keys.Menu))
            {
                ((TextBox)sender).Text = Module1.GetStringForKeypress(e);
            }
            // Both flags are set for every key, modifiers too, so nothing pressed is ever typed
            // into the box.
            e.SuppressKeyPress = true;
            e.Handled = true;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            for (int i = 0; i < s_keySettings.Length; i++)
            {
                settings[s_keySettings[i]] = m_keyBoxes[i].Text;
            }
            settings["ExtendedBaudSearch"] = chkExtendedBaudSearch.Checked.ToString();
            settings["AutoSearchOnStart"] = chkAutoSearchOnStart.Checked.ToString();
            settings["RememberWindowPosition"] = chkRememberWindowPosition.Checked.ToString();
            settings["ApertureSpeed"] = numApertureSpeed.Value.ToString();
            settings["DistanceUnits"] = rdbMetric.Checked ? "m" : "ft";
            // Blank lines are joined in as empty entries and fall away on the next load.
            settings["PortsToIgnore"] = string.Join(";", txtPortsToIgnore.Lines);
            Prefs.Settings.SaveSettings(settings);
            Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.m_keyBoxes = new TextBox[s_keySettings.Length];
            this.chkExtendedBaudSearch = new System.Windows.Forms.CheckBox();
            this.chkAutoSearchOnStart = new System.Windows.Forms.CheckBox();
            this.chkRememberWindowPosition = new System.Windows.Forms.CheckBox();
            this.lblApertureSpeed = new System.Windows.Forms.Label();
            this.numApertureSpeed = new System.Windows.Forms.NumericUpDown();
            this.rdbMetric = new System.Windows.Forms.RadioButton();
            this.rdbImperial = new System.Windows.Forms.RadioButton();
            this.lblPortsToIgnore = new System.Windows.Forms.Label();
            this.txtPortsToIgnore = new System.Windows.Forms.TextBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numApertureSpeed)).BeginInit();
            this.SuspendLayout();
            for (int i = 0; i < s_keySettings.Length; i++)
            {
                Label caption = new System.Windows.Forms.Label();
                caption.Location = new System.Drawing.Point(15, 18 + 26 * i);
                caption.Size = new System.Drawing.Size(110, 20);
                caption.Text = s_keyCaptions[i];
                this.m_keyBoxes[i] = new System.Windows.Forms.TextBox();
                this.m_keyBoxes[i].Location = new System.Drawing.Point(130, 15 + 26 * i);
                this.m_keyBoxes[i].Name = "txt" + s_keySettings[i];
                this.m_keyBoxes[i].ReadOnly = true;
                this.m_keyBoxes[i].Size = new System.Drawing.Size(120, 20);
                this.m_keyBoxes[i].KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyBox_KeyDown);
                this.Controls.Add(caption);
                this.Controls.Add(this.m_keyBoxes[i]);
            }
            this.chkExtendedBaudSearch.Location = new System.Drawing.Point(280, 15);
            this.chkExtendedBaudSearch.Name = "chkExtendedBaudSearch";
            this.chkExtendedBaudSearch.Size = new System.Drawing.Size(220, 20);
            this.chkExtendedBaudSearch.Text = "Extended baud search";
            this.chkAutoSearchOnStart.Location = new System.Drawing.Point(280, 41);
            this.chkAutoSearchOnStart.Name = "chkAutoSearchOnStart";
            this.chkAutoSearchOnStart.Size = new System.Drawing.Size(220, 20);
            this.chkAutoSearchOnStart.Text = "Search for the device at start";
            this.chkRememberWindowPosition.Location = new System.Drawing.Point(280, 67);
            this.chkRememberWindowPosition.Name = "chkRememberWindowPosition";
            this.chkRememberWindowPosition.Size = new System.Drawing.Size(220, 20);
            this.chkRememberWindowPosition.Text = "Remember window position";
            this.lblApertureSpeed.Location = new System.Drawing.Point(280, 96);
            this.lblApertureSpeed.Size = new System.Drawing.Size(140, 20);
            this.lblApertureSpeed.Text = "Aperture speed (1-10):";
            this.numApertureSpeed.Location = new System.Drawing.Point(425, 93);
            this.numApertureSpeed.Maximum = 10;
            this.numApertureSpeed.Minimum = 1;
            this.numApertureSpeed.Name = "numApertureSpeed";
            this.numApertureSpeed.Size = new System.Drawing.Size(60, 20);
            this.rdbMetric.Location = new System.Drawing.Point(280, 122);
            this.rdbMetric.Name = "rdbMetric";
            this.rdbMetric.Size = new System.Drawing.Size(100, 20);
            this.rdbMetric.Text = "Metres";
            this.rdbImperial.Location = new System.Drawing.Point(385, 122);
            this.rdbImperial.Name = "rdbImperial";
            this.rdbImperial.Size = new System.Drawing.Size(100, 20);
            this.rdbImperial.Text = "Feet";
            this.lblPortsToIgnore.Location = new System.Drawing.Point(15, 180);
            this.lblPortsToIgnore.Size = new System.Drawing.Size(300, 20);
            this.lblPortsToIgnore.Text = "Ports to ignore (one a line, as listed, e.g. \"... (COM5)\"):";
            this.txtPortsToIgnore.Location = new System.Drawing.Point(15, 200);
            this.txtPortsToIgnore.Multiline = true;
            this.txtPortsToIgnore.Name = "txtPortsToIgnore";
            this.txtPortsToIgnore.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtPortsToIgnore.Size = new System.Drawing.Size(485, 60);
            this.cmdOK.Location = new System.Drawing.Point(344, 272);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.cmdCancel.Location = new System.Drawing.Point(425, 272);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(515, 308);
            this.Controls.Add(this.chkExtendedBaudSearch);
            this.Controls.Add(this.chkAutoSearchOnStart);
            this.Controls.Add(this.chkRememberWindowPosition);
            this.Controls.Add(this.lblApertureSpeed);
            this.Controls.Add(this.numApertureSpeed);
            this.Controls.Add(this.rdbMetric);
            this.Controls.Add(this.rdbImperial);
            this.Controls.Add(this.lblPortsToIgnore);
            this.Controls.Add(this.txtPortsToIgnore);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreferencesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Preferences";
            ((System.ComponentModel.ISupportInitialize)(this.numApertureSpeed)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
