/*
 * Drives the main window's device workflow: startup setup from command-line arguments and saved
 * settings, serial search for a lens controller, lens identification against a text list, license
 * and configuration updates, and a few menu actions. Detection is guarded by the shared flag
 * m_detectingLensController, which DeviceDetection and the license update raise while they run and
 * which the lens connect and disconnect handlers check before running DoLensDetect. The flags
 * m_needToLearnStops and m_needToInitializeAperture are set whenever the controller, lens or
 * license changes, so the next detection pass relearns the stops and the aperture.
 * DoLensGUIControls turns raw zoom and f-number strings into numbers, and DetectLensType matches
 * them against the lens list to fill the lens name, collimation and parameter arrays that
 * DoCollimationAlgorithm reads later.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.IO;

namespace CaldeBex
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region lens_management_detection // license update, initialization

        /// <summary>
        /// Lets the user pick a license file, sends it to the controller while every detection and
        /// configuration control is disabled, and then runs a detection path chosen by the numeric
        /// result.
        /// </summary>
        private void cmdUpdateLicense_Click(object sender, EventArgs e)
        {
            string license_file;

            OpenFileDialog license_file_dialog = new OpenFileDialog();

            license_file_dialog.Title = "Select A Mellaria Engineering License File";

            license_file_dialog.Filter = "DRAMEREX License File (*.bel)|*.bel|All Files (*.*)|*.*";
            license_file_dialog.CheckFileExists = true;
            license_file_dialog.CheckPathExists = true;
            license_file_dialog.ShowDialog();

            // An empty FileName means the dialog was cancelled, so nothing is stopped or changed.
            if (license_file_dialog.FileName == "")
            {
                return;
            }

            license_file = license_file_dialog.FileName;

            // Lens polling and the aperture, distance and preset overlays are torn down before the
            // upload, because the lens state may differ once the license changes.
            StopLensProcessing();
            RemoveApertureLabels();
            RemoveDistanceLabels();
            HidePresetButtons();

            grpMiscControls.Enabled = false;

            lblDownloadText.Text = "Updating License...";
            lblDownloadText.Visible = true;
            cmdUpdateFirmware.Enabled = false;
            cmdScanAllDevices.Enabled = false;
            cmdFindDevice.Enabled = false;
            cmdUpdateLicense.Enabled = false;
            cmdDistanceStops.Enabled = false;
            configureDeviceToolStripMenuItem.Enabled = false;
            testLensControllerToolStripMenuItem.Enabled = false;
            checkForUpdatesToolStripMenuItem.Enabled = false;

            // Blocks until the upload finishes and uses pbarDownloadStatus for progress; the
            // result code selects the branch below.
            int license_result = m_comPort.DoLicenseUpdate(license_file, pbarDownloadStatus);

            lblDownloadText.Visible = false;
            cmdUpdateFirmware.Enabled = true;
            cmdUpdateLicense.Enabled = true;
            cmdDistanceStops.Enabled = true;
            configureDeviceToolStripMenuItem.Enabled = true;
            testLensControllerToolStripMenuItem.Enabled = true;
            checkForUpdatesToolStripMenuItem.Enabled = true;
            pbarDownloadStatus.Visible = false;

            m_detectingLensController = true; // force any rescan from serial port handler to wait until we're done

            // Reports the result code to the user before the switch acts on it.
            m_comPort.DoLicenseUpdateError(license_result);

            // For -5, -3 and -1 only a lens redetect runs. For -4 and -2 the stops and aperture
            // are also marked for relearning first. Any other value goes through the full unit
            // detection instead. The default branch does not re-enable grpMiscControls here.
            switch (license_result)
            {
                case -5:
                case -3:
                case -1:
                    grpMiscControls.Enabled = true;
                    DoLensDetect();
                    break;

                case -4:
                case -2:
                    m_needToLearnStops = true;
                    m_needToInitializeAperture = true;
                    grpMiscControls.Enabled = true;
                    DoLensDetect();
                    break;

                default:
                    txtLibraryName.Text = "Testing License Update...";
                    m_needToLearnStops = true;
                    m_needToInitializeAperture = true;
                    DoFinalUnitDetection();
                    break;
            }

            // Cleared only after the chosen detection returns, and the find and scan buttons come
            // back last, so no new search can start partway through.
            m_detectingLensController = false;
            cmdFindDevice.Enabled = true;
            cmdScanAllDevices.Enabled = true;
        }

        /// <summary>
        /// Uses the lens parameter string that matches the lens chosen in the combo, or entry 0
        /// when only one lens was matched. Each of f1 to f4 is a space-separated record read with
        /// GetField for its "current:" and "fmin:" values.
        /// </summary>
        private void DoCollimationAlgorithm(string f1, string f2, string f3, string f4)
        {
            string parms;
            bool show_results = true;
            bool debug = false;
            double result = 0;

            // The combo is visible only when DetectLensType matched more than one lens, so
            // SelectedIndex lines up with m_lensParameters.
            if (cmbLenses.Visible == true)
            {
                parms = m_lensParameters[cmbLenses.SelectedIndex];
            }
            else
            {
                parms = m_lensParameters[0];
            }

            try
            {
                double pa = Convert.ToDouble(GetField("pa:", parms));
            }
            catch (Exception)
            {
            }

            try
            {
                double pb = Convert.ToDouble(GetField("pb:", parms));
            }
            catch (Exception)
            {
            }

            try
            {
                double pc = Convert.ToDouble(GetField("pc:", parms));
            }
            catch (Exception)
            {
            }

            // A "p:debug" token anywhere in the lens parameters turns on the focus-point message
            // box below.
            if (parms.Contains("p:debug"))
            {
                debug = true;
            }
            else
            {
                debug = false;
            }

            // what are the sizes of the dynamic ranges

            int comp = Convert.ToInt32(GetField("current:", f2));
            int cmin = Convert.ToInt32(GetField("fmin:", f2));

            int aper = Convert.ToInt32(GetField("current:", f1));
            int amin = Convert.ToInt32(GetField("fmin:", f1));

            int hzom = Convert.ToInt32(GetField("current:", f4));
            int hmin = Convert.ToInt32(GetField("fmin:", f4));

            int vzom = Convert.ToInt32(GetField("current:", f3));
            int vmin = Convert.ToInt32(GetField("fmin:", f3));

            if (debug)
            {
                // Each value shown is the offset above the range floor, for example "current:1200
                // fmin:200" gives 1000.
                int f4value  = Convert.ToInt32(GetField("current:", f4)) - Convert.ToInt32(GetField("fmin:", f4));
                int f3value  = Convert.ToInt32(GetField("current:", f3)) - Convert.ToInt32(GetField("fmin:", f3));
                int f2value  = Convert.ToInt32(GetField("current:", f2)) - Convert.ToInt32(GetField("fmin:", f2));
                int f1value = Convert.ToInt32(GetField("current:", f1)) - Convert.ToInt32(GetField("fmin:", f1));
                MessageBox.Show("f1 = " + f1value.ToString() + '\r' + "f2 = " + f2value.ToString() + '\r' + "f3 = " + f3value.ToString() + '\r' + "f4 = " + f4value.ToString(), "Focus Points");
            }

            if (show_results)
            {
                MessageBox.Show("The result is " + result.ToString("F2"), "Polynomial Result");
            }
        }

        /// <summary>
        /// Runs one-time form setup from the command-line arguments and saved settings. It resets
        /// every state field, opens the optional logs, hooks the serial port and timer, restores
        /// the window layout, and then either replays a command file or starts an automatic device
        /// search.
        /// </summary>
        private void DoMyInitializations(string[] args)
        {
            string input_file;
            string log_file_name = "";
            StreamReader distance_file = null;
            string exe_path = null;
            string dir_name;
            string buffer = null;
            string item=null;
            MFGStatus status_display=null;
            char[] space_delim=null;
            string[] line_parms=null;
            int x, y;

            bool running_file=false;
            bool do_detect = false;

            Module1.g_TimeoutExtension = 0; // default

            // Only a latency from 1 to 19999 is accepted; zero, negative or larger values leave
            // the extension at 0.
            int latency = Module1.GetIntegerArg(args, "addlatency");

            if ((latency > 0) && (latency < 20000))
                Module1.g_TimeoutExtension = (uint)latency;

            m_backgroundQueryTimer = new System.Diagnostics.Stopwatch();

            m_collimationState = 0;
            m_lastHighlightedLabel = -1;
            m_libraryNumericalRevision = -1;

            m_selectedAperture = 0;
            m_uartTestTotalizer = 0;

            m_checkExtendedBaudRates = false;

            m_recoveringFromError = false;
            m_needToLearnStops = true;
            m_needToInitializeAperture = true;

            m_detectingLensController = false;
            m_detectingLens = false;
            
            m_timerRearmEnable = false;

            m_inLearnFocusStops = false;
            m_speedUpLensBackgroundQuery = false;

            grpFunctions.Enabled = false;
            grpFocus.Enabled = false;
            grpMiscControls.Enabled = false;
            grpAperture.Enabled = false;
            cmdCollimateLens.Enabled = false;

            m_disableGPIOUpdates = false;
            m_disableApertureUpdate = false;
            m_disableFocusUpdate = false;
            m_gatheringDistanceStops = false;

            m_lastApertureLabelWasShrunk = false;

            m_lensPollEnabled = false;
            m_inLensPoll = false;
            m_disableLensCombo = false;

            m_metricUnits = true;

            m_doingFocusSync = false;
            m_lastFocusValue = -1;

            m_largeStatusView = null;

            m_savedCommandLineArgs = args;

            // The trackbars raise their own ScrollDelegate event, so the handlers are attached
            // here and not through the designer.
            trkAperture.Scroll    += new CustomControl.CustomTrackBar.ScrollDelegate(trkAperture_Scroll);
            trkFocus.Scroll       += new CustomControl.CustomTrackBar.ScrollDelegate(trkFocus_Scroll);

            exe_path = Application.StartupPath;

            // Logs go to a Logs folder beside the executable unless a "logdir" argument replaces
            // the whole directory path.
            dir_name = exe_path + "\\Logs";

            if (Module1.InArguments(args, "logdir"))
            {
                dir_name = Module1.GetStringArg(args, "logdir");
            }
            m_logDirectory = dir_name;
            if (Module1.InArguments(args, "logfile"))
            {
                m_programmaticEnableOfMFGLog = true;
                log_file_name = Module1.GetStringArg(args, "logfile");
                // An empty "logfile" value falls back to a default file name, and any other value
                // is taken as relative to the log directory.
                if (log_file_name.Equals(""))
                {
                    log_file_name = dir_name + "\\dramerex_manufacturing_log.txt";
                }
                else
                {
                    log_file_name = dir_name + "\\" + log_file_name;
                }
                buffer = Path.GetDirectoryName(log_file_name);
                try
                {
                    // The directory is created on demand; if it or the file cannot be opened,
                    // manufacturing logging is turned off and startup carries on.
                    if ((!buffer.Equals("")) && (!Directory.Exists(buffer)))
                    {
                        Directory.CreateDirectory(buffer);
                    }
                    m_logFileMFG = new StreamWriter(log_file_name, true);    // "append" is true
                }
                catch (Exception e)
                {
                    MessageBox.Show("Unable to open manufacturing log file - " + e.Message, "File error");
                    m_programmaticEnableOfMFGLog = false;
                }
            }
            else
            {
                m_programmaticEnableOfMFGLog = false;
            }

            // The port is initialized with this form before the serial event is hooked, so events
            // reach HandleSerialPortEvent only once the port is set up.
            m_comPort.Initialize( this );

            m_comPort.OnSerialEvent += new SerialPortEventHandler(HandleSerialPortEvent);

            m_commTimer = new System.Timers.Timer();
            m_commTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.TimerEventHandler);

            m_allowCollimation = new bool[0];
            // Fixed room for 50 distance labels. The lens arrays start empty because
            // DetectLensType grows them one entry at a time.
            m_distanceLabels   = new DRAMEREXDistanceLabel[50];
            m_lensParameters   = new string[0];
            m_detectingLensLock= new object();
            m_oldApertureReading = "";
            m_oldZoomReading = "";
            m_focusRange = "";
            m_currentLensName = "";
            trkFocus.Maximum = 16383;
            m_myRef = this;
            m_apertureThrottleChars = 0;
            m_missedPolls = 0;
            m_maxNumberOfMissedPolls = 10;
            m_lastAperture = -1;
            m_fineFocusStep = 1;
            m_portsToIgnore = null;
            m_appSettings = null;
            m_updateForm = null;

            m_focusInFineString = "";
            m_focusInCourseString = "";
            m_focusOutFineString = "";
            m_focusOutCourseString = "";
            m_apertureOpenString = "";
            m_apertureCloseString = "";

            txtFocusDistance.AutoSize = false;

            m_aperturePresetTickMark = m_focusPresetTickMark = null;
            m_simulatedDistanceStops = null;
            m_programmaticEnableOfDebugLog = false;

            // A "ddebug" argument stops "debugfile" from switching on debug logging through
            // SetDebugging.
            if (Module1.InArguments(args, "debugfile") && !Module1.InArguments(args, "ddebug"))
            {
                SetDebugging(args, true);
            }

            // Runs after both log decisions above, so the port gets the final enable flags and
            // writers.
            m_comPort.SetLoggingParameters(m_programmaticEnableOfDebugLog, m_logFile, m_programmaticEnableOfMFGLog, m_logFileMFG);

            GetSettings();

            FinishSettingsManagement();

            UpdateUnitLabels();

            CreateCollapseEntries();

            // Each bit of the saved WindowState sets one collapse entry, for example 5 (binary
            // 101) expands entries 0 and 2 and collapses the rest.
            m_windowState = Module1.GetIntForKey(m_appSettings, "WindowState");

            for (int i = 0; i < m_collapseEntries.Length; ++i)
            {
                if ((m_windowState & (1 << i)) != 0)
                {
                    m_collapseEntries[i].m_state = true;
                }
                else
                {
                    m_collapseEntries[i].m_state = false;
                }
            }

            UpdateWindowItems();

            if (Module1.GetBooleanForKey(m_appSettings, "RememberWindowPosition"))
            {
                try
                {
                    x = Module1.GetIntForKey(m_appSettings, "WindowPositionX");
                    y = Module1.GetIntForKey(m_appSettings, "WindowPositionY");
                    // A negative saved coordinate means no usable position, so the window is
                    // centered; a failed settings read leaves the default start position.
                    if ((x >= 0) && (y >= 0))
                    {
                        StartPosition = FormStartPosition.Manual;
                        Location = new Point(x, y);
                    }
                    else
                    {
                        StartPosition = FormStartPosition.CenterScreen;
                    }
                }
                catch (Exception) 
                {
                }
            }

            running_file = false;

            // Each line of the "distance" file becomes one entry of m_simulatedDistanceStops. A
            // read failure is ignored, and running_file then stays false.
            if (Module1.InArguments(args, "distance"))
            {
                try
                {
                    m_simulatedDistanceStops = new string[0];
                    x = 0;
                    input_file = Module1.GetStringArg(args, "distance");
                    distance_file=new StreamReader(input_file);
                    while (!distance_file.EndOfStream)
                    {
                        buffer = distance_file.ReadLine();
                        Array.Resize(ref m_simulatedDistanceStops, m_simulatedDistanceStops.Length + 1);
                        m_simulatedDistanceStops[x] = buffer;
                        ++x;
                    }
                    distance_file.Close();
                    running_file=true;
                }
                catch(Exception)
                {
                }
            }

            // In command-file mode each line is split on single spaces and used as its own
            // argument list for a full DeviceDetection pass, and each pass result is posted to the
            // status window.
            if (Module1.InArguments(args, "comfile"))
            {
                try
                {
                    status_display = new MFGStatus();
                    status_display.Show();
                    status_display.BringToFront();
                    input_file = Module1.GetStringArg(args, "comfile");
                    m_comFile = new StreamReader(input_file);
                    running_file = true;

                    if (!m_comFile.EndOfStream)
                    {
                        while (!m_comFile.EndOfStream)
                        {
                            item = m_comFile.ReadLine();
                            space_delim = new char[1];
                            space_delim[0] = ' ';
                            line_parms = item.Split(space_delim);

                            // The port is closed before each line, so every pass searches from
                            // scratch.
                            m_comPort.ClosePort();
                            status_display.PostString("Testing...");
                            status_display.PostString(DeviceDetection(line_parms));
                            // Keeps the status window painting between passes, and the flush after
                            // it writes each result to the manufacturing log at once.
                            Application.DoEvents();
                            if (m_logFileMFG != null)
                            {
                                m_logFileMFG.Flush();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (((running_file == false) && (do_detect)) || (Module1.GetBooleanForKey(m_appSettings, "AutoSearchOnStart")))
            {
                // The form is shown and painted before the search, so the window is visible while
                // the search runs.
                Show();
                Refresh();
                if (!Module1.InArguments(args, "noautodetect"))
                {
                    DeviceDetection(args);
                }
            }
        }

        /// <summary>
        /// Handles a lens-connected event, which may arrive off the UI thread. The detect is
        /// marshalled with Invoke when needed and skipped entirely while a controller detection is
        /// running. Errors from Invoke are dropped.
        /// </summary>
        private void DoLensConnected()
        {
            if (m_detectingLensController == false)
            {
                if (m_myRef.InvokeRequired)
                {
                    try
                    {
                        LensDetectDelegate ld = new LensDetectDelegate(m_myRef.DoLensDetect);
                        m_myRef.Invoke(ld);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    DoLensDetect();
                }
            }
        }

        /// <summary>
        /// The cached readings and learn flags are reset first, so the redetect that follows
        /// rebuilds them from the new lens state.
        /// </summary>
        private void DoLensDisconnected()
        {
            m_needToLearnStops         = true;
            m_needToInitializeAperture = true;
            m_oldApertureReading       = "";
            m_oldZoomReading           = "";
            m_focusRange               = "";

            if (m_detectingLensController == false)
            {
                if (m_myRef.InvokeRequired)
                {
                    try
                    {
                        LensDetectDelegate ld = new LensDetectDelegate(m_myRef.DoLensDetect);
                        m_myRef.Invoke(ld);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    DoLensDetect();
                }
            }
        }
#endregion

        #region serial_port // GPIO, detection, lens type

        /// <summary>
        /// Sets the collimation state back to 0 before running DoCollimationStep, so the step runs
        /// from that initial state.
        /// </summary>
        private void CancelCollimation()
        {
            m_collimationState = 0;
            DoCollimationStep();
        }

        /// <summary>
        /// Sends "sg&lt;port&gt;,&lt;setting&gt;", for example SetGPIO(1, 2) sends "sg1,2". Error
        /// code 23 in the reply shows the license warning for the "sg" command.
        /// </summary>
        private void SetGPIO(int port, int setting)
        {
            string command_response = m_comPort.SendCommandWithSingleLineResponse("sg" + port + "," + setting);
            
            if (GetErrorCode(command_response) == 23)
            {
                DoInvalidLicenseError("sg");
            }
        }

        /// <summary>
        /// Turns the RA0 radio group into a GPIO setting: Low sends 0, High sends 1, and the
        /// remaining choice sends 2. Nothing is sent while m_disableGPIOUpdates is set.
        /// </summary>
        private void UpdateGPIO_RA0()
        {
            if (!m_disableGPIOUpdates)
            {
                if (rdbRA0Low.Checked)
                {
                    SetGPIO(0, 0);
                }
                else if (rdbRA0High.Checked)
                {
                    SetGPIO(0, 1);
                }
                else
                {
                    SetGPIO(0, 2);
                }
            }
        }

        /// <summary>
        /// Same mapping as RA0, applied to GPIO port 1.
        /// </summary>
        private void UpdateGPIO_RA1()
        {
            if (!m_disableGPIOUpdates)
            {
                if (rdbRA1Low.Checked)
                {
                    SetGPIO(1, 0);
                }
                else if (rdbRA1High.Checked)
                {
                    SetGPIO(1, 1);
                }
                else
                {
                    SetGPIO(1, 2);
                }
            }
        }

        /// <summary>
        /// Searches for a controller and, when one is found, runs any configuration requested on
        /// the command line, enables the controls and runs unit detection. A nested call returns an
        /// error string at once. The return value is the default error text unless the command-line
        /// configuration step ran and replaced it.
        /// </summary>
        private string DeviceDetection(string[] args)
        {
            string query_result = "";
            string final_result = "Error - device not detected";

            if (m_detectingLensController)
            {
                return "Error - already in detecting lens controller";
            }

            m_detectingLensController = true;

            // All lens state and the display fields are cleared before the search, so a failed
            // search leaves nothing from an earlier device on screen.
            StopLensProcessing();
            RemoveApertureLabels();
            RemoveDistanceLabels();
            HidePresetButtons();

            m_needToLearnStops         = true;
            m_needToInitializeAperture = true;
            m_focusRange               = "";
            m_deviceConnected          = false;
            m_lensConnected            = false;

            grpFunctions.Enabled = false;
            grpMiscControls.Enabled = false;
            configureDeviceToolStripMenuItem.Enabled = false;
            testLensControllerToolStripMenuItem.Enabled = false;

            m_libraryNumericalRevision = -1;

            txtPort.Text = "";
            txtBaudRate.Text = "";
            txtHWRev.Text = "";
            txtSWRev.Text = "";
            txtSerialNum.Text = "";
            txtLibraryName.Text = "Looking...";
            txtLensType.Text = "";
            txtCurrentZoom.Text = "";
            Text = "DRAMEREX Device Interface";
            Refresh();

            m_needToLearnStops = true;
            m_needToInitializeAperture = true;

            // The reply is "None" (optionally followed by ":" and detail text), "Legacy only", a
            // string containing "Error", or "port:baud".
            query_result = m_comPort.DetectLensController(args, m_checkExtendedBaudRates, m_portsToIgnore);

            if (query_result.Contains("None"))
            {
                txtLibraryName.Text = "No DRAMEREX Device Found";
                if (query_result.Contains(":"))
                {
                    // Text after the first colon is appended as the reason, for example "None:no
                    // ports" adds "(no ports )".
                    txtLibraryName.Text += "   (" + query_result.Substring(query_result.IndexOf(":") + 1) + " )";
                }
                cmdScanAllDevices.Enabled = false;
                txtPort.Text = "";
                txtBaudRate.Text = "";
                Refresh();
            }
            else if (query_result.Contains("Legacy only"))
            {
                MessageBox.Show("Only legacy devices were found. This program only supports V4 or later lens controllers.", "No Supported Devices Found");
                m_deviceConnected = false;
            }
            else if (!query_result.Contains("Error"))
            {
                m_deviceConnected = true;
                // Splits at the first colon, for example "COM3:115200" gives port "COM3" and baud
                // "115200".
                txtPort.Text = query_result.Substring(0, query_result.IndexOf(":"));
                txtBaudRate.Text = query_result.Substring(query_result.IndexOf(":") + 1);
                Text = "DRAMEREX Device Interface - " + txtPort.Text + ", " + txtBaudRate.Text + " Baud";

                if (CommandLineActionsNeeded(args))
                {
                    txtLibraryName.Text = "Please wait, performing requested actions...";
                    final_result = m_comPort.DoCommandLineConfigurations(args, pbarDownloadStatus, lblDownloadText, m_newPlatformDetected );
                }
                grpFunctions.Enabled = true;
                cmdScanAllDevices.Enabled = true;
                configureDeviceToolStripMenuItem.Enabled = true;
                testLensControllerToolStripMenuItem.Enabled = true;
                DoFinalUnitDetection();
                // The poll rate is set from the baud the port actually settled on.
                SetPollRateForBaud(m_comPort.GetBaud());
            }

            m_detectingLensController = false; // release this late so things like auto reporting can't start until we're done here
            return final_result;
        }

        private void DoInvalidLicenseError(string s)
        {
                MessageBox.Show("Your lens controller library is not licensed for command: " + s + '\r' +
                                "Some features of this program may not work or may not work correctly.", "Invalid License");
        }

        /// <summary>
        /// Shows the detected lens in the UI from the controller's raw zoom strings (with "mm") and
        /// aperture strings (with "f" and the f-number times ten). It fills either the lens combo,
        /// a single name, or a name built from the numbers, then loads stored distance stops for
        /// that name. It always returns 0.
        /// </summary>
        private Int32 DoLensGUIControls(string z1, string z2, string a1, string a2, string focusrange)
        {
            string[] lens_types;
            string aperture1, aperture2;
            double ap1,ap2;
            string zoom1,zoom2;

            ap2 = 0;
            ap1 = 0;

            zoom1 = z1.Replace("mm","");
            zoom2 = z2.Replace("mm","");

            aperture1 = a1.Replace("f","");
            aperture2 = a2.Replace("f","");

            // An aperture of "41" is treated as "40" before conversion, so it displays and matches
            // as f/4.
            if (aperture1 == "41")
            {
                aperture1 = "40";
            }

            if (aperture2 == "41")
            {
                aperture2 = "40";
            }

            grpFocus.Enabled = true;
            grpAperture.Enabled = true;
            Refresh();

            try
            {
                if (aperture1 != "")
                {
                    // The value is in tenths, for example "f28" becomes "28" and then 2.8. If
                    // parsing fails, the text box shows the error and any value already parsed is
                    // kept.
                    ap1 = (Convert.ToDouble(aperture1) / 10);
                }

                if (aperture2 != "")
                {
                    ap2 = (Convert.ToDouble(aperture2) / 10);
                }
            }
            catch (Exception)
            {
                txtLensType.Text = "Detection Error.";
                cmbLenses.Visible = false;
                txtLensType.Visible = true;
            }

                lens_types = DetectLensType(zoom1, zoom2, ap1, ap2, focusrange, ref m_allowCollimation, ref m_lensParameters);

            // Stays set while the combo is cleared and refilled, and is cleared only after presets
            // are updated.
            m_disableLensCombo = true;

            if (lens_types.Length > 1)
            {
                cmbLenses.Items.Clear();

                cmbLenses.Items.AddRange(lens_types);


                // Index 0 is selected only when the combo has no selection, and only then is
                // collimation enabled from entry 0.
                if (cmbLenses.SelectedIndex < 0)
                {
                    cmbLenses.SelectedIndex = 0;
                    cmdCollimateLens.Enabled = m_allowCollimation[0];
                }

                cmbLenses.Visible = true;
                lblChooseLens.Visible = true;
                txtLensType.Visible = false;
                m_currentLensName = (string)cmbLenses.SelectedItem;
            }
            else if (lens_types.Length == 1)
            {
                txtLensType.Text = lens_types[0];
                cmbLenses.Visible = false;
                lblChooseLens.Visible = false;
                txtLensType.Visible = true;
                cmdCollimateLens.Enabled = m_allowCollimation[0];
                m_currentLensName = lens_types[0];
            }
            else
            {
                // With no list match a name is built from the numbers, for example zooms "24" and
                // "70" with apertures 2.8 and 4 give "24-70mm f/2.8-4". A second aperture of 0 is
                // left off.
                if (ap2 != 0)
                {
                    txtLensType.Text = zoom1 + "-" + zoom2 + "mm f/" + ap1.ToString() + "-" + ap2.ToString();
                }
                else
                {
                    txtLensType.Text = zoom1 + "-" + zoom2 + "mm f/" + ap1.ToString();
                }

                    m_currentLensName = txtLensType.Text;

                    cmbLenses.Visible = false;
                    lblChooseLens.Visible = false;
                    txtLensType.Visible = true;
                    cmdCollimateLens.Enabled = false;
            }

            // Distance labels are drawn only when stored parameters exist for the current lens
            // name.
            if (ReadLensParmsFromUserDefaults(m_currentLensName, m_distanceLabels, ref m_numberOfDistanceLabels))
            {
                DoDistanceStopsGUI(true, m_metricUnits);
            }

            UpdateLensFocusPresetGUI();

            m_disableLensCombo = false;

            return 0;
        }

        /// <summary>
        /// Reads the number after "ERR": "ERR23" gives 23, "ERR" followed by non-digits gives -1,
        /// and a reply without "ERR" gives 0.
        /// </summary>
        private int GetErrorCode(string s)
        {
            int err = 0;
            int ErrorCode;

            if (s.Contains("ERR"))
            {
                err = s.IndexOf("ERR");

                try
                {
                    ErrorCode = Convert.ToInt32(s.Substring(err + 3));
                }
                catch (Exception)
                {
                    ErrorCode = -1;
                }

                return ErrorCode;
            }
            return 0;
        }

        /// <summary>
        /// Finds the iris index whose f-number is nearest the given aperture, matching within 0.5
        /// percent of the aperture. For 2.8 the tolerance is 0.014. Index 32 gives 2.828, which is
        /// outside it, but it is the first value above 2.8 and nearer than index 31 (2.708), so 32
        /// is returned. Returns -1 when the aperture is beyond index 127.
        /// </summary>
        private int GetIndexFromIris(double aperture)
        {
            int i = 0;
            double iris;
            double tolerance = aperture / 200;
            int second_i;
            do
            {
                iris = GetIrisFromIndex(i);

                if (TestFloatingPointEquivalency(aperture, iris, tolerance))
                {
                    return i;
                }
                // Once the scan passes the aperture, the nearer of the two neighbouring indices
                // wins, with ties going to the higher index. At index 0 there is no lower
                // neighbour, so the scan moves on.
                if ((iris > aperture) && i > 0)
                {
                    second_i = i - 1;
                    if ((aperture - GetIrisFromIndex(second_i)) < (iris - aperture))
                    {
                        return second_i;
                    }
                    return i;
                }

                ++i;
            }
            while (i < 128);
            return -1;
        }

        /// <summary>
        /// The f-number doubles every 16 steps and index 8 is f/1: index 8 gives 1.0, index 24
        /// gives 2.0, and index 0 gives about 0.707.
        /// </summary>
        private double GetIrisFromIndex(int i)
        {
            double x = ((Convert.ToDouble(i) - 8) * 0.0625f);
            return System.Math.Pow(2.0, x);
        }

        /// <summary>
        /// Works in both directions, and a difference exactly equal to the threshold still counts
        /// as equal.
        /// </summary>
        private bool TestFloatingPointEquivalency(double f1, double f2, double threshold)
        {
            // returns true if the floating point values are within the tolerance, false of not

            if ((f1 >= f2) && ((f1 - f2) <= threshold))
            {
                return true;
            }
            if ((f2 > f1) && ((f2 - f1) <= threshold))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The fixed 0.001 tolerance is what DetectLensType uses to compare f-numbers.
        /// </summary>
        private bool TestFloatingPointEquivalency(double f1, double f2)
        {
            return (TestFloatingPointEquivalency(f1, f2, 0.001));
        }

        /// <summary>
        /// With no comma the whole string is returned unchanged, not an empty string.
        /// </summary>
        private string GetStringToLeftOfComma(string s)
        {
            if (s.Contains(","))
            {
                return s.Substring(0,s.IndexOf(","));
            }
            return s;
        }

        /// <summary>
        /// With no comma this also returns the whole string, so a missing comma cannot be told
        /// apart from the case where the part after the comma equals the input.
        /// </summary>
        private string GetStringToRightOfComma(string s)
        {
            if (s.Contains(","))
            {
                return s.Substring(s.IndexOf(",") + 1);
            }
            return s;
        }

        /// <summary>
        /// Returns the text after the first occurrence of field up to the next space or the end of
        /// the string. For example, "fmin:" in "fmin:120 fmax:4000" gives "120". A missing field
        /// gives "".
        /// </summary>
        private string GetField(string field, string target)
        {
            int start, end;

            start = target.IndexOf(field);
            if (start < 0)
            {
                return "";
            }

            end = target.IndexOf(" ", start);
            if (end < 0)
            {
                end = target.Length;    // go to the end
            }
            return (target.Substring(field.Length + start, end - start - field.Length));
        }

        /// <summary>
        /// Matches the measured zoom, f-number and focus span against each line of the lens list in
        /// the startup folder. For each matching line it appends the name to the result and, at the
        /// same index, a collimation flag and the parameter text after "::". A missing or
        /// unreadable list returns whatever was collected, which is empty if nothing was read.
        /// </summary>
        private string[] DetectLensType(string zoom1, string zoom2, double ff1, double ff2, string frange, ref bool[] collimation_allowed, ref string[] lens_parms)
        {
            int i;
            string[] the_file;
            int c;

            double listed_low, listed_high;
            bool ok;
            string listed_fnumber;
            string fstring;
            string zoom_string;

            string[] lens_names = new string[0];
            string frange2;
            int lastint_range;
            double listed_span, measured_span;
            int d1int, d2int;
            int fm1int, fm2int;

            if (zoom1 == zoom2)
            {
                // The leading space stops a prime such as " 50mm" from matching inside "150mm".
                zoom_string = " " + zoom1 + "mm";
            }
            else
            {
                zoom_string = zoom1 + "-" + zoom2 + "mm";
            }

            if (ff1 == 0)
            {
                fstring = "";
            }
            else
            {
                if (ff2 != 0)
                {
                   // Values that are equal to one decimal place give a single f-number. ".0" is
                   // then dropped, for example 4.0 and 5.6 give "f/4-5.6". Only whether fstring is
                   // empty is used below.
                   if (ff2.ToString("F1") != ff1.ToString("F1"))
                   {
                        fstring = "f/" + ff1.ToString("F1") + "-" + ff2.ToString("F1");
                   }
                   else
                   {
                        fstring = "f/" + ff1.ToString("F1");
                   }
                }
                else
                {
                    fstring = "f/" + ff1.ToString("F1");
                }
                fstring = fstring.Replace(".0", "");
            }

            frange2 = "";

            if (frange != "")
            {
                try
                {
                    // The focus span is fmax minus fmin, for example fmin 100 and fmax 1100 give
                    // "r:1000".
                    fm1int = Convert.ToInt32(GetField("fmin:", frange));
                    fm2int = Convert.ToInt32(GetField("fmax:", frange));
                    lastint_range = fm2int - fm1int;
                    frange2 = "r:" + lastint_range.ToString();
                }
                catch (Exception)
                {
                }
            }

            // this file is a simplified list of the lenses that can be detected and the allowable ranges for those lenses
            try
            {
                the_file = System.IO.File.ReadAllLines(System.Windows.Forms.Application.StartupPath + @"\Canon EF Lens List.txt");
  
                i = 0;
                c = 0;

                while (i < the_file.GetLength(0))
                {
                    if (the_file[i].Contains(zoom_string))
                    {
                        ok = true;
                        try
                        {
                            if (fstring != "")
                            {
                                // Reads the listed f-number between "f/" and the next space, for
                                // example "3.5-5.6". A line that fails to parse here keeps ok as
                                // it was, so the line is still accepted.
                                d1int = the_file[i].IndexOf("f/");
                                d2int = d1int + 2;
                                fm1int = the_file[i].IndexOf(" ",d2int);
                                listed_fnumber = the_file[i].Substring(d2int, fm1int - d1int - 2);
                                d1int = listed_fnumber.IndexOf("-");
                                if (d1int == -1)
                                {
                                    listed_low = Convert.ToDouble(listed_fnumber);
                                    if (!TestFloatingPointEquivalency(listed_low, ff1))
                                    {
                                        ok = false;
                                    }
                                }
                                else
                                {
                                    listed_low = Convert.ToDouble(listed_fnumber.Substring(0, d1int));
                                    listed_high = Convert.ToDouble(listed_fnumber.Substring(d1int + 1));
                                    // With only one measured aperture, a listed range accepts any
                                    // ff1 inside it. With two, both ends must match within 0.001.
                                    if (ff2 == 0)
                                    {
                                        if ((listed_low <= ff1) && (ff1 <= listed_high))
                                        {
                                            ok = ok;
                                        }
                                        else
                                        {
                                            ok = false;
                                        }
                                    }
                                    else if ((TestFloatingPointEquivalency(listed_low, ff1)) && (TestFloatingPointEquivalency(listed_high, ff2)))
                                    {
                                        ok = ok;
                                    }
                                    else
                                    {
                                        ok = false;
                                    }
                                }
                            }
                         }
                         catch (Exception)
                         {
                         }

                        if ((the_file[i].Contains("r:")) && (frange2 != ""))
                        {
                            lastint_range = Convert.ToInt32(GetField("r:", the_file[i]));
                            d2int = Convert.ToInt32(GetField("r:", frange2));

                            listed_span = lastint_range;
                            measured_span = d2int;

                            // A listed span is accepted within plus or minus 10 percent, for
                            // example listed 1000 accepts measured 900 to 1100. Otherwise the line
                            // is skipped.
                            if ((listed_span * 0.9 <= measured_span) && (measured_span <= listed_span * 1.1))
                            {
                            }
                            else
                            {
                                 ok = false;
                                 i++;
                                 continue;
                            }
                        }

                        if (ok == true)
                        {
                            Array.Resize(ref lens_names, lens_names.Length + 1);
                            Array.Resize(ref collimation_allowed, collimation_allowed.Length + 1);
                            Array.Resize(ref lens_parms, lens_parms.Length + 1);

                            // A "c:1" token anywhere on the line allows collimation for that lens.
                            if (the_file[i].Contains("c:1"))
                            {
                                collimation_allowed[c] = true;
                            }
                            else
                            {
                                collimation_allowed[c] = false;
                            }

                            // Text before "::" is the displayed name and text after it is the
                            // parameter string. A line without "::" is used whole as the name,
                            // with empty parameters.
                            fm1int = the_file[i].IndexOf("::");
                            if (fm1int == -1)
                            {
                                lens_parms[c] = "";
                                lens_names[c] = the_file[i];
                                c = c + 1;
                            }
                            else
                            {
                                lens_parms[c] = the_file[i].Substring(fm1int + 2);
                                lens_names[c] = the_file[i].Substring(0, fm1int);
                                c = c + 1;
                            }
                        }
                    }
                    i = i + 1;
                }
            }
            catch (Exception)
            {
            }
            return lens_names;
        }

        #endregion

        #region menu_commands // about, configure, exit, extended baud

        /// <summary>
        /// Shows the configuration dialog and, unless it was cancelled, writes the settings to the
        /// controller and redetects. The dialog reads and writes the settings through the shared
        /// cfs object.
        /// </summary>
        private void configureDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ConfigureForm cf;
            ConfigureFormSettings cfs = new ConfigureFormSettings();
            int config_result;
            int baud_rate;

            cfs.baud_rate = m_comPort.GetBaud();
            cf = new ConfigureForm(cfs);
            cf.ShowDialog();

            if (cfs.canceled == false)
            {
                StopLensProcessing();

                if (cfs.verbose_mode || cfs.legacy_mode)
                {
                    MessageBox.Show("Verbose mode and legacy mode are not valid in this application, but will be programmed into the device and will be active after a device reset.", "Attention");
                }

                config_result = m_comPort.WriteConfigurations(cfs);
                m_comPort.DoConfigurationsError(config_result);

                // The baud display is refreshed for any result of 0 or more, or below -3. For -1,
                // -2 and -3 it is left as it was.
                if ((config_result >= 0) || (config_result < -3))
                {
                    baud_rate = m_comPort.GetBaud();
                    txtBaudRate.Text = baud_rate.ToString();
                }

                // Result -1 runs a lens redetect only. Every other result marks the stops and
                // aperture for relearning and runs full unit detection.
                if (config_result == -1)
                {
                    DoLensDetect();
                }
                else
                {
                    m_needToLearnStops = true;
                    m_needToInitializeAperture = true;
                    DoFinalUnitDetection();
                }

                SetPollRateForBaud(m_comPort.GetBaud());
            }

            if (cf != null)
            {
                cf.Dispose();
            }

            // The settings object is disposed only if its type implements IDisposable.
            IDisposable disposable_settings = cfs as IDisposable;
            if (disposable_settings != null)
            {
                disposable_settings.Dispose();
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();        // set up for cleanup
        }

        /// <summary>
        /// Toggles the menu check and the flag together. The flag is passed to DetectLensController
        /// on the next DeviceDetection.
        /// </summary>
        private void extendedBaudSearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (extendedBaudSearchToolStripMenuItem.Checked)
            {
                extendedBaudSearchToolStripMenuItem.Checked = false;
                m_checkExtendedBaudRates = false;
            }
            else
            {
                extendedBaudSearchToolStripMenuItem.Checked = true;
                m_checkExtendedBaudRates = true;
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutForm aboutbox = new AboutForm();

            // The about box image is taken from this form's resources under the key
            // "pictureBox1.Image".
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            aboutbox.pctMellariaEngineering.Image = ((System.Drawing.Image)resources.GetObject("pictureBox1.Image"));

            aboutbox.ShowDialog();
            aboutbox.Dispose();
        }
        #endregion

        #region swf_menu

        /// <summary>
        /// Opens the site with the shell's default handler for the address.
        /// </summary>
        private void mellariaEngineeringWebsiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.mellaria.example");
        }

        /// <summary>
        /// Creates the large status window once and reuses it after that. It refreshes the
        /// distance, focal length and aperture readouts before showing it and restores the window
        /// if it is minimized.
        /// </summary>
        private void showLargeStatusWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {          
            if (m_largeStatusView == null)
            {
                m_largeStatusView = new LargeStatusView();
                m_largeStatusView.Icon = Icon;
            }

            UpdateDistanceReadout(m_lastFocusValue, m_metricUnits);

            ((LargeStatusView)m_largeStatusView).lblFocalLength.Text = txtCurrentZoom.Text;
            ((LargeStatusView)m_largeStatusView).lblAperture.Text = "f/" + GetCurrentApertureString();

            if (m_largeStatusView.WindowState == FormWindowState.Minimized)
            {
                m_largeStatusView.WindowState = FormWindowState.Normal;
            }
            m_largeStatusView.Show();
            m_largeStatusView.BringToFront();
        }

        #endregion
    }
}
