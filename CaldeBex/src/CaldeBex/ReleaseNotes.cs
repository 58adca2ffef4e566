/*
 * Downloads a rich-text release-notes document from a server and shows it read-only in a resizable
 * window whose OK button closes it. The constructor builds the controls first and then fetches the
 * notes synchronously, so the waiting text is replaced by the notes or an error message before the
 * constructor returns. If construction throws, the partly built form is disposed before the
 * exception propagates. The size handler keeps the text box and button at fixed margins from the
 * form's edges.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace CaldeBex {

	public class ReleaseNotes : Form {
		private RichTextBox rtbNotes;
		private Button cmdOK;
  		#region Private Fields

		private System.ComponentModel.Container components;

		#endregion Private Fields

		#region Private Methods

        private void DoMyInitializations(String root_url) {
			String notes = null;
			this.rtbNotes.Text = "Please wait. Loading...";
			try {
				using WebClient client = new WebClient();
				Uri notesUri = new Uri(root_url + "/" + "products/lens_controller/release_notes/Mellaria Release Notes.rtfd/TXT.rtf");
				client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
				// Outer loop in case we do not get valid notes
				for (int i = 0; i < 2; i++) {
					using Stream stream = client.OpenRead(notesUri);
					using StreamReader sr = new StreamReader(stream);
					notes = sr.ReadToEnd();
					// Both attempts returning an empty body fall through to the error message
					// below.
					if (notes != null && notes != "") {
						break;
					}
				}
				if (notes != null && notes != "") {
					// Assigning Rtf throws on malformed RTF, and the catch below turns that into
					// the same error message.
					this.rtbNotes.Rtf = Module1.DeleteRTFTag(notes, "mellaria450.bmp", 2);
				} else {
					this.rtbNotes.Text = "There was an error while retrieving the release notes from the server.";
				}
			} catch (Exception) {
				// A network failure, or a root_url that does not form a valid URI, ends here with
				// the same message as an empty body.
				this.rtbNotes.Text = "There was an error while retrieving the release notes from the server.";
			}
		}

		#endregion Private Methods

  		#region Public Constructors

		public ReleaseNotes(String root_url) {
            // This flag stays false if either initialization step throws, so the finally block
            // disposes the form.
            bool constructionSucceeded = false;
			try {
				this.InitializeComponent();
				this.DoMyInitializations(root_url);
				constructionSucceeded = true;
			} finally {
				if (!constructionSucceeded) {
					base.Dispose(true);
				}
			}
		}

		#endregion Public Constructors

		#region Protected Methods

        /// <summary>
        /// When disposing is true, the component container is released before the base form;
        /// otherwise only the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
			if (disposing) {
 				try {
					if (this.components != null) {
						this.components.Dispose();
					}
				} finally {
					// Runs even when disposing the components throws.
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}

		#endregion Protected Methods

		#region Private Methods

		private void InitializeComponent() {
			this.rtbNotes = new System.Windows.Forms.RichTextBox();
            this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.rtbNotes.BackColor = System.Drawing.SystemColors.Window;
			this.rtbNotes.Location = new System.Drawing.Point(15, 20);
			this.rtbNotes.Name = "rtbNotes";
			this.rtbNotes.ReadOnly = true;
			this.rtbNotes.Size = new System.Drawing.Size(520, 520);
			this.rtbNotes.TabIndex = 0;
			this.rtbNotes.Text = "";
			this.cmdOK.Location = new System.Drawing.Point(460, 561);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(75, 23);
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			this.cmdOK.UseVisualStyleBackColor = true;
			this.cmdOK.Click += new System.EventHandler(cmdOK_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(552, 596);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.rtbNotes);
			this.MinimumSize = new System.Drawing.Size(260, 300);
			this.Name = "ReleaseNotes";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Release Notes";
			this.SizeChanged += new System.EventHandler(ReleaseNotes_SizeChanged);
			this.ResumeLayout(false);
		}

		private void ReleaseNotes_SizeChanged(Object sender, System.EventArgs e) {
			// Leaves a 40 px width and 110 px height margin: a 600x700 form gives a 560x590 box
			// and the button at (500, 630).
			this.rtbNotes.Size = new System.Drawing.Size(this.Size.Width - 40, this.Size.Height - 110);
            this.cmdOK.Location = new System.Drawing.Point(this.Size.Width - 100, this.Size.Height - 70);
        }

        private void cmdOK_Click(Object sender, System.EventArgs e) {
            this.Close();
        }

		#endregion Private Methods
	}
}
