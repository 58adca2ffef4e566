using System;
using System.Windows.Forms;

namespace CaldeBex
{
    /// <summary>
    /// The controller's UART test: started and stopped through the main form, which hands on the
    /// counts the controller reports ("ut:").
    /// </summary>
    public class ControllerTestView : Form
    {
        private MainForm m_mainForm;
        private Label lblTotalCaption;
        private Label lblTotal;
        private Label lblUart01Caption;
        private Label lblUart01Fails;
        private Label lblUart23Caption;
        private Label lblUart23Fails;
        private Button cmdStart;
        private Button cmdStop;

        public ControllerTestView(MainForm mainform)
        {
            InitializeComponent();
            m_mainForm = mainform;
        }

        public void UpdateCounts(int total, int uart01fails, int uart23fails)
        {
            lblTotal.Text = total.ToString();
            lblUart01Fails.Text = uart01fails.ToString();
            lblUart23Fails.Text = uart23fails.ToString();
        }

        private void cmdStart_Click(object sender, EventArgs e)
        {
            m_mainForm.SetControllerTest(true);
            cmdStart.Enabled = false;
            cmdStop.Enabled = true;
        }

        private void cmdStop_Click(object sender, EventArgs e)
        {
            m_mainForm.SetControllerTest(false);
            cmdStart.Enabled = true;
            cmdStop.Enabled = false;
        }

        // The main form keeps this window, so closing it only stops the test and hides it.
        private void ControllerTestView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                if (cmdStop.Enabled)
                {
                    cmdStop_Click(sender, e);
                }
                Hide();
            }
        }

        private void InitializeComponent()
        {
            this.lblTotalCaption = new System.Windows.Forms.Label();
            this.lblTotal = new System.Windows.Forms.Label();
            this.lblUart01Caption = new System.Windows.Forms.Label();
            this.lblUart01Fails = new System.Windows.Forms.Label();
            this.lblUart23Caption = new System.Windows.Forms.Label();
            this.lblUart23Fails = new System.Windows.Forms.Label();
            this.cmdStart = new System.Windows.Forms.Button();
            this.cmdStop = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblTotalCaption.Location = new System.Drawing.Point(15, 20);
            this.lblTotalCaption.Size = new System.Drawing.Size(140, 20);
            this.lblTotalCaption.Text = "Tests run:";
            this.lblTotal.Location = new System.Drawing.Point(160, 20);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(100, 20);
            this.lblTotal.Text = "0";
            this.lblUart01Caption.Location = new System.Drawing.Point(15, 45);
            this.lblUart01Caption.Size = new System.Drawing.Size(140, 20);
            this.lblUart01Caption.Text = "UART 0/1 failures:";
            this.lblUart01Fails.Location = new System.Drawing.Point(160, 45);
            this.lblUart01Fails.Name = "lblUart01Fails";
            this.lblUart01Fails.Size = new System.Drawing.Size(100, 20);
            this.lblUart01Fails.Text = "0";
            this.lblUart23Caption.Location = new System.Drawing.Point(15, 70);
            this.lblUart23Caption.Size = new System.Drawing.Size(140, 20);
            this.lblUart23Caption.Text = "UART 2/3 failures:";
            this.lblUart23Fails.Location = new System.Drawing.Point(160, 70);
            this.lblUart23Fails.Name = "lblUart23Fails";
            this.lblUart23Fails.Size = new System.Drawing.Size(100, 20);
            this.lblUart23Fails.Text = "0";
            this.cmdStart.Location = new System.Drawing.Point(15, 105);
            this.cmdStart.Name = "cmdStart";
            this.cmdStart.Size = new System.Drawing.Size(110, 23);
            this.cmdStart.Text = "Start Test";
            this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
            this.cmdStop.Enabled = false;
            this.cmdStop.Location = new System.Drawing.Point(150, 105);
            this.cmdStop.Name = "cmdStop";
            this.cmdStop.Size = new System.Drawing.Size(110, 23);
            this.cmdStop.Text = "Stop Test";
            this.cmdStop.Click += new System.EventHandler(this.cmdStop_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(280, 145);
            this.Controls.Add(this.lblTotalCaption);
            this.Controls.Add(this.lblTotal);
            this.Controls.Add(this.lblUart01Caption);
            this.Controls.Add(this.lblUart01Fails);
            this.Controls.Add(this.lblUart23Caption);
            this.Controls.Add(this.lblUart23Fails);
            this.Controls.Add(this.cmdStart);
            this.Controls.Add(this.cmdStop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ControllerTestView";
            this.Text = "Test Lens Controller";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ControllerTestView_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
