/*
 * Drives a serial lens controller from the main window. It finds the controller, reads its library
 * revision to turn features on or off, detects the attached lens, and builds the aperture and
 * focus slider scales from the lens's answers. It then polls the lens status on a one-shot timer,
 * and stores each lens's focus scale and presets in the settings. Serial events and timer ticks
 * arrive on other threads and are re-run on the form's thread with Invoke. Detection, firmware
 * upload and closing stop polling first with StopLensProcessing or HoldOffBackgroundQueries, and
 * RestartBackgroundQueries starts it again only while a device is connected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace CaldeBex
{
    public partial class MainForm : Form
    {
        // Libraries from this revision on take the aperture speed and multiplexer settings.
        private const int NEW_LIBRARY_FEATURES_REVISION = 20;
        // Controllers from this library revision on answer "bv" and take "fupdate" uploads.
        private const int NEW_PLATFORM_REVISION = 18;

        /// <summary>
        /// Every controller command goes through this port; SetDebugging hands it the current debug
        /// and MFG log writers, and the form shuts it down on closing.
        /// </summary>
        private SerialComms m_comPort = new SerialComms();
        private MainForm m_myRef;
        private Dictionary<string, string> m_appSettings;
        private StringCollection m_portsToIgnore;
        private string[] m_savedCommandLineArgs;
        private StreamReader m_comFile;
        private string m_logDirectory;
        private StreamWriter m_logFile;
        private StreamWriter m_logFileMFG;
        private bool m_programmaticEnableOfDebugLog;
        private bool m_programmaticEnableOfMFGLog;

        /// <summary>
        /// One-shot timer: RestartBackgroundQueries sets AutoReset to false, and TimerEventHandler
        /// re-arms it at the end of each tick only while m_timerRearmEnable and m_lensPollEnabled
        /// are both set.
        /// </summary>
        private System.Timers.Timer m_commTimer;
        /// <summary>
        /// Restarted by every focus command in DoFocusUpdate; a tick sends no status poll until
        /// more than 250 ms have passed since then.
        /// </summary>
        private Stopwatch m_backgroundQueryTimer;
        private bool m_timerRearmEnable;
        private bool m_lensPollEnabled;
        /// <summary>
        /// Set for the length of one tick so that a tick arriving while another is still being
        /// handled on the form's thread returns at once.
        /// </summary>
        private bool m_inLensPoll;
        /// <summary>
        /// Counts "ls" polls sent by the timer; once it reaches m_maxNumberOfMissedPolls the next
        /// tick asks the controller for "vs" instead and sets the count back to zero.
        /// </summary>
        private int m_missedPolls;
        private int m_maxNumberOfMissedPolls;
        private bool m_speedUpLensBackgroundQuery;

        private bool m_deviceConnected;
        private bool m_detectingLensController;
        private bool m_detectingLens;
        /// <summary>
        /// Taken with Monitor.TryEnter in DoLensDetect, so a second detection returns instead of
        /// waiting; because Monitor is re-entrant on one thread, m_detectingLens is what stops a
        /// nested call on the same thread.
        /// </summary>
        private object m_detectingLensLock;
        private bool m_recoveringFromError;
        private bool m_checkExtendedBaudRates;
        /// <summary>
        /// Compared with NEW_PLATFORM_REVISION and NEW_LIBRARY_FEATURES_REVISION in
        /// DoFinalUnitDetection, and passed to the update window.
        /// </summary>
        private int m_libraryNumericalRevision;
        private string m_libraryName = "";
        private string m_libraryLetterVersion = "";
        private bool m_enableNewLibraryFeatures;
        private bool m_newPlatformDetected;

        private bool m_lensConnected;
        private bool m_lensError;
        private string m_currentLensName;
        /// <summary>
        /// Parallel to the items of cmbLenses: the selected index picks whether the collimate
        /// button is enabled.
        /// </summary>
        private bool[] m_allowCollimation;
        private string[] m_lensParameters;
        private bool m_disableLensCombo;
        private string m_oldZoomReading;
        /// <summary>
        /// The last aperture range text that built the scale; an equal reading skips the rebuild,
        /// and RemoveApertureLabels clears it so the next status rebuilds the labels.
        /// </summary>
        private string m_oldApertureReading;

        /// <summary>
        /// Label i shows the iris at index open + 2 * i and belongs to aperture slider value i + 1,
        /// since value 0 has no label.
        /// </summary>
        private Label[] m_apertureLabels;
        private int m_oldNumberOfApertureStops;
        /// <summary>
        /// Index of the highlighted aperture label, -1 when none is highlighted.
        /// </summary>
        private int m_lastHighlightedLabel;
        private bool m_lastApertureLabelWasShrunk;
        /// <summary>
        /// Screen DPI divided by 96, used to scale fixed pixel positions such as the 714 of the
        /// minimum aperture label.
        /// </summary>
        private double m_graphicsScale;
        private int m_selectedAperture;
        private int m_lastAperture;
        private int m_apertureSpeed;
        /// <summary>
        /// Lowered on each tick by the number of characters the port can carry in one timer
        /// interval, and never below zero.
        /// </summary>
        private int m_apertureThrottleChars;
        private bool m_needToInitializeAperture;
        private bool m_disableApertureUpdate;

        private string m_focusRange;
        private int m_fineFocusStep;
        private int m_lastFocusValue;
        private bool m_disableFocusUpdate;
        private bool m_doingFocusSync;
        private bool m_needToLearnStops;
        private bool m_inLearnFocusStops;
        private bool m_metricUnits;
        private string m_focusInFineString;
        private string m_focusInCourseString;
        private string m_focusOutFineString;
        private string m_focusOutCourseString;
        private string m_apertureOpenString;
        private string m_apertureCloseString;

        /// <summary>
        /// Only the first m_numberOfDistanceLabels entries are in use; the slots are reused from
        /// lens to lens, and a new object is created only where a slot is null.
        /// </summary>
        private DRAMEREXDistanceLabel[] m_distanceLabels;
        private int m_numberOfDistanceLabels;
        private bool m_gatheringDistanceStops;
        /// <summary>
        /// When set, each of these strings is fed to SpontaneousResponseHandler after a lens is
        /// detected, as if the controller had sent it.
        /// </summary>
        private string[] m_simulatedDistanceStops;

        /// <summary>
        /// -1 means no preset is stored; the value is a focus slider position and is saved per lens
        /// name.
        /// </summary>
        private int m_focusPreset = -1;
        private int m_aperturePreset = -1;
        private Label m_focusPresetTickMark;
        private Label m_aperturePresetTickMark;

        /// <summary>
        /// 0 when no collimation is running, otherwise the step being shown (1 to 4);
        /// m_collimationReadings holds the "fp" answer taken at each step.
        /// </summary>
        private int m_collimationState;
        private string[] m_collimationReadings = new string[4];

        private bool m_disableGPIOUpdates;
        private int m_total_tests;
        private int m_uart01fails;
        private int m_uart23fails;
        private int m_uartTestTotalizer;

        private CollapseManagerEntry[] m_collapseEntries;
        /// <summary>
        /// Bit i is flipped together with section i's state each time that section is toggled; the
        /// value is saved as WindowState when the form closes.
        /// </summary>
        private int m_windowState;
        /// <summary>
        /// The client height with every section expanded, recorded before any section collapses, so
        /// UpdateWindowItems can shrink the window from it.
        /// </summary>
        private int m_originalClientHeight;

        private Form m_largeStatusView;
        private ControllerTestView m_controllerTestView;
        private UpdateChecker m_updateForm;

        public MainForm(string[] args)
        {
            InitializeComponent();
            // Serial events are marshalled through the form's handle, which detection at start
            // (a comfile runs before the form is shown) already needs.
            IntPtr handle = Handle;
            using (Graphics g = CreateGraphics())
            {
                // For example, at 144 DPI the scale is 1.5, and at the standard 96 DPI it is 1.0.
                m_graphicsScale = g.DpiX / 96.0;
            }
            DoMyInitializations(args);
            // The menu check mirrors the extended baud search setting after DoMyInitializations
            // has run.
            extendedBaudSearchToolStripMenuItem.Checked = m_checkExtendedBaudRates;
        }

        #region start_and_close

        /// <summary>
        /// Opens (or, when enable is false, closes) the debug log named by -debugfile under the
        /// log directory, and hands it to the serial port.
        /// </summary>
        private void SetDebugging(string[] args, bool enable)
        {
            StreamWriter closing = null;
            // A log is opened only when none is open, so a repeated enable keeps the current file
            // but still passes the parameters to the port below.
            if (enable && (m_logFile == null))
            {
                // An empty -debugfile argument falls back to a fixed file name under
                // m_logDirectory.
                string name = Module1.GetStringArg(args, "debugfile");
                if (name.Equals(""))
                {
                    name = "dramerex_debug_log.txt";
                }
                try
                {
                    Directory.CreateDirectory(m_logDirectory);
                    // The file is opened for appending, and AutoFlush writes each line to disk as
                    // it is written.
                    m_logFile = new StreamWriter(m_logDirectory + "\\" + name, true);
                    m_logFile.AutoFlush = true;
                    m_programmaticEnableOfDebugLog = true;
                }
                catch (Exception e)
                {
                    // On failure m_logFile stays null and the enable flag keeps its earlier value,
                    // so the port is handed no writer.
                    MessageBox.Show("Unable to open debug log file - " + e.Message, "File error");
                }
            }
            else if (!enable && (m_logFile != null))
            {
                // Held aside rather than closed here, so that the port is given the null writer
                // before the file closes.
                closing = m_logFile;
                m_logFile = null;
                m_programmaticEnableOfDebugLog = false;
            }
            // the port lets go of a log before it is closed
            m_comPort.SetLoggingParameters(m_programmaticEnableOfDebugLog, m_logFile, m_programmaticEnableOfMFGLog, m_logFileMFG);
            if (closing != null)
            {
                // Closed only after the port has been told to stop using it.
                closing.Close();
            }
        }

        private void UpdateUnitLabels()
        {
            lblFocusDistance.Text = "Focus Distance (" + (m_metricUnits ? "m" : "ft") + "):";
        }

        /// <summary>
        /// The collapsible sections, in the order of the WindowState bits: each has a header label,
        /// a toggle button and its group, laid out from their designer positions.
        /// </summary>
        private void CreateCollapseEntries()
        {
            Label[] labels = { lblFunctions, lblAperture, lblFocus, lblMiscControls };
            Button[] buttons = { cmdToggleFunctions, cmdToggleAperture, cmdToggleFocus, cmdToggleMiscControls };
            Control[] groups = { grpFunctions, grpAperture, grpFocus, grpMiscControls };

            // Taken before any section collapses, so it is the full height that UpdateWindowItems
            // subtracts from.
            m_originalClientHeight = ClientSize.Height;
            m_collapseEntries = new CollapseManagerEntry[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                CollapseManagerEntry entry = new CollapseManagerEntry();
                entry.m_label = labels[i];
                entry.m_button = buttons[i];
                entry.m_group = groups[i];
                // the group and the gap below it
                entry.m_size = (uint)(groups[i].Height + 6);
                entry.m_state = true;
                entry.m_originalFramePosition = (uint)groups[i].Top;
                entry.m_originalButtonPosition = (uint)buttons[i].Top;
                entry.m_originalLabelPosition = (uint)labels[i].Top;
                // The Tag holds the section index, which the shared click handler uses to find the
                // entry and its WindowState bit.
                buttons[i].Tag = i;
                buttons[i].Click += new EventHandler(cmdToggleSection_Click);
                m_collapseEntries[i] = entry;
            }
        }

        private void cmdToggleSection_Click(object sender, EventArgs e)
        {
            // The index set in CreateCollapseEntries picks both the entry and the bit to flip.
            int i = (int)((Control)sender).Tag;
            m_collapseEntries[i].m_state = !m_collapseEntries[i].m_state;
            m_windowState ^= (1 << i);
            UpdateWindowItems();
        }

        /// <summary>
        /// Moves every section up by the height of the collapsed ones above it and fits the window.
        /// </summary>
        private void UpdateWindowItems()
        {
            // Each section moves up by the sizes of the collapsed sections above it; a collapsed
            // section's own header stays where it is. For example, if sections 0 and 2 collapse
            // with groups 100 and 80 high, section 1 moves up 106, section 3 moves up 192, and the
            // window shrinks by 192.
            int offset = 0;
            foreach (CollapseManagerEntry entry in m_collapseEntries)
            {
                entry.m_label.Top = (int)entry.m_originalLabelPosition - offset;
                entry.m_button.Top = (int)entry.m_originalButtonPosition - offset;
                entry.m_group.Top = (int)entry.m_originalFramePosition - offset;
                entry.m_group.Visible = entry.m_state;
                entry.m_button.Text = entry.m_state ? "-" : "+";
                if (!entry.m_state)
                {
                    offset += (int)entry.m_size;
                }
            }
            ClientSize = new Size(ClientSize.Width, m_originalClientHeight - offset);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Polling stops before the port is shut down, so no tick sends a command to a closed
            // port.
            StopLensProcessing();
            Dictionary<string, string> layout = new Dictionary<string, string>();
            layout["WindowState"] = m_windowState.ToString();
            // The position is saved only in the normal state, so minimized or maximized
            // coordinates never replace the last normal position.
            if (WindowState == FormWindowState.Normal)
            {
                layout["WindowPositionX"] = Location.X.ToString();
                layout["WindowPositionY"] = Location.Y.ToString();
            }
            try
            {
                Prefs.Settings.SaveSettings(layout);
            }
            catch (Exception ex)
            {
                // A failed save is only logged and does not stop the form from closing.
                Module1.DebugPrintWithLogging("Unable to save the window layout: " + ex.Message, 3, m_logFile, m_programmaticEnableOfDebugLog);
            }
            // The debug log is closed after the port is shut down, and the MFG log last of all.
            m_comPort.ShutDown();
            SetDebugging(m_savedCommandLineArgs, false);
            if (m_logFileMFG != null)
            {
                m_logFileMFG.Close();
                m_logFileMFG = null;
            }
        }

        #endregion

        #region serial_events

        /// <summary>
        /// Events raised by SerialComms, run on the form's thread.
        /// </summary>
        private void HandleSerialPortEvent(int eventtype, string message)
        {
            // Calls from the port's threads are re-run on the form's thread; Invoke fails once the
            // form's handle is gone, for example while closing, and that failure is ignored.
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new SerialPortEventHandler(HandleSerialPortEvent), eventtype, message);
                }
                catch (Exception)
                {
                }
                return;
            }
            // Only the negative codes below are acted on; any other event type is ignored.
            switch (eventtype)
            {
                case -2:
                    m_lensConnected = true;
                    break;
                case -3:
                    m_lensConnected = false;
                    break;
                case -4:
                    // The message is "port:baud", so for example "COM3:9600" becomes "Looking on
                    // COM3 at 9600 baud...".
                    txtLibraryName.Text = "Looking on " + message.Replace(":", " at ") + " baud...";
                    // Repainted at once because the search blocks the form's thread until it ends.
                    txtLibraryName.Refresh();
                    break;
                case -5:
                    Module1.DebugPrintWithLogging("(Legacy adapter found on " + message + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                    break;
                case -6:
                    // Lines the controller sends on its own, such as lens status or "DONE:LA", go
                    // to SpontaneousResponseHandler.
                    SpontaneousResponseHandler(message);
                    break;
                case -7:
                    Module1.DebugPrintWithLogging("(Detection attempt " + message + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                    break;
            }
        }

        /// <summary>
        /// Reads the revisions, serial number and library of the controller just found, turns the
        /// library's features on or off, and then looks for a lens.
        /// </summary>
        private void DoFinalUnitDetection()
        {
            // Filled in by GetBasicInfo with the revisions, serial number, library revision and
            // whether a library is present.
            s_controllerInfo si = new s_controllerInfo();
            txtLibraryName.Text = "Reading device information...";
            // Repainted before the blocking read so the status text shows.
            Refresh();
            m_comPort.GetBasicInfo(si);
            txtHWRev.Text = si.hwrev;
            txtSWRev.Text = si.swrev;
            txtSerialNum.Text = si.serialnum;
            m_libraryNumericalRevision = si.libraryrevision;
            // Set from the revision alone, even when no library is reported.
            m_newPlatformDetected = (si.libraryrevision >= NEW_PLATFORM_REVISION);
            m_libraryName = "";
            m_libraryLetterVersion = "";
            if (si.nolibrary)
            {
                txtLibraryName.Text = "No Library Found";
            }
            else
            {
                // for example "Canon EF-232 Library 20a": the name, then revision and letter
                txtLibraryName.Text = m_comPort.GetLibraryString();
                // The "v" before the number is optional, so "Name v18" gives name "Name" and an
                // empty letter; text that does not end in a number keeps the whole text as the
                // name and no letter.
                Match m = Regex.Match(txtLibraryName.Text, @"^(.*) v?\d+([A-Za-z]*)$");
                m_libraryName = m.Success ? m.Groups[1].Value : txtLibraryName.Text;
                m_libraryLetterVersion = m.Success ? m.Groups[2].Value : "";
            }
            // The newer features need both a library and a revision of at least
            // NEW_LIBRARY_FEATURES_REVISION; otherwise they are turned off before the flag is
            // cleared.
            if (!si.nolibrary && (si.libraryrevision >= NEW_LIBRARY_FEATURES_REVISION))
            {
                m_enableNewLibraryFeatures = true;
                ActivateLibrarySpecificFeatures(m_apertureSpeed);
            }
            else
            {
                DeactivateLibrarySpecificFeatures();
                m_enableNewLibraryFeatures = false;
            }
            // Turned back on here after DoLibraryUpdateFromData disabled it.
            grpMiscControls.Enabled = true;
            // Each controller detection ends by detecting the lens, which restarts polling.
            DoLensDetect();
        }

        private void cmdFindDevice_Click(object sender, EventArgs e)
        {
            DeviceDetection(m_savedCommandLineArgs);
        }

        private void cmdScanAllDevices_Click(object sender, EventArgs e)
        {
            // Polling and any learning or collimation stop before the scan, so no tick talks to
            // the port during it.
            StopLensProcessing();
            cmdScanAllDevices.Enabled = false;
            cmdFindDevice.Enabled = false;
            // While this is set, timer ticks send nothing.
            m_detectingLensController = true;
            txtLibraryName.Text = "Scanning all devices...";
            Refresh();
            m_comPort.ScanAllDevices();
            // the scan leaves the controller in its bootloader
            m_needToLearnStops = true;
            // Both flags make the next DoLensDetect learn the focus range with "la" and set the
            // aperture up again.
            m_needToInitializeAperture = true;
            DoFinalUnitDetection();
            m_detectingLensController = false;
            cmdScanAllDevices.Enabled = true;
            cmdFindDevice.Enabled = true;
        }

        private void cmdUpdateFirmware_Click(object sender, EventArgs e)
        {
            OpenFileDialog library_file_dialog = new OpenFileDialog();
            library_file_dialog.Title = "Select A Library File";
            library_file_dialog.Filter = "DRAMEREX Library (*.dramerex)|*.dramerex|All Files (*.*)|*.*";
            library_file_dialog.CheckFileExists = true;
            library_file_dialog.CheckPathExists = true;
            // The dialog's result is not read; a cancel leaves FileName empty, which returns
            // below.
            library_file_dialog.ShowDialog();
            if (library_file_dialog.FileName == "")
            {
                return;
            }

            byte[] data = null;
            try
            {
                data = File.ReadAllBytes(library_file_dialog.FileName);
            }
            catch (Exception)
            {
                // DoLibraryUpdate reports a missing file
            }
            // The data is null when the file could not be read, and is passed on in that case too.
            DoLibraryUpdateFromData(data);
        }

        /// <summary>
        /// Uploads a library image with every conflicting control disabled, reports the result and
        /// detects the unit again. Used by Update Firmware and by the update window.
        /// </summary>
        public void DoLibraryUpdateFromData(byte[] data)
        {
            // Polling stops and the aperture scale, distance scale and preset buttons are removed,
            // since the unit is detected again afterwards.
            StopLensProcessing();
            RemoveApertureLabels();
            RemoveDistanceLabels();
            HidePresetButtons();

            grpMiscControls.Enabled = false;
            lblDownloadText.Text = "Updating Firmware...";
            lblDownloadText.Visible = true;
            cmdUpdateFirmware.Enabled = false;
            cmdScanAllDevices.Enabled = false;
            cmdFindDevice.Enabled = false;
            cmdUpdateLicense.Enabled = false;
            cmdDistanceStops.Enabled = false;
            configureDeviceToolStripMenuItem.Enabled = false;
            testLensControllerToolStripMenuItem.Enabled = false;
            checkForUpdatesToolStripMenuItem.Enabled = false;
            // The port moves this bar during the upload.
            pbarDownloadStatus.Style = ProgressBarStyle.Blocks;
            pbarDownloadStatus.Value = 0;

            // The platform flag set in DoFinalUnitDetection decides how SerialComms sends the
            // image; this call blocks the form's thread until the upload ends.
            int library_result = m_comPort.DoLibraryUpdate(data, pbarDownloadStatus, m_newPlatformDetected);

            lblDownloadText.Visible = false;
            cmdUpdateFirmware.Enabled = true;
            cmdUpdateLicense.Enabled = true;
            cmdDistanceStops.Enabled = true;
            configureDeviceToolStripMenuItem.Enabled = true;
            testLensControllerToolStripMenuItem.Enabled = true;
            checkForUpdatesToolStripMenuItem.Enabled = true;
            pbarDownloadStatus.Visible = false;

            // Set before the result is reported so that no tick polls while the unit is detected
            // again.
            m_detectingLensController = true;
            // Reports the upload result before re-detection, whatever that result was.
            m_comPort.DoLibraryUploadError(library_result);
            txtLibraryName.Text = "Testing Library Update...";
            m_needToLearnStops = true;
            m_needToInitializeAperture = true;
            DoFinalUnitDetection();
            m_detectingLensController = false;
            // Find and scan are enabled again only after re-detection has finished.
            cmdFindDevice.Enabled = true;
            cmdScanAllDevices.Enabled = true;
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Any earlier update window is closed and disposed, so at most one exists.
            if (m_updateForm != null)
            {
                m_updateForm.Close();
                m_updateForm.Dispose();
            }
            // The window compares against the library name, revision and letter read by the last
            // DoFinalUnitDetection, and against whether a device is connected.
            m_updateForm = new UpdateChecker(this, m_libraryName, m_libraryNumericalRevision, m_libraryLetterVersion, m_deviceConnected);
            m_updateForm.Icon = Icon;
            m_updateForm.Show();
            m_updateForm.CheckForUpdates();
        }

        #endregion

        #region lens

        /// <summary>
        /// Reads the attached lens ("lp": zoom range and widest apertures), learns its focus range
        /// when needed (ending on "DONE:LA"), names it from the lens list and asks for its status,
        /// which builds the aperture scale. With no lens answering the lens is in error.
        /// </summary>
        private void DoLensDetect()
        {
            // Non-blocking: a detection running on another thread makes this call return at once.
            if (!Monitor.TryEnter(m_detectingLensLock))
            {
                return;
            }
            try
            {
                // Catches a nested call on the same thread, which TryEnter lets through, for
                // example one started from a message pumped by the DoEvents loop below.
                if (m_detectingLens)
                {
                    return;
                }
                m_detectingLens = true;
                // Polling stops so that no "ls" traffic mixes with the detection commands.
                HoldOffBackgroundQueries();
                if (m_collimationState != 0)
                {
                    // A collimation in progress belongs to the previous lens, so it is cancelled.
                    CancelCollimation();
                }
                RemoveApertureLabels();
                RemoveDistanceLabels();
                HidePresetButtons();
                // Cleared so that the first status after detection fills in the zoom readout.
                m_oldZoomReading = "";

                string lens = m_comPort.SendCommandWithSingleLineResponse("lp");
                // Error code 23 brings up the licence error, and the answer is then checked like
                // any other.
                if (GetErrorCode(lens) == 23)
                {
                    DoInvalidLicenseError("lp");
                }
                string[] parts = lens.Split(',');
                // A lens counts as present only if the answer contains "mm" and has at least four
                // comma-separated fields; otherwise the focus and aperture groups are disabled and
                // the lens is in error.
                if (!lens.Contains("mm") || (parts.Length < 4))
                {
                    m_lensError = true;
                    m_currentLensName = "";
                    txtLensType.Text = "No Lens Detected";
                    txtLensType.Visible = true;
                    cmbLenses.Visible = false;
                    lblChooseLens.Visible = false;
                    txtCurrentZoom.Text = "";
                    txtFocusDistance.Text = "";
                    grpFocus.Enabled = false;
                    grpAperture.Enabled = false;
                    cmdCollimateLens.Enabled = false;
                }
                else
                {
                    m_lensError = false;
                    if (m_needToLearnStops)
                    {
                        // Cleared by the "DONE:LA" handling or by StopLensProcessing, either of
                        // which ends the wait below.
                        m_inLearnFocusStops = true;
                        txtLensType.Text = "Learning focus range...";
                        txtLensType.Refresh();
                        m_comPort.SendCommandWithSingleLineResponse("la");
                        // "DONE:LA" arrives through the spontaneous responses
                        Stopwatch timer = Stopwatch.StartNew();
                        // Waits at most 15 seconds plus the global timeout extension; DoEvents
                        // keeps the form painting and lets serial events marshalled onto this
                        // thread run.
                        while (m_inLearnFocusStops && (timer.ElapsedMilliseconds < 15000 + Module1.g_TimeoutExtension))
                        {
                            Application.DoEvents();
                            Thread.Sleep(10);
                        }
                    }
                    else
                    {
                        // Without learning, the stored range is read with "fp" and applied to the
                        // focus slider.
                        GetFocusRange();
                        DoStepSizeManagement();
                    }
                    // Reset so that nothing from a previous lens remains before the controls are
                    // built.
                    m_allowCollimation = new bool[0];
                    m_lensParameters = new string[0];
                    // The first four fields of the "lp" answer are passed on with the focus range
                    // text.
                    DoLensGUIControls(parts[0], parts[1], parts[2], parts[3], m_focusRange);
                    ShowPresetButtons();
                    UpdateLensAperturePresetGUI();
                    // The readout uses the slider position just set.
                    UpdateDistanceReadout(trkFocus.Value, m_metricUnits);
                    // The status answer arrives later as an "@:" line, and
                    // DoUpdateZoomAndApertures builds the aperture scale from it.
                    m_comPort.SendCommandWithNoResponse("ls");
                    if (m_simulatedDistanceStops != null)
                    {
                        foreach (string stop in m_simulatedDistanceStops)
                        {
                            // Each simulated stop is handled exactly as a received line would be.
                            SpontaneousResponseHandler(stop);
                        }
                    }
                }
                // Polling restarts only while a device is connected.
                RestartBackgroundQueries();
            }
            finally
            {
                // Both the flag and the lock are released on every exit, including an exception.
                m_detectingLens = false;
                Monitor.Exit(m_detectingLensLock);
            }
        }

        /// <summary>
        /// "fp" gives the focus range as "fmin:N fmax:N current:N".
        /// </summary>
        private string GetFocusRange()
        {
            // The raw answer is kept in m_focusRange for DoStepSizeManagement and is returned so
            // collimation can store it per step.
            m_focusRange = m_comPort.SendCommandWithSingleLineResponse("fp");
            return m_focusRange;
        }

        private void cmbLenses_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The handler does nothing while the combo is being filled and when the selection is
            // cleared to -1.
            if (m_disableLensCombo || (cmbLenses.SelectedIndex < 0))
            {
                return;
            }
            m_currentLensName = (string)cmbLenses.SelectedItem;
            cmdCollimateLens.Enabled = m_allowCollimation[cmbLenses.SelectedIndex];
            // the saved scale and presets belong to the lens name
            RemoveDistanceLabels();
            // Reading resets the count and presets first, so a lens with nothing saved shows no
            // scale and no presets.
            if (ReadLensParmsFromUserDefaults(m_currentLensName, m_distanceLabels, ref m_numberOfDistanceLabels))
            {
                // Every label of a restored scale is shown, even where labels overlap.
                DoDistanceStopsGUI(true, m_metricUnits);
            }
            UpdateLensFocusPresetGUI();
            UpdateLensAperturePresetGUI();
            // Uses the last focus value sent rather than the slider's current position.
            UpdateDistanceReadout(m_lastFocusValue, m_metricUnits);
        }

        /// <summary>
        /// From a lens status "@:70mm,f40,f220": the focal length, and the aperture range at it
        /// (open and closed, in tenths), whose change rebuilds the aperture scale.
        /// </summary>
        private void DoUpdateZoomAndApertures(string apertureRange, string focalLength)
        {
            // The zoom readout and the large status view change only when the focal length text
            // changes.
            if (focalLength != m_oldZoomReading)
            {
                m_oldZoomReading = focalLength;
                txtCurrentZoom.Text = focalLength;
                if (m_largeStatusView != null)
                {
                    ((LargeStatusView)m_largeStatusView).lblFocalLength.Text = focalLength;
                }
            }
            // An unchanged range keeps the labels already built.
            if (apertureRange == m_oldApertureReading)
            {
                return;
            }
            string[] apertures = apertureRange.Split(',');
            try
            {
                // "f40" becomes 40, then 4.0, which GetIndexFromIris turns into an iris index.
                int open = GetIndexFromIris(Convert.ToDouble(apertures[0].Replace("f", "")) / 10);
                int close = GetIndexFromIris(Convert.ToDouble(apertures[1].Replace("f", "")) / 10);
                // An index below zero for the closed end is replaced by 127.
                if (close < 0)
                {
                    close = 127;
                }
                RemoveApertureLabels();
                // Recorded only after both ends parse, so a range that fails is tried again with
                // the next status.
                m_oldApertureReading = apertureRange;

                // one slider stop every two iris indices (a quarter stop); 0 is the uninitialized
                // iris, and stop i carries label i - 1
                int stops = (close - open) / 2 + 1;
                // One more than the label count, since slider value 0 has no label.
                m_oldNumberOfApertureStops = stops + 1;
                // The guard keeps any handler run by the change of Maximum from sending an
                // aperture command.
                m_disableApertureUpdate = true;
                trkAperture.Maximum = stops;
                m_disableApertureUpdate = false;
                m_apertureLabels = new Label[stops];
                for (int i = 0; i < stops; i++)
                {
                    m_apertureLabels[i] = new Label();
                    m_apertureLabels[i].AutoSize = true;
                    m_apertureLabels[i].Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                    // Each label shows its f-number to one decimal place.
                    m_apertureLabels[i].Text = GetIrisFromIndex(open + 2 * i).ToString("F1");
                    grpAperture.Controls.Add(m_apertureLabels[i]);
                    m_apertureLabels[i].BringToFront();
                }
                // The last label is the most closed aperture.
                lblMinAperture.Text = "f/" + m_apertureLabels[stops - 1].Text;
                HighlightApertureLabel(trkAperture.Value);
            }
            catch (Exception)
            {
                // not an aperture range
            }
        }

        private void RemoveApertureLabels()
        {
            if (m_apertureLabels != null)
            {
                foreach (Label label in m_apertureLabels)
                {
                    grpAperture.Controls.Remove(label);
                    label.Dispose();
                }
            }
            m_apertureLabels = null;
            // -1 means no label is highlighted.
            m_lastHighlightedLabel = -1;
            m_oldNumberOfApertureStops = 0;
            // Cleared so that the next status rebuilds the scale even when its range has not
            // changed.
            m_oldApertureReading = "";
            lblMinAperture.Text = "";
            // A label shrunk elsewhere gets back its default place and font.
            if (m_lastApertureLabelWasShrunk)
            {
                RestoreMinApertureLabel();
            }
        }

        private void RestoreMinApertureLabel()
        {
            // The 714 design pixels are scaled by DPI, for example to 1071 at a scale of 1.5, and
            // the label sits below the slider's ticks.
            lblMinAperture.Location = new Point((int)(714 * m_graphicsScale), trkAperture.Location.Y + trkAperture.TickHeight);
            lblMinAperture.Font = Font;
            m_lastApertureLabelWasShrunk = false;
        }

        private string GetCurrentApertureString()
        {
            // Slider value v shows label v - 1; value 0, or any value beyond the labels, gives
            // "?".
            if ((m_apertureLabels != null) && (trkAperture.Value > 0) && (trkAperture.Value <= m_apertureLabels.Length))
            {
                return m_apertureLabels[trkAperture.Value - 1].Text;
            }
            return "?";
        }

        private void trkAperture_Scroll(object sender, EventArgs e)
        {
            // The guard skips programmatic changes of the slider.
            if (!m_disableApertureUpdate)
            {
                HighlightApertureLabel(trkAperture.Value);
                UpdateAperture();
            }
        }

        #endregion

        #region focus

        private void trkFocus_Scroll(object sender, EventArgs e)
        {
            DoFocusUpdate();
        }

        /// <summary>
        /// Sends the slider's focus position ("fa") unless it was the last one sent.
        /// </summary>
        private void DoFocusUpdate()
        {
            // Nothing is sent while updates are suppressed, with no device connected, or while the
            // lens is in error.
            if (m_disableFocusUpdate || !m_deviceConnected || m_lensError)
            {
                return;
            }
            int value = trkFocus.Value;
            // A position equal to the last one sent is not sent again.
            if (value == m_lastFocusValue)
            {
                return;
            }
            m_lastFocusValue = value;
            // Restarting the stopwatch holds status polls off for 250 ms after a focus move.
            m_backgroundQueryTimer.Reset();
            m_backgroundQueryTimer.Start();
            // Waits at most 250 ms for the answer.
            string stats = m_comPort.SendCommandWithSingleLineResponse("fa" + value.ToString(), 250);
            if (GetErrorCode(stats) == 23)
            {
                DoInvalidLicenseError("fa");
            }
            // The readout follows the value sent, whatever the controller answered.
            UpdateDistanceReadout(value, m_metricUnits);
        }

        /// <summary>
        /// The focus slider spans the learned range; a fine key step is 1/500 of it and a coarse
        /// one ten times that.
        /// </summary>
        private void DoStepSizeManagement()
        {
            try
            {
                int fmin = Convert.ToInt32(GetField("fmin:", m_focusRange));
                int fmax = Convert.ToInt32(GetField("fmax:", m_focusRange));
                int current = Convert.ToInt32(GetField("current:", m_focusRange));
                // The guard keeps the slider changes below from sending a focus command.
                m_disableFocusUpdate = true;
                // Minimum goes to 0 before Maximum is set, so the new maximum never falls below a
                // previous lens's minimum.
                trkFocus.Minimum = 0;
                trkFocus.Maximum = fmax;
                trkFocus.Minimum = fmin;
                // A current value outside the new range, or a missing field, ends in the catch,
                // which still lifts the guard.
                trkFocus.Value = current;
                m_disableFocusUpdate = false;
                // For example, fmin 1000 and fmax 26000 give a fine step of 25000 / 500 = 50; any
                // range under 1000 gives a step of 1.
                m_fineFocusStep = Math.Max(1, (fmax - fmin) / 500);
            }
            catch (Exception)
            {
                m_disableFocusUpdate = false;
            }
        }

        // A learned stop's distance: centimetres for metric, inches otherwise; 65535 is infinity.
        private static int StopDistance(DRAMEREXDistanceLabel stop, bool metric)
        {
            return metric ? stop.m_distanceCm : stop.m_distanceInches;
        }

        private static string DistanceText(double distance, bool metric)
        {
            // 65535 or more stands for infinity and shows as "Inf".
            if (distance >= 65535)
            {
                return "Inf";
            }
            // For example, 250 cm shows as "2.50" and 90 inches as "7.5".
            return metric ? (distance / 100).ToString("F2") : (distance / 12).ToString("F1");
        }

        /// <summary>
        /// Shows the distance at the focus position, between the learned stops on either side of
        /// it, in metres or feet.
        /// </summary>
        private void UpdateDistanceReadout(int value, bool metric)
        {
            string text = "";
            DRAMEREXDistanceLabel below = null;
            DRAMEREXDistanceLabel above = null;
            // Finds the nearest stop at or below the position and the nearest at or above it; a
            // negative position skips the search and shows nothing.
            for (int i = 0; (i < m_numberOfDistanceLabels) && (value >= 0); i++)
            {
                DRAMEREXDistanceLabel stop = m_distanceLabels[i];
                if ((stop.m_focusPosition <= value) && ((below == null) || (stop.m_focusPosition > below.m_focusPosition)))
                {
                    below = stop;
                }
                if ((stop.m_focusPosition >= value) && ((above == null) || (stop.m_focusPosition < above.m_focusPosition)))
                {
                    above = stop;
                }
            }
            // Beyond either end of the scale, the one stop found is used for both sides.
            below = below ?? above;
            above = above ?? below;
            if (below != null)
            {
                double distance = StopDistance(below, metric);
                // Between two distinct stops with finite distances the distance is interpolated.
                // For example, stops at positions 100 (120 cm) and 300 (200 cm) give 120 + 80 *
                // 150 / 200 = 180 cm at position 250, shown as "1.80 m".
                if ((above.m_focusPosition != below.m_focusPosition) && (StopDistance(above, metric) < 65535) && (distance < 65535))
                {
                    distance += (StopDistance(above, metric) - distance) * (value - below.m_focusPosition) / (above.m_focusPosition - below.m_focusPosition);
                }
                else if (value - below.m_focusPosition > above.m_focusPosition - value)
                {
                    distance = StopDistance(above, metric);
                }
                // With no stops learned the text stays empty.
                text = DistanceText(distance, metric) + (metric ? " m" : " ft");
            }
            txtFocusDistance.Text = text;
            if (m_largeStatusView != null)
            {
                ((LargeStatusView)m_largeStatusView).lblDistance.Text = text;
            }
        }

        /// <summary>
        /// Places a distance label and its tick mark above the focus slider for every learned
        /// stop. Unless all labels are wanted, a label that would run into the previous one is left
        /// out and only its tick shows.
        /// </summary>
        private void DoDistanceStopsGUI(bool show_all_labels, bool metric)
        {
            // The right edge of the last label shown; a hidden label does not move it, so the next
            // label is checked against the last visible one.
            int last_right = int.MinValue;
            for (int i = 0; i < m_numberOfDistanceLabels; i++)
            {
                DRAMEREXDistanceLabel stop = m_distanceLabels[i];
                // Any controls from an earlier call are removed first, so repeated calls do not
                // stack labels.
                RemoveDistanceLabelControls(stop);
                // The stop's focus position is turned into a pixel offset along the slider.
                int x = trkFocus.Location.X + trkFocus.GetPixelPositionFromValue(stop.m_focusPosition);

                stop.m_tickMark = new Label();
                stop.m_tickMark.BackColor = Color.Black;
                stop.m_tickMark.Bounds = new Rectangle(x, trkFocus.Location.Y + 2, 1, 7);
                grpFocus.Controls.Add(stop.m_tickMark);
                stop.m_tickMark.BringToFront();

                stop.m_labelString = new Label();
                stop.m_labelString.AutoSize = true;
                stop.m_labelString.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                stop.m_labelString.Text = DistanceText(StopDistance(stop, metric), metric);
                grpFocus.Controls.Add(stop.m_labelString);
                // Centred on the tick and 12 pixels above the slider; Width already reflects the
                // AutoSize text once the label is added.
                stop.m_labelString.Location = new Point(x - stop.m_labelString.Width / 2, trkFocus.Location.Y - 12);
                stop.m_labelString.BringToFront();
                // Only the label is hidden; its tick mark stays visible.
                if (!show_all_labels && (stop.m_labelString.Left <= last_right))
                {
                    stop.m_labelString.Visible = false;
                }
                else
                {
                    last_right = stop.m_labelString.Right;
                }
            }
        }

        private void RemoveDistanceLabelControls(DRAMEREXDistanceLabel stop)
        {
            // Either control may be null, for example for a stop that was never shown.
            foreach (Label label in new Label[] { stop.m_labelString, stop.m_tickMark })
            {
                if (label != null)
                {
                    grpFocus.Controls.Remove(label);
                    label.Dispose();
                }
            }
            stop.m_labelString = null;
            stop.m_tickMark = null;
        }

        private void RemoveDistanceLabels()
        {
            for (int i = 0; i < m_numberOfDistanceLabels; i++)
            {
                RemoveDistanceLabelControls(m_distanceLabels[i]);
            }
            // The count goes to zero but the array entries are kept for reuse.
            m_numberOfDistanceLabels = 0;
            txtFocusDistance.Text = "";
        }

        private static string LensKey(string lens_name, string item)
        {
            // For example, "Lens.<name>.Stops" holds the scale of that lens name.
            return "Lens." + lens_name + "." + item;
        }

        /// <summary>
        /// Saves the lens's focus scale ("cm,inches,position;...") and presets in the settings.
        /// </summary>
        private void WriteLensParmsToUserDefaults(string lens_name, DRAMEREXDistanceLabel[] labels, int count)
        {
            // A lens with no name is not saved.
            if (lens_name == "")
            {
                return;
            }
            string stops = "";
            for (int i = 0; i < count; i++)
            {
                // Each stop adds "cm,inches,position;", for example "250,98,1200;".
                stops += labels[i].m_distanceCm + "," + labels[i].m_distanceInches + "," + labels[i].m_focusPosition + ";";
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            values[LensKey(lens_name, "Stops")] = stops;
            values[LensKey(lens_name, "FocusPreset")] = m_focusPreset.ToString();
            values[LensKey(lens_name, "AperturePreset")] = m_aperturePreset.ToString();
            // The in-memory settings are updated as well, so a later read of this lens sees the
            // new values without reloading.
            foreach (KeyValuePair<string, string> value in values)
            {
                m_appSettings[value.Key] = value.Value;
            }
            try
            {
                // Only this lens's three keys are passed to the save.
                Prefs.Settings.SaveSettings(values);
            }
            catch (Exception ex)
            {
                Module1.DebugPrintWithLogging("Unable to save the lens settings: " + ex.Message, 3, m_logFile, m_programmaticEnableOfDebugLog);
            }
        }

        /// <summary>
        /// Restores the lens's saved focus scale into labels and its presets; true when a scale
        /// was saved.
        /// </summary>
        private bool ReadLensParmsFromUserDefaults(string lens_name, DRAMEREXDistanceLabel[] labels, ref int count)
        {
            // Reset first, so missing or unreadable entries leave no presets and an empty scale.
            m_focusPreset = -1;
            m_aperturePreset = -1;
            count = 0;
            try
            {
                string focus_preset = Module1.GetStringForKey(m_appSettings, LensKey(lens_name, "FocusPreset"));
                string aperture_preset = Module1.GetStringForKey(m_appSettings, LensKey(lens_name, "AperturePreset"));
                // An empty entry means no preset.
                m_focusPreset = (focus_preset == "") ? -1 : Convert.ToInt32(focus_preset);
                m_aperturePreset = (aperture_preset == "") ? -1 : Convert.ToInt32(aperture_preset);
                // RemoveEmptyEntries drops the empty piece after the trailing ";".
                foreach (string stop in Module1.GetStringForKey(m_appSettings, LensKey(lens_name, "Stops")).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = stop.Split(',');
                    // Only missing slots get a new object; existing ones are overwritten.
                    if (labels[count] == null)
                    {
                        labels[count] = new DRAMEREXDistanceLabel();
                    }
                    labels[count].m_distanceCm = Convert.ToInt32(fields[0]);
                    labels[count].m_distanceInches = Convert.ToInt32(fields[1]);
                    labels[count].m_focusPosition = Convert.ToInt32(fields[2]);
                    count++;
                }
            }
            catch (Exception)
            {
                // a damaged entry keeps the stops read before it
            }
            // True as soon as at least one stop was read, even when a later entry failed.
            return count > 0;
        }

        #endregion

        #region presets

        private void ShowPresetButtons()
        {
            // No buttons are shown without a working lens or while distance stops are being
            // gathered.
            if (m_lensError || m_gatheringDistanceStops)
            {
                return;
            }
            cmdSetFocusPreset.Visible = true;
            cmdGoToFocusPreset.Visible = true;
            cmdSetAperturePreset.Visible = true;
            cmdGoToAperturePreset.Visible = true;
        }

        private void HidePresetButtons()
        {
            cmdSetFocusPreset.Visible = false;
            cmdGoToFocusPreset.Visible = false;
            cmdSetAperturePreset.Visible = false;
            cmdGoToAperturePreset.Visible = false;
            // With the set buttons hidden, both tick marks are hidden as well.
            UpdateLensFocusPresetGUI();
            UpdateLensAperturePresetGUI();
        }

        // A red tick marks a stored preset on its slider while the preset buttons show.
        private Label PlacePresetTickMark(Label tick, CustomControl.CustomTrackBar slider, int preset, bool visible)
        {
            // Created on first use and added to the slider's parent, then reused.
            if (tick == null)
            {
                tick = new Label();
                tick.BackColor = Color.Red;
                slider.Parent.Controls.Add(tick);
            }
            // Shown only while the preset buttons show and the preset lies within the slider's
            // range, so a preset of -1 or one outside a new range stays hidden.
            tick.Visible = visible && (preset >= slider.Minimum) && (preset <= slider.Maximum);
            if (tick.Visible)
            {
                // Three pixels wide and centred on the preset's position.
                tick.Bounds = new Rectangle(slider.Location.X + slider.GetPixelPositionFromValue(preset) - 1, slider.Location.Y, 3, 8);
                tick.BringToFront();
            }
            return tick;
        }

        private void UpdateLensFocusPresetGUI()
        {
            m_focusPresetTickMark = PlacePresetTickMark(m_focusPresetTickMark, trkFocus, m_focusPreset, cmdSetFocusPreset.Visible);
            // Go is enabled only when a preset is stored.
            cmdGoToFocusPreset.Enabled = (m_focusPreset >= 0);
        }

        private void UpdateLensAperturePresetGUI()
        {
            m_aperturePresetTickMark = PlacePresetTickMark(m_aperturePresetTickMark, trkAperture, m_aperturePreset, cmdSetAperturePreset.Visible);
            cmdGoToAperturePreset.Enabled = (m_aperturePreset >= 0);
        }

        private void cmdSetFocusPreset_Click(object sender, EventArgs e)
        {
            m_focusPreset = trkFocus.Value;
            // Saving a preset also rewrites the lens's scale and its other preset.
            WriteLensParmsToUserDefaults(m_currentLensName, m_distanceLabels, m_numberOfDistanceLabels);
            UpdateLensFocusPresetGUI();
        }

        private void cmdGoToFocusPreset_Click(object sender, EventArgs e)
        {
            trkFocus.Value = m_focusPreset;
            // DoFocusUpdate sends the position unless it equals the last one sent.
            DoFocusUpdate();
        }

        private void cmdSetAperturePreset_Click(object sender, EventArgs e)
        {
            m_aperturePreset = trkAperture.Value;
            // Stored as an aperture slider value, saved under the current lens name.
            WriteLensParmsToUserDefaults(m_currentLensName, m_distanceLabels, m_numberOfDistanceLabels);
            UpdateLensAperturePresetGUI();
        }

        private void cmdGoToAperturePreset_Click(object sender, EventArgs e)
        {
            trkAperture.Value = m_aperturePreset;
            HighlightApertureLabel(trkAperture.Value);
            // Highlights the label and sends the aperture as a scroll would.
            UpdateAperture();
        }

        #endregion

        #region collimation

        /// <summary>
        /// Four steps, matching the four entries of m_collimationReadings.
        /// </summary>
        private static readonly string[] s_collimationSteps =
        {
            "Focus the lens on the centre target, then press Next.",
            "Focus the lens on the compensation target, then press Next.",
            "Focus the lens on the vertical target, then press Next.",
            "Focus the lens on the horizontal target, then press Finish.",
        };

        /// <summary>
        /// Each press takes the focus reading for the current step; the fourth ends the sequence.
        /// </summary>
        private void cmdCollimateLens_Click(object sender, EventArgs e)
        {
            // The first press only starts the sequence; presses 2 to 5 store the "fp" reading for
            // steps 1 to 4.
            if (m_collimationState > 0)
            {
                m_collimationReadings[m_collimationState - 1] = GetFocusRange();
            }
            m_collimationState++;
            DoCollimationStep();
        }

        private void cmdCancelCollimation_Click(object sender, EventArgs e)
        {
            CancelCollimation();
        }

        private void DoCollimationStep()
        {
            // Past the last step the state returns to 0 and the four readings go to
            // DoCollimationAlgorithm.
            if (m_collimationState > s_collimationSteps.Length)
            {
                m_collimationState = 0;
                try
                {
                    DoCollimationAlgorithm(m_collimationReadings[0], m_collimationReadings[1], m_collimationReadings[2], m_collimationReadings[3]);
                }
                catch (Exception)
                {
                    // An exception from the algorithm, for example on a reading it cannot parse,
                    // is reported here and the sequence ends anyway.
                    MessageBox.Show("The lens did not report its focus position; collimation was not completed.", "Collimation Error");
                }
            }
            // Cancel shows only while a step is in progress.
            cmdCancelCollimation.Visible = (m_collimationState != 0);
            if (m_collimationState == 0)
            {
                lblCollimationInstructions.Text = "";
                cmdCollimateLens.Text = "Collimate Lens";
            }
            else
            {
                lblCollimationInstructions.Text = "Step " + m_collimationState + " of " + s_collimationSteps.Length + ": " + s_collimationSteps[m_collimationState - 1];
                // The last step's button reads "Finish" and the others "Next".
                cmdCollimateLens.Text = (m_collimationState == s_collimationSteps.Length) ? "Finish" : "Next";
            }
        }

        #endregion

        #region gpio

        private void rdbRA0Low_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for both buttons of a pair, so only the newly checked one sends
            // the change, once per switch.
            if (rdbRA0Low.Checked)
            {
                UpdateGPIO_RA0();
            }
        }

        private void rdbRA0High_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbRA0High.Checked)
            {
                UpdateGPIO_RA0();
            }
        }

        private void rdbRA1Low_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbRA1Low.Checked)
            {
                UpdateGPIO_RA1();
            }
        }

        private void rdbRA1High_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbRA1High.Checked)
            {
                UpdateGPIO_RA1();
            }
        }

        #endregion

        #region polling

        /// <summary>
        /// Polls the lens status ("ls", answered by "@:") on the form's thread. After too many
        /// unanswered polls the controller itself is asked: silence means it is gone, an answer
        /// that the lens is in error.
        /// </summary>
        private void TimerEventHandler(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a pool thread, so the tick is re-run on the form's
            // thread; an Invoke failure, for example after the handle is gone, is ignored.
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new ElapsedEventHandler(TimerEventHandler), sender, e);
                }
                catch (Exception)
                {
                }
                return;
            }
            if (m_inLensPoll)
            {
                return;
            }
            m_inLensPoll = true;
            try
            {
                // Ticks send nothing while polling is off or either detection is running.
                if (m_lensPollEnabled && !m_detectingLens && !m_detectingLensController)
                {
                    // the throttle drains at the rate the port carries characters
                    m_apertureThrottleChars = Math.Max(0, m_apertureThrottleChars - (int)(m_comPort.GetBaud() / 10 * m_commTimer.Interval / 1000));
                    if (m_missedPolls >= m_maxNumberOfMissedPolls)
                    {
                        m_missedPolls = 0;
                        // Empty means no answer within 500 ms, which is taken as the controller
                        // being gone.
                        if (m_comPort.SendCommandWithSingleLineResponse("\rvs", 500) == "")
                        {
                            StopLensProcessing();
                            DoDeviceDisconnected();
                        }
                        else if (!m_lensError)
                        {
                            m_lensError = true;
                            txtLensType.Text = "Lens Communication Error";
                            txtLensType.Visible = true;
                            cmbLenses.Visible = false;
                            lblChooseLens.Visible = false;
                        }
                    }
                    else if (!m_backgroundQueryTimer.IsRunning || (m_backgroundQueryTimer.ElapsedMilliseconds > 250))
                    {
                        // Counted before the poll is sent; only reaching the limit or
                        // RestartBackgroundQueries here sets it back to zero.
                        m_missedPolls++;
                        m_comPort.SendCommandWithNoResponse("ls");
                    }
                }
            }
            finally
            {
                m_inLensPoll = false;
                // Re-armed here because the timer is one-shot; StopLensProcessing or
                // HoldOffBackgroundQueries clears a flag so the next tick does not re-arm.
                if (m_timerRearmEnable && m_lensPollEnabled)
                {
                    m_commTimer.Start();
                }
            }
        }

        private void HoldOffBackgroundQueries()
        {
            m_lensPollEnabled = false;
            // A tick already queued still runs, but with polling off it sends nothing and does not
            // re-arm.
            m_commTimer.Stop();
        }

        private void RestartBackgroundQueries()
        {
            // Polling never restarts without a connected device.
            if (!m_deviceConnected)
            {
                return;
            }
            m_missedPolls = 0;
            m_lensPollEnabled = true;
            m_timerRearmEnable = true;
            // One-shot, so ticks never overlap; each tick re-arms the timer itself.
            m_commTimer.AutoReset = false;
            m_commTimer.Start();
        }

        /// <summary>
        /// Stops polling and ends any focus scale learning or collimation in progress.
        /// </summary>
        private void StopLensProcessing()
        {
            HoldOffBackgroundQueries();
            // Unlike HoldOffBackgroundQueries, this also stops a queued tick from re-arming the
            // timer.
            m_timerRearmEnable = false;
            // Ends the wait loop in DoLensDetect if focus learning is in progress.
            m_inLearnFocusStops = false;
            if (m_gatheringDistanceStops)
            {
                m_gatheringDistanceStops = false;
                StopDistanceStopGUI();
            }
            if (m_collimationState != 0)
            {
                CancelCollimation();
            }
        }

        #endregion

        #region other_windows

        private void UpdateControllerTest(int total, int uart01fails, int uart23fails)
        {
            // The counts are dropped when no test window is open.
            if (m_controllerTestView != null)
            {
                m_controllerTestView.UpdateCounts(total, uart01fails, uart23fails);
            }
        }

        /// <summary>
        /// Starts ("tu1") or stops ("tu0") the controller's UART test, whose counts arrive as "ut:".
        /// </summary>
        public void SetControllerTest(bool run)
        {
            // Nothing is sent without a connected device.
            if (!m_deviceConnected)
            {
                return;
            }
            if (run)
            {
                // Polling stays off for as long as the test runs and restarts after "tu0".
                HoldOffBackgroundQueries();
                m_comPort.SendCommandWithSingleLineResponse("\rtu1");
            }
            else
            {
                m_comPort.SendCommandWithSingleLineResponse("\rtu0");
                RestartBackgroundQueries();
            }
        }

        /// <summary>
        /// Applies the settings the preferences window may have changed.
        /// </summary>
        private void TestSettings()
        {
            extendedBaudSearchToolStripMenuItem.Checked = m_checkExtendedBaudRates;
            if (m_deviceConnected)
            {
                // The aperture speed setting is sent again only to a connected unit.
                ActivateLibrarySpecificFeatures(m_apertureSpeed);
            }
            UpdateUnitLabels();
            if (m_numberOfDistanceLabels > 0)
            {
                // Unlike a restored scale, labels that would overlap are hidden here.
                DoDistanceStopsGUI(false, m_metricUnits);
            }
            // Redrawn in the current units from the last focus value sent.
            UpdateDistanceReadout(m_lastFocusValue, m_metricUnits);
        }

        #endregion
    }
}
