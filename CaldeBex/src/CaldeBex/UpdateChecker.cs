/*
 * Shows a window that compares the running application and the connected device's library with the
 * versions listed on an update server, and lets the user download either one. The constructor
 * records the device's library name, number and letter, and sets process-wide TLS rules.
 * CheckForUpdates then clears the window and starts a background thread that fetches the
 * application list, the library list and the release notes, in that order. Each check fills shared
 * fields (download URLs, file name, server library name) and updates labels and buttons through
 * helpers that move the work onto the UI thread. The button handlers read those fields later, so
 * each one only works after the matching check has enabled it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;

using CaldeBex;

using System.Threading;

namespace CaldeBex
{
    public class UpdateChecker : Form
	{
        #region "Variables"
        // Application Download URL
        private String m_appDownloadURL;
		// Library Download URL
		private string m_libraryDownloadURL;
		// name of library file on the server
		private string m_libraryDownloadName;
		// filename of the library on the device
		private string m_libraryFilename;
		// library version on device
		private int m_libraryVersion;
		// letter of library on device
		private string m_libraryLetterVersion;
		// Library Name of device's current library.
		private string m_libraryName;
		// Save file OK
		bool m_saveFile;
		// release notes directory URL
		private string m_releaseNotesURL;
		// pointer to the library setter
		MainForm m_mainForm;
		// Device connected
		private bool m_deviceConnected;
		// handle to release notes page so only one window is visible at a time
		private ReleaseNotes m_releaseNotesForm;
        #endregion

        #region "Controls"
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblMyAppVersion;
        private System.Windows.Forms.Label lblCurrentAppVersion;
        private System.Windows.Forms.Label lblCurrentLibVersion;
        private System.Windows.Forms.Label lblMyLibVersion;
        private System.Windows.Forms.Button cmdDownloadApp;
        private System.Windows.Forms.Button cmdUpdateDevice;
        private System.Windows.Forms.Button cmdSaveLibrary;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdReleaseNotes;
        private System.Windows.Forms.Label lblAppStatus;
        private System.Windows.Forms.Label lblLibraryStatus;
        private System.ComponentModel.IContainer components;
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Must be called on the UI thread, because ResetForm sets button states and label colours
        /// directly. The network work then runs on a new thread so the window stays responsive.
        /// </summary>
        public void CheckForUpdates()
        {
			ResetForm();

			// This is the thread 
			new Thread(new ThreadStart(this.UpdateCheckerThread)).Start();
        }
        #endregion

        #region "Form Event Handlers"
        private void cmdDownloadApp_Click(object sender, EventArgs e)
        {
			// Launch the browser
			Uri appUri;
			// Only an absolute http or https address taken from the server's version file is
			// handed to the shell. An empty URL, as ResetForm leaves it, fails TryCreate and shows
			// the error message instead.
			if(Uri.TryCreate(m_appDownloadURL, UriKind.Absolute, out appUri) &&
				(appUri.Scheme == Uri.UriSchemeHttp || appUri.Scheme == Uri.UriSchemeHttps))
			{
				Process.Start(appUri.AbsoluteUri);
			}
			else
			{
				MessageBox.Show("The download page could not be opened.", "Server Error");
			}
        }

		private void cmdSaveLibrary_Click(object sender, EventArgs e)
		{

			WebClient client = new WebClient();


			// The Save button is enabled only after checkLibraryVersion has stored a non-empty
			// URL, so there is a value to parse here. This line runs outside the try block below.
			Uri libdownload = new Uri(m_libraryDownloadURL);
			SaveFileDialog Dialog;

			Dialog = new SaveFileDialog();
			Dialog.Title = "Save Library File";
			Dialog.FileName = m_libraryFilename;
			Dialog.Filter = "DRAMEREX Library (*.dramerex)|*.dramerex";
			Dialog.OverwritePrompt = true;
			Dialog.ValidateNames = true;
			Dialog.CheckPathExists = true; 
			Dialog.FileOk += new CancelEventHandler(this.SaveFileOK);
			// Cleared before the dialog opens because FileOk sets it only when the user confirms a
			// name. FileName is preset to the server file name, so FileName alone cannot tell a
			// save from a cancel.
			m_saveFile = false;
			Dialog.ShowDialog();
			if(Dialog.FileName != "" && m_saveFile == true)
			{
				try
				{
					client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
					client.DownloadString(libdownload);
					// The chosen file receives the bytes from the library download URL. Any
					// network or file error ends in the same message.
					client.DownloadFile(libdownload, Dialog.FileName);
				}
				catch(Exception ex)
				{
					MessageBox.Show("The library file was unable to be downloaded.", "Server Error");
				}
			}

		}

		private void cmdUpdateDevice_Click(object sender, EventArgs e)
        {
			WebClient client = new WebClient();

			// confirmation
			if(m_libraryDownloadName != m_libraryName)
			{
				if(MessageBox.Show("Your library name is " + m_libraryName + ", while the server library is " + m_libraryDownloadName + ". Are you sure you want to continue?", "Warning - Library Mismatch", MessageBoxButtons.OKCancel) != DialogResult.OK) 
				{
					return;
				}
			}
			else
			{
				if(MessageBox.Show("Are you sure you want to upgrade from " + m_libraryName + " to " + m_libraryDownloadName + ".", "Library Upgrade", MessageBoxButtons.OKCancel) != DialogResult.OK)
				{
					return;
				}
			}

			client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

			try
			{
				byte[] data;
				Uri libdownload = new Uri(m_libraryDownloadURL);
				// open the file
				data = client.DownloadData(libdownload);
				// The window closes before the bytes go to the main form. An exception thrown by
				// DoLibraryUpdateFromData is also caught below and reported as a download failure.
				Close();
				m_mainForm.DoLibraryUpdateFromData(data);
			}
			catch(Exception e1)
			{
				MessageBox.Show("The library file was unable to be downloaded.", "Server Error");
			}
		}


        private void cmdReleaseNotes_Click(object sender, EventArgs e)
        {
			// be sure the release notes window does not overlap with another window
			if(m_releaseNotesForm != null)
			{
				m_releaseNotesForm.Close();
				if (m_releaseNotesForm      != null) m_releaseNotesForm.Dispose();
                m_releaseNotesForm      = null;
			}

			if(m_releaseNotesForm == null)
			{
				m_releaseNotesForm = new ReleaseNotes(m_releaseNotesURL);
				m_releaseNotesForm.Icon = this.Icon;
				m_releaseNotesForm.Show();
			}
			else
			{
				m_releaseNotesForm.BringToFront();
			}
        }

		private void cmdOK_Click(object sender, EventArgs e)
        {
			Close();
        }
        #endregion

        #region "My Methods"
        /// <summary>
        /// Called once from the constructor, before any check runs. A library_version of -1 marks
        /// an unknown device version. The stored number and letter are what checkLibraryVersion
        /// compares with the server's.
        /// </summary>
        private void DoMyInitializations(string libname, int library_version, string libletterversion)
		{
			lblMyAppVersion.Text = "My Application Version: " + Module1.GetApplicationVersion();
			if(library_version == -1)
			{
				lblMyLibVersion.Text 	= "My Library Version: ?";
			}
			else
			{
				lblMyLibVersion.Text 	= "My Library Version: " + library_version + libletterversion;
			}
			ResetForm();
			m_libraryName = libname;
			m_libraryLetterVersion = libletterversion;
			m_libraryVersion = library_version;

            // These ServicePointManager settings apply to the whole process, not just this form.
            // Later requests use TLS 1.2 only and accept a server certificate only when it has no
            // validation errors.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(Module1.ValidateServerCertificate);
		}

		/// <summary>
		/// Hooked to the save dialog's FileOk event, which fires only after the user confirms a
		/// valid file name.
		/// </summary>
		private void SaveFileOK(object sender, System.ComponentModel.CancelEventArgs e) 
		{
			m_saveFile = true;
		}

		/// <summary>
		/// Reads the application version list, records the download URL and reports whether the
		/// server version is newer. Returns 0 on success, 1 when the server or entry is unusable, 2
		/// for a format error, 3 for a certificate trust failure and 4 for anything else. Each case
		/// also sets the status label.
		/// </summary>
		private int checkMainVersion(string root_url)
		{
			string versionText;
			int attempt;

			versionText = null;

			using WebClient client = new WebClient();

			client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

			// build the path to the file which lists all current device versions
			try
			{
				Uri file = new Uri(root_url + "/"	+ "products/lens_controller/app_versions/currentversions.txt");
				// Up to two reads, and a non-empty result stops the loop early. An exception on
				// the first read jumps straight to the catch, so in that case there is no second
				// attempt.
				for(attempt=0; attempt<2; attempt++)
				{
					// attempt to download the version file
					using Stream stream = client.OpenRead(file);
					using StreamReader reader = new StreamReader(stream);
					versionText = reader.ReadToEnd();
					if(versionText != null && versionText != "")
					{
						break;
					}
				}
				if(versionText != null && versionText != "")
				{
					// start is the position of the application entry, and the field search runs
					// from there to the end of the text, so the first matching key after the entry
					// wins. If the entry is missing, start is -1 and Substring throws, which lands
					// in the catch's generic branch with code 4.
					int start;
					string ver;

					// look for the App Name - this is module PCBEIDeviceInterface
					// PCBEIDeviceInterface:downloadUrl=;version=1.1.8.0;name=DRAMEREX Interface;CR
					start = versionText.IndexOf("PCBEIDeviceInterface");

					// get the download url and the version of our app
					m_appDownloadURL = Module1.GetFieldFromDictionary(versionText.Substring(start), "downloadurl");

					ver = Module1.GetFieldFromDictionary(versionText.Substring(start), "version");

					if(m_appDownloadURL == "")
					{
						SetAppStatusText("Could Not Access Application Server");
						return(1);
					}

					EnableAppDownload();
					SetAppVersionText("Current Application Version: " + ver);
					if(Module1.CompareVersions(ver, Module1.GetApplicationVersion()) > 0)
					{
						SetAppStatusText("A Newer Version of the Application is Available");
						HighlightAppStatus();
					}
					else
					{
						SetAppStatusText("Your Application is Up-To-Date");
					}
				}
				else
				{
					SetAppStatusText("Could Not Access Application Server");
					return(1);
				}
			}
			catch(Exception exc)
			{
				// Errors are sorted by words in the exception message: a 404 response, a
				// FormatException from parsing numbers, and a failed certificate trust check. A
				// message with none of these gives code 4.
				if (exc.Message.Contains("404"))
				{
					SetAppStatusText("Could Not Access Application Server");
					return(1);
				}
				else if (exc.Message.Contains("not in a correct format"))
				{
					SetAppStatusText("The version file on the server is corrupt");
					return(2);
				}
				else if (exc.Message.Contains("Could not establish trust relationship"))
				{
					SetAppStatusText("Cannot access site via HTTPS");
					return(3);
				}
				else
				{
					SetAppStatusText("There Was an Error While Fetching Application Status");
					return(4);
				}
			}

			return(0);
		}

		/// <summary>
		/// Finds the device library's block in the library version list, falling back to a fixed
		/// default library when the device's name is absent. It then stores the download URL, file
		/// name and server library name and compares versions. Return codes match checkMainVersion.
		/// </summary>
		private int checkLibraryVersion(string root_url)
		{
			string versionText = null;
			string letter_version;
			int attempt;
			string devLibName;
			string numericalVersion;
			bool upgradeAvailable;



			using WebClient client = new WebClient();

			client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

			// build the path to the file which lists all current device versions
			try
			{
				Uri file = new Uri (root_url + "/" + "products/lens_controller/library_versions/currentversions.txt");
				for(attempt=0; attempt<2; attempt++)
				{
					// attempt to download the version file
					using Stream stream = client.OpenRead(file);
					using StreamReader reader = new StreamReader(stream);
					versionText = reader.ReadToEnd();
					if(versionText != null && versionText != "")
					{
						break;
					}
				}

				if(versionText != null && versionText != "")
				{
					upgradeAvailable = false;

					// Names in the server file use underscores for spaces, so the device name is
					// converted before searching.
					if(versionText.Contains(Module1.ReplaceSpacesWithUnderscores(m_libraryName)))
					{
						devLibName = m_libraryName;
						// save this for device sorting
						m_libraryDownloadName = devLibName;

                        // Cuts versionText down to the block that runs from the name up to, but
                        // not including, the next "};". Example: for "My Lib" in
                        // "A{x=1;};My_Lib{numericalversion=3;};" the result is
                        // "My_Lib{numericalversion=3;". If no "};" follows, the length is negative
                        // and Substring throws (code 4).
                        versionText = versionText.Substring(versionText.IndexOf(Module1.ReplaceSpacesWithUnderscores(m_libraryName)), versionText.IndexOf("};", versionText.IndexOf(Module1.ReplaceSpacesWithUnderscores(devLibName))) - versionText.IndexOf(Module1.ReplaceSpacesWithUnderscores(m_libraryName)));
					}
					else if(versionText.Contains(Module1.ReplaceSpacesWithUnderscores("Canon EF-232 Library")))
					{
						// Used when the device's library is not listed. m_libraryDownloadName then
						// differs from m_libraryName, which makes cmdUpdateDevice_Click show its
						// mismatch warning.
						devLibName = "Canon EF-232 Library";
						// save this for device sorting
						m_libraryDownloadName = devLibName;

                        versionText = versionText.Substring(versionText.IndexOf(Module1.ReplaceSpacesWithUnderscores(devLibName)), versionText.IndexOf("};", versionText.IndexOf(Module1.ReplaceSpacesWithUnderscores(devLibName))) - versionText.IndexOf(Module1.ReplaceSpacesWithUnderscores(devLibName)));
					}
					else
					{
						SetLibraryStatusText("Your Library is not on the Server (Yet)");
						return(1);
					}

					// at this point versionText points to just the block with the lib we are interested in
					numericalVersion = Module1.GetFieldFromDictionary(versionText, "numericalversion");
					letter_version = Module1.GetFieldFromDictionary(versionText, "letterversion");
					m_libraryFilename = Module1.GetFieldFromDictionary(versionText, "filename");

					m_libraryDownloadURL = Module1.GetFieldFromDictionary(versionText, "downloadurl");
					// Without both a URL and a file name neither library button could work, so
					// they stay disabled.
					if(m_libraryDownloadURL == "" || m_libraryFilename == "")
					{
						SetLibraryStatusText("Could Not Access Library Server");
						return(1);
					}

					EnableLibraryDownload();
					SetLibraryVersionText("Current Library Version: " + numericalVersion + letter_version);

					// check if new version available
					if(Convert.ToInt32(numericalVersion) > m_libraryVersion)
					{
						upgradeAvailable = true;
					}
					else if(Convert.ToInt32(numericalVersion) == m_libraryVersion)
					{
						// check if letter version is newer than 
						if(m_libraryLetterVersion == "" && letter_version != "")
						{
							upgradeAvailable = true;
						}
						else if (m_libraryLetterVersion != "" && letter_version != "" && Convert.ToChar(letter_version) > Convert.ToChar(m_libraryLetterVersion))
						{
							upgradeAvailable = true;
						}
					}
					if(upgradeAvailable)
					{
						SetLibraryStatusText("A Newer Version of the Library is Available");
						HighlightLibraryStatus();
					}
					else
					{
						SetLibraryStatusText("Your Library is Up-To-Date");
					}
				}
				else
				{
					SetLibraryStatusText("Could Not Access Library Server");
					return(1);
				}



			}
			catch(Exception exc)
			{
				if (exc.Message.Contains("404"))
				{
					SetLibraryStatusText("Could Not Access Library Server");
					return(1);
				}
				else if (exc.Message.Contains("not in a correct format"))
				{
					SetLibraryStatusText("The version file on the server is corrupt");
					return(2);
				}
				else if (exc.Message.Contains("Could not establish trust relationship"))
				{
					SetLibraryStatusText("Cannot access site via HTTPS");
					return(3);
				}
				else
				{
					SetLibraryStatusText("There Was an Error While Fetching Library Status");
					return(4);
				}
			}

			return(0);
		}

		/// <summary>
		/// Only checks that the release notes file can be read and is non-empty; its text is not
		/// kept. On success it stores the server root, not the file path, for the ReleaseNotes
		/// window and enables the button. Return codes match the other checks, but no status text
		/// is set.
		/// </summary>
		private int checkReleaseNotes(string root_url)
		{
			string notesText = null;
			int attempt;

			WebClient client = new WebClient();

			client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

			try
			{
				Uri releaseNotes = new Uri (root_url		+ "/"		+ "products/lens_controller/release_notes/Mellaria Release Notes.rtfd/TXT.rtf");
				for(attempt=0; attempt<2; attempt++)
				{
					// attempt to download the version file
					Stream stream = client.OpenRead(releaseNotes);
					StreamReader reader = new StreamReader(stream);
					notesText = reader.ReadToEnd();
					stream.Close();
					reader.Close();
					if(notesText != null && notesText != "")
					{
						break;
					}
				}

				if(notesText != null && notesText != "")
				{
					m_releaseNotesURL = root_url;
					EnableReleaseNotes();
				}
				else
				{
					return(1);
				}
			}
			catch(Exception exc)
			{
				if (exc.Message.Contains("404"))
				{
					return(1);
				}
				else if (exc.Message.Contains("not in a correct format"))
				{
					return(2);
				}
				else if (exc.Message.Contains("Could not establish trust relationship"))
				{
					return(3);
				}
				else
				{
					return(4);
				}
			}
			return(0);
		}
		#endregion

		#region "Thread Code"

		/// <summary>
		/// Runs the three checks one after another on the background thread. Each handles its own
		/// network and parse errors and updates the window through the helpers below, so a failing
		/// check does not stop the next one.
		/// </summary>
		private void UpdateCheckerThread()
		{
			try
			{
                SetAppStatusText("Contacting Primary Server...");
                SetLibraryStatusText("Contacting Primary Server...");

                checkMainVersion("https://www.lensvendor.example");
                checkLibraryVersion("https://www.lensvendor.example");
                checkReleaseNotes("https://www.lensvendor.example");
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region "Text Setting Delegate"
        /// <summary>
        /// The setters below share one pattern. Called off the UI thread, they call themselves
        /// again through Invoke, which waits until the UI thread has run them. If Invoke fails, for
        /// example after the window has closed, the change is dropped.
        /// </summary>
        private delegate void TextSetterDelegate(string t);
		private void SetLibraryStatusText(string t)
		{
			if(lblLibraryStatus.InvokeRequired == true)
			{
				try
				{
					TextSetterDelegate Delegate = new TextSetterDelegate(SetLibraryStatusText);
					this.Invoke(Delegate, new object[] {t});
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				lblLibraryStatus.Text = t;
			}
		}

		private void SetAppStatusText(string t)
		{
			if(lblAppStatus.InvokeRequired== true)
			{
				try
				{
					TextSetterDelegate Delegate = new TextSetterDelegate(SetAppStatusText);
					this.Invoke(Delegate, new object[] {t});
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				lblAppStatus.Text = t;
			}
		}

		private delegate void ButtonEnableDelegate();
		private void EnableAppDownload()
		{
			if(cmdDownloadApp.InvokeRequired== true)
			{
				try
				{
					ButtonEnableDelegate Delegate = new ButtonEnableDelegate(EnableAppDownload);
					this.Invoke(Delegate);
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				cmdDownloadApp.Enabled = true;
			}
		}

		private void EnableLibraryDownload()
		{
			// If either button needs the UI thread, the whole method goes through Invoke. Update
			// Device is enabled only if a device was connected when the form was built.
			if(cmdSaveLibrary.InvokeRequired== true ||
				cmdUpdateDevice.InvokeRequired== true)
			{
				try
				{
					ButtonEnableDelegate Delegate = new ButtonEnableDelegate(EnableLibraryDownload);
					this.Invoke(Delegate);
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				cmdSaveLibrary.Enabled = true;
				if(m_deviceConnected)
				{
					cmdUpdateDevice.Enabled = true;
				}
			}
		}

		private void EnableReleaseNotes()
		{
			if(cmdReleaseNotes.InvokeRequired== true)
			{
				try
				{
					ButtonEnableDelegate Delegate = new ButtonEnableDelegate(EnableReleaseNotes);
					this.Invoke(Delegate);
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				cmdReleaseNotes.Enabled = true;
			}
		}
        #endregion

        #region "Version Setting Delegate"
        private void SetLibraryVersionText(string t)
		{
			if(lblCurrentLibVersion.InvokeRequired == true)
			{
				try
				{
					TextSetterDelegate Delegate = new TextSetterDelegate(SetLibraryVersionText);
					this.Invoke(Delegate, new object[] {t});
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				lblCurrentLibVersion.Text = t;
			}
		}

		private void SetAppVersionText(string t)
		{
			if(lblCurrentAppVersion.InvokeRequired == true)
			{
				try
				{
					TextSetterDelegate Delegate = new TextSetterDelegate(SetAppVersionText);
					this.Invoke(Delegate, new object[] {t});
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				lblCurrentAppVersion.Text = t;
			}
		}
        #endregion

        #region "Highlight Delegate"
        private delegate void TextColorDelegate();
		private void HighlightLibraryStatus()
		{
			if(lblLibraryStatus.InvokeRequired == true)
			{
				try
				{
					TextColorDelegate Delegate = new TextColorDelegate(HighlightLibraryStatus);
					this.Invoke(Delegate);
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				lblLibraryStatus.ForeColor = System.Drawing.Color.Red;
			}
		}

		private void HighlightAppStatus()
		{
			if(lblAppStatus.InvokeRequired == true)
			{
				try
				{
					TextColorDelegate Delegate = new TextColorDelegate(HighlightAppStatus);
					this.Invoke(Delegate);
				}
				catch(Exception e)
				{
				}
			}
			else
			{
				lblAppStatus.ForeColor = System.Drawing.Color.Red;
			}
		}
		#endregion


		#region "window management"
		/// <summary>
		/// Sets control properties directly, so it must run on the UI thread. It is called from the
		/// constructor and again from CheckForUpdates before the thread starts. It clears the app,
		/// library and notes URLs, so the handlers see empty values until a check fills them.
		/// </summary>
		private void ResetForm()
		{
			cmdDownloadApp.Enabled = false;
			cmdSaveLibrary.Enabled = false;
			cmdReleaseNotes.Enabled = false;
			cmdUpdateDevice.Enabled = false;

			// These are the urls containing the current versions
			m_appDownloadURL = "";
			m_libraryDownloadURL = "";
			m_releaseNotesURL = "";

			SetLibraryStatusText("");
			SetAppStatusText("");
			SetAppVersionText("Current Application Version: ");
			SetLibraryVersionText("Current Library Version: ");

			lblAppStatus.ForeColor = System.Drawing.Color.Black;
			lblLibraryStatus.ForeColor = System.Drawing.Color.Black;


		}
		#endregion

		#region "dispose"
		/// <summary>
		/// components owns the tooltip created in InitializeComponent, so the tooltip is disposed
		/// along with the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				try
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// If any setup step throws, the finally block disposes the half-built form before the
		/// exception reaches the caller.
		/// </summary>
		public UpdateChecker(MainForm mainform, string libname, int library_version, string libletterversion, bool device_connected)
		{
			bool constructionSucceeded = false;
			try
			{
				InitializeComponent();
				m_mainForm = mainform;	
				m_deviceConnected = device_connected;
                m_releaseNotesForm = null;
				DoMyInitializations(libname, library_version, libletterversion);
				constructionSucceeded = true;
			}
			finally
			{
				if (!constructionSucceeded)
				{
					Dispose();
				}
			}
		}

        #endregion

		#region "Windows Form Designer generated code"
		/// <summary>
		/// Builds the layout: an application panel and a library panel, each with a status label
		/// above it, plus the notes and OK buttons. The click handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cmdDownloadApp = new System.Windows.Forms.Button();
			this.lblCurrentAppVersion = new System.Windows.Forms.Label();
			this.lblMyAppVersion = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.cmdUpdateDevice = new System.Windows.Forms.Button();
			this.cmdSaveLibrary = new System.Windows.Forms.Button();
			this.lblCurrentLibVersion = new System.Windows.Forms.Label();
			this.lblMyLibVersion = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdReleaseNotes = new System.Windows.Forms.Button();
			this.lblAppStatus = new System.Windows.Forms.Label();
			this.lblLibraryStatus = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.cmdDownloadApp);
			this.panel1.Controls.Add(this.lblCurrentAppVersion);
			this.panel1.Controls.Add(this.lblMyAppVersion);
			this.panel1.Location = new System.Drawing.Point(12, 32);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(444, 93);
			this.panel1.TabIndex = 0;
			// 
			// cmdDownloadApp
			// 
			this.cmdDownloadApp.Location = new System.Drawing.Point(298, 49);
			this.cmdDownloadApp.Name = "cmdDownloadApp";
			this.cmdDownloadApp.Size = new System.Drawing.Size(103, 23);
			this.cmdDownloadApp.TabIndex = 3;
			this.cmdDownloadApp.Text = "Download";
			this.toolTip1.SetToolTip(this.cmdDownloadApp, "Press to download the latest PC application to your hard drive.");
			this.cmdDownloadApp.UseVisualStyleBackColor = true;
			this.cmdDownloadApp.Click += new System.EventHandler(this.cmdDownloadApp_Click);
			// 
			// lblCurrentAppVersion
			// 
			this.lblCurrentAppVersion.AutoSize = true;
			this.lblCurrentAppVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblCurrentAppVersion.Location = new System.Drawing.Point(24, 52);
			this.lblCurrentAppVersion.Name = "lblCurrentAppVersion";
			this.lblCurrentAppVersion.Size = new System.Drawing.Size(200, 16);
			this.lblCurrentAppVersion.TabIndex = 1;
			this.lblCurrentAppVersion.Text = "Current Application Version:";
			// 
			// lblMyAppVersion
			// 
			this.lblMyAppVersion.AutoSize = true;
			this.lblMyAppVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblMyAppVersion.Location = new System.Drawing.Point(24, 19);
			this.lblMyAppVersion.Name = "lblMyAppVersion";
			this.lblMyAppVersion.Size = new System.Drawing.Size(171, 16);
			this.lblMyAppVersion.TabIndex = 0;
			this.lblMyAppVersion.Text = "My Application Version:";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Controls.Add(this.cmdUpdateDevice);
			this.panel2.Controls.Add(this.cmdSaveLibrary);
			this.panel2.Controls.Add(this.lblCurrentLibVersion);
			this.panel2.Controls.Add(this.lblMyLibVersion);
			this.panel2.Location = new System.Drawing.Point(12, 159);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(444, 93);
			this.panel2.TabIndex = 1;
			// 
			// cmdUpdateDevice
			// 
			this.cmdUpdateDevice.Location = new System.Drawing.Point(281, 49);
			this.cmdUpdateDevice.Name = "cmdUpdateDevice";
			this.cmdUpdateDevice.Size = new System.Drawing.Size(139, 23);
			this.cmdUpdateDevice.TabIndex = 4;
			this.cmdUpdateDevice.Text = "Update Device Firmware";
			this.toolTip1.SetToolTip(this.cmdUpdateDevice, "Press to download and update your device with the latest library firmware.");
			this.cmdUpdateDevice.UseVisualStyleBackColor = true;
			this.cmdUpdateDevice.Click += new System.EventHandler(this.cmdUpdateDevice_Click);
			// 
			// cmdSaveLibrary
			// 
			this.cmdSaveLibrary.Location = new System.Drawing.Point(298, 15);
			this.cmdSaveLibrary.Name = "cmdSaveLibrary";
			this.cmdSaveLibrary.Size = new System.Drawing.Size(103, 23);
			this.cmdSaveLibrary.TabIndex = 3;
			this.cmdSaveLibrary.Text = "Save To Disk";
			this.toolTip1.SetToolTip(this.cmdSaveLibrary, "Press to save the latest library firmware to a file on your hard drive.");
			this.cmdSaveLibrary.UseVisualStyleBackColor = true;
			this.cmdSaveLibrary.Click += new System.EventHandler(this.cmdSaveLibrary_Click);
			// 
			// lblCurrentLibVersion
			// 
			this.lblCurrentLibVersion.AutoSize = true;
			this.lblCurrentLibVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblCurrentLibVersion.Location = new System.Drawing.Point(24, 52);
			this.lblCurrentLibVersion.Name = "lblCurrentLibVersion";
			this.lblCurrentLibVersion.Size = new System.Drawing.Size(170, 16);
			this.lblCurrentLibVersion.TabIndex = 2;
			this.lblCurrentLibVersion.Text = "Current Library Version:";
			// 
			// lblMyLibVersion
			// 
			this.lblMyLibVersion.AutoSize = true;
			this.lblMyLibVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblMyLibVersion.Location = new System.Drawing.Point(24, 18);
			this.lblMyLibVersion.Name = "lblMyLibVersion";
			this.lblMyLibVersion.Size = new System.Drawing.Size(141, 16);
			this.lblMyLibVersion.TabIndex = 1;
			this.lblMyLibVersion.Text = "My Library Version:";
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(381, 272);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(75, 23);
			this.cmdOK.TabIndex = 2;
			this.cmdOK.Text = "OK";
			this.toolTip1.SetToolTip(this.cmdOK, "Exit this window.");
			this.cmdOK.UseVisualStyleBackColor = true;
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// cmdReleaseNotes
			// 
			this.cmdReleaseNotes.Location = new System.Drawing.Point(12, 272);
			this.cmdReleaseNotes.Name = "cmdReleaseNotes";
			this.cmdReleaseNotes.Size = new System.Drawing.Size(128, 23);
			this.cmdReleaseNotes.TabIndex = 3;
			this.cmdReleaseNotes.Text = "Read Release Notes";
			this.toolTip1.SetToolTip(this.cmdReleaseNotes, "Press to download and read the latest release notes.");
			this.cmdReleaseNotes.UseVisualStyleBackColor = true;
			this.cmdReleaseNotes.Click += new System.EventHandler(this.cmdReleaseNotes_Click);
			// 
			// lblAppStatus
			// 
			this.lblAppStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblAppStatus.Location = new System.Drawing.Point(12, 9);
			this.lblAppStatus.Name = "lblAppStatus";
			this.lblAppStatus.Size = new System.Drawing.Size(444, 20);
			this.lblAppStatus.TabIndex = 4;
			this.lblAppStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLibraryStatus
			// 
			this.lblLibraryStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLibraryStatus.Location = new System.Drawing.Point(12, 137);
			this.lblLibraryStatus.Name = "lblLibraryStatus";
			this.lblLibraryStatus.Size = new System.Drawing.Size(444, 20);
			this.lblLibraryStatus.TabIndex = 5;
			this.lblLibraryStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// UpdateChecker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(469, 311);
			this.Controls.Add(this.lblLibraryStatus);
			this.Controls.Add(this.lblAppStatus);
			this.Controls.Add(this.cmdReleaseNotes);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "UpdateChecker";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Updates";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
    }
}
