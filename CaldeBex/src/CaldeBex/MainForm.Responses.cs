/*
 * Handles the main form's traffic with the lens controller: key presses and menu clicks move the
 * focus and aperture trackbars, and aperture moves go out as throttled "ma" commands.
 * SpontaneousResponseHandler receives controller lines from the serial object, picks them apart by
 * prefix and updates focus, aperture, flags, lens status, test counters and learned distance
 * stops. When a value comes from a reply, m_disableFocusUpdate and m_disableApertureUpdate are set
 * while the trackbar is changed and cleared right after. While m_gatheringDistanceStops is true,
 * aperture, lens and learn-complete replies are ignored. Settings are reloaded in the order
 * GetSettings, FinishSettingsManagement, TestSettings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Management;

namespace CaldeBex
{
    public partial class MainForm : Form
    {
        // creare a new view over all controls to show the aperture and provide controller testing
        private void testLensControllerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The test view is built once and kept in m_controllerTestView, so later clicks reuse
            // the same window and its state.
            if (m_controllerTestView == null)
            {
                m_controllerTestView = new ControllerTestView(this);
                m_controllerTestView.Icon = this.Icon;
            }
            // Show does not change the window state, so a minimized view is set back to Normal
            // first; otherwise it would stay hidden in the taskbar.
            if (m_controllerTestView.WindowState == FormWindowState.Minimized)
            {
                m_controllerTestView.WindowState = FormWindowState.Normal;
            }
            m_controllerTestView.Show();
            m_controllerTestView.BringToFront();
        }

        // show the user what stop we are currently at, and make it large and bold
        private void HighlightApertureLabel(int labelnum)
        {
            // The requested stop is stored even when there are no labels or labelnum is out of
            // range, so other code sees the request.
            m_selectedAperture = labelnum;

            if (m_apertureLabels != null)
            {
                // A value of -1 means nothing has been highlighted yet, so every label is reset to
                // the small regular font and placed again. Later calls only restore the one label
                // highlighted last time.
                if (m_lastHighlightedLabel == -1)
                {
                    for (int i = 0; i < m_apertureLabels.GetLength(0); i++)
                    {
                        m_apertureLabels[i].Font = new Font(
                            "Microsoft Sans Serif",
                            6F,
                            FontStyle.Regular,
                            GraphicsUnit.Point,
                            ((byte)(0)));

                        int labelWidth;
                        labelWidth = m_apertureLabels[i].Width;
                        Point labelPoint;
                        // Label index i belongs to trackbar value i + 1. X centres the label on
                        // its tick: for a tick at 100 px, a trackbar at X 20 and a label 30 wide,
                        // x = 100 + 20 - 15 = 105. Y puts the label just below the tick row.
                        labelPoint = new Point(trkAperture.GetPixelPositionFromValue(i + 1) + (trkAperture.Location.X - (labelWidth / 2)),
                                               trkAperture.GetTickPixelPosition(CustomControl.CustomTrackBar.CustomTrackBarTickPosition.Both) +
                                               trkAperture.Location.Y + trkAperture.TickHeight);
                        m_apertureLabels[i].Location = labelPoint;
                    }
                }
                else
                {
                    // return the last one to normal
                    m_apertureLabels[m_lastHighlightedLabel - 1].Font = new Font(
                            "Microsoft Sans Serif",
                            6F,
                            FontStyle.Regular,
                            GraphicsUnit.Point,
                            ((byte)(0)));

                    int labelWidth;
                    labelWidth = m_apertureLabels[m_lastHighlightedLabel - 1].Width;
                    Point labelPoint;
                    // m_lastHighlightedLabel is 1-based like the trackbar values, so the array
                    // index is one less.
                    labelPoint = new Point(trkAperture.GetPixelPositionFromValue(m_lastHighlightedLabel) + (trkAperture.Location.X - (labelWidth / 2)),
                         trkAperture.GetTickPixelPosition(CustomControl.CustomTrackBar.CustomTrackBarTickPosition.Both) +
                         trkAperture.Location.Y + trkAperture.TickHeight);
                    m_apertureLabels[m_lastHighlightedLabel - 1].Location = labelPoint;
                }

                // update the new one, if in range
                if (labelnum > 0 && labelnum <= m_apertureLabels.GetLength(0))
                {
                    // The chosen stop gets an 8 pt bold font and is centred again at its new
                    // width. A labelnum of 0, which the "&:?" reply sends, highlights nothing and
                    // leaves m_lastHighlightedLabel unchanged.
                    m_apertureLabels[labelnum - 1].Font = new Font(
                        "Microsoft Sans Serif",
                        8F,
                        FontStyle.Bold,
                        GraphicsUnit.Point,
                        ((byte)(0)));

                    int labelWidth;
                    labelWidth = m_apertureLabels[labelnum - 1].Width;
                    Point labelPoint;
                    labelPoint = new Point(trkAperture.GetPixelPositionFromValue(labelnum) + (trkAperture.Location.X - (labelWidth / 2)),
                         trkAperture.GetTickPixelPosition(CustomControl.CustomTrackBar.CustomTrackBarTickPosition.Both) +
                         trkAperture.Location.Y + trkAperture.TickHeight);
                    m_apertureLabels[labelnum - 1].Location = labelPoint;

                    // relocate the MinAperture label down a little
                    if (labelnum == (m_oldNumberOfApertureStops - 1))
                    {
                        // This only happens when the next-to-last stop count is selected and the
                        // scale has at least 28 stops. X is scaled by m_graphicsScale (714 at
                        // scale 1.5 gives 1071), and Y is 12 px below the labels.
                        if (m_oldNumberOfApertureStops >= 28)
                        {
                            // move it down
                            Point newPoint;
                            newPoint = new Point((int)(714 * m_graphicsScale),
                                trkAperture.GetTickPixelPosition(CustomControl.CustomTrackBar.CustomTrackBarTickPosition.Both) +
                                trkAperture.Location.Y + trkAperture.TickHeight + 12);
                            lblMinAperture.Location = newPoint;
                            lblMinAperture.Font = new Font(
                                "Microsoft Sans Serif",
                                6F,
                                FontStyle.Regular,
                                GraphicsUnit.Point,
                                ((byte)(0)));

                            // The flag tells later calls that the min-aperture label was moved and
                            // shrunk and must be put back.
                            m_lastApertureLabelWasShrunk = true;
                        }
                    } 
                    // This is recorded so the next call can return this label to normal.
                    m_lastHighlightedLabel = labelnum;
                }
            }

            // put the minimum aperture marker back when we are not on the last stop
            if (!(labelnum == (m_oldNumberOfApertureStops - 1)) || (m_oldNumberOfApertureStops == 0))
            {
                // The restore runs when any other stop is selected, or when the stop count is 0.
                // It only runs if the label was moved earlier.
                if (m_lastApertureLabelWasShrunk)
                {
                    RestoreMinApertureLabel();
                }
            }

            // If the large status window exists, it shows the same aperture as text.
            if (m_largeStatusView != null)
            {
                ((LargeStatusView)m_largeStatusView).lblAperture.Text = "f/" + GetCurrentApertureString();
            }
        }

        // send the extra controller settings that some libraries need
        private void ActivateLibrarySpecificFeatures(int aperture_speed)
        {
            // Nothing is sent unless the new library features are enabled.
            if (m_enableNewLibraryFeatures)
            {
                // valid values are 1 to 10
                int targetSpeed;
                // Clamps the speed to 1 through 10: 0 or a negative number gives 1, 7 stays 7, and
                // 15 gives 10.
                if (aperture_speed < 1)
                {
                    targetSpeed = 1;
                }
                else
                {
                    if (aperture_speed < 10)
                    {
                        targetSpeed = aperture_speed;
                    }
                    else
                    {
                        // An input of 10 or more is held at the top of the range.
                        targetSpeed = 10;
                    }
                    
                }

                // for large hysteresis
                // invert to the API motor direction
                m_comPort.SendCommandWithNoResponse("\rmm0");
                // gimbl (stalling) sensitivity
                m_comPort.SendCommandWithNoResponse("\rse9," + targetSpeed.ToString());
                // multiplexer
                m_comPort.SendCommandWithNoResponse("\rsm29");

                // These commands are sent back to back, and then one wait for "OK" of up to 1000
                // covers the whole batch. The result of the wait is not checked.
                m_comPort.SendCommandWithNoResponse("\rgs");
                m_comPort.SendCommandWithNoResponse("sr1");
                m_comPort.WaitForResponse("OK", 1000);
            }
        }

        // used to undo the effects of ActivateLibrarySpecificFeatures
        private void DeactivateLibrarySpecificFeatures()
        {
            // This sends the two commands that turn the settings back and waits once for "OK". It
            // is a no-op when the features are disabled.
            if (m_enableNewLibraryFeatures)
            {
                m_comPort.SendCommandWithNoResponse("\rsm0");
                m_comPort.SendCommandWithNoResponse("\rsr0");
                m_comPort.WaitForResponse("OK", 1000);
            }
        }

        // manage the nature and rates of change 
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // see if it's a string we know is correct
            string keyIdentifierString;
            // The key press becomes a text key that is compared with the strings loaded in
            // FinishSettingsManagement. The focus strings are tested first, so if a focus key and
            // an aperture key share a string, focus wins.
            keyIdentifierString = Module1.GetStringForKeypress(e);

            if (keyIdentifierString == m_focusInFineString)
            {
                // Moving in by one fine step stops at the minimum. For example, with value 5, step
                // 10 and minimum 0, the value becomes 0.
                if ((trkFocus.Value - m_fineFocusStep) < trkFocus.Minimum)
                {
                    trkFocus.Value = trkFocus.Minimum;
                }
                else
                {
                    trkFocus.Value = (trkFocus.Value - m_fineFocusStep);
                }
                // The update is sent even when the value was already at its limit and did not
                // change.
                DoFocusUpdate();
            }
            else if (keyIdentifierString == m_focusInCourseString)
            {
                // A coarse step is ten fine steps and is clamped the same way.
                if ((trkFocus.Value - (m_fineFocusStep * 10)) < trkFocus.Minimum)
                {
                    trkFocus.Value = trkFocus.Minimum;
                }
                else
                {
                    trkFocus.Value = (trkFocus.Value - (m_fineFocusStep * 10));
                }
                DoFocusUpdate();
            }
            else if (keyIdentifierString == m_focusOutFineString)
            {
                // Moving out stops at the maximum, as moving in stops at the minimum.
                if ((m_fineFocusStep + trkFocus.Value) > trkFocus.Maximum)
                {
                    trkFocus.Value = trkFocus.Maximum;
                }
                else
                {
                    trkFocus.Value = (trkFocus.Value + m_fineFocusStep);
                }
                DoFocusUpdate();
            }
            else if (keyIdentifierString == m_focusOutCourseString)
            {

                if (((m_fineFocusStep * 10) + trkFocus.Value) > trkFocus.Maximum)
                {
                    trkFocus.Value = trkFocus.Maximum;
                }
                else
                {
                    trkFocus.Value = (trkFocus.Value + (m_fineFocusStep * 10));
                }
                DoFocusUpdate();
            }
            else
            {
                if (keyIdentifierString == m_apertureOpenString)
                {
                    // Opening the aperture lowers the value toward 0, and closing raises it toward
                    // Maximum. The highlight and UpdateAperture still run at a limit.
                    if (trkAperture.Value > 0)
                    {
                        trkAperture.Value = trkAperture.Value - 1;
                    }
                    HighlightApertureLabel(trkAperture.Value);
                    UpdateAperture();
                }
                else if (keyIdentifierString == m_apertureCloseString)
                {

                    if (trkAperture.Value < trkAperture.Maximum)
                    {
                        trkAperture.Value = trkAperture.Value + 1;
                    }
                    HighlightApertureLabel(trkAperture.Value);
                    UpdateAperture();
                }
                else if (keyIdentifierString == "Ctrl+Shift+D")
                {
                    // This toggles debug logging, using the command-line arguments saved at
                    // start-up.
                    SetDebugging(m_savedCommandLineArgs, !m_programmaticEnableOfDebugLog);
                } 
                else
                {
                    // Keys that match no setting are only written to the debug output.
                    System.Diagnostics.Debug.WriteLine(keyIdentifierString);
                }

            }
        }

        // command line args, controlling actions beyond defaults
        private Boolean CommandLineActionsNeeded(string[] args)
        {
            // test to see if any switches are engaged
            if (Module1.InArguments(args, "ff"))
            {
                // Returns true as soon as any one of the five switches is found. How a switch is
                // matched is up to Module1.InArguments.
                return true;
            }

            if (Module1.InArguments(args, "lf"))
            {
                return true;
            }

            if (Module1.InArguments(args, "v"))
            {
                return true;
            }

            if (Module1.InArguments(args, "l"))
            {
                return true;
            }


            if (Module1.InArguments(args, "sb"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // gui handler
        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // create the preferences form dynamically so the update on close actually works...
            var preferenceWindow = new PreferencesForm();
            
            preferenceWindow.Icon = this.Icon;
            // The dialog is modal, so the reload below runs only after the user closes it.
            preferenceWindow.ShowDialog();

            // when it goes away, recheck the prefrences
            GetSettings();
            // The raw settings must be read before they are copied into fields, and the fields
            // before they are tested.
            FinishSettingsManagement();
            TestSettings();

            // The form is disposed only after the new settings have been read.
            preferenceWindow.Dispose();
        }

        // pass aperture changes to the lens, taking care to not overwhelm the communications bus
        private void UpdateAperture()
        {
            // A flagged lens error starts a lens detection, unless one is already running.
            if (m_deviceConnected)
            {
                if (m_lensError)
                {
                    if (!m_detectingLens)
                    {
                        DoLensDetect();
                    }
                }
            }

            // The connection and error flags are checked again because DoLensDetect may have
            // changed them.
            if (m_deviceConnected)
            {
                if (!m_lensError)
                {
                    // With the allow box unchecked, the value is only remembered and nothing is
                    // sent to the lens.
                    if (!chkAllowAperture.Checked)
                    {
                        m_lastAperture = trkAperture.Value;
                    } 
                    else
                    {
                        // The background query timer is reset and started on every aperture change
                        // that goes to the lens.
                        m_backgroundQueryTimer.Reset();
                        m_backgroundQueryTimer.Start();
                        string stats;
                        // The flag is set by an "&:?" reply. It is cleared before "in" is sent, so
                        // a failed send is not tried again on the next move.
                        if (m_needToInitializeAperture)
                        {
                            m_needToInitializeAperture = false;
                            // apertures need to be initialized
                            stats = m_comPort.SendCommandWithSingleLineResponse("in");
                            // Error code 23 sends the user to the license error with the command
                            // that failed.
                            if (GetErrorCode(stats) == 23)
                            {
                                DoInvalidLicenseError("in");
                            }
                            
                        } 

                        // Each sent move adds 5 to the throttle count. Starting from zero with
                        // nothing lowering it, 60 sends reach 300, and after that moves are
                        // dropped.
                        if (m_apertureThrottleChars < 300)
                        {
                            int updateValue = trkAperture.Value;

                            // With the new library, the command is sent without waiting for a
                            // reply. Otherwise a one-line reply is awaited for up to 250 and
                            // checked for error 23.
                            if (m_enableNewLibraryFeatures)
                            {
                                // heavy hysteresis library code
                                m_comPort.SendCommandWithNoResponse("ma" + updateValue.ToString(), true);
                            }
                            else
                            {
                                stats = m_comPort.SendCommandWithSingleLineResponse("ma" + updateValue.ToString(), 250);
                                if (GetErrorCode(stats) == 23)
                                {
                                    DoInvalidLicenseError("ma");
                                }
                            }
                            m_apertureThrottleChars += 5;
                        }
                    }

                    
                }
            }
        }

        // Split the lens status reply into the lens part and the rest, and pass both on
        // to the zoom and aperture update.
        private void UpdateLensStatus(string s)
        {

            // Replies without "mm" are ignored.
            if (s.Contains("mm"))
            {
                string focalLength;
                // A lens status reply may start with "@:"; the text left of the first comma is the
                // lens part, and the text right of it goes to the aperture parse.
                if (s.StartsWith("@:"))
                {
                    // strip off first two chars
                    focalLength = GetStringToLeftOfComma(s.Substring(2));
                }
                else
                {
                    // For "@:24-70mm,2.8-22" the lens part is "24-70mm". The aperture part is
                    // taken from the full string, but since it lies right of the comma, the "@:"
                    // prefix does not reach it.
                    focalLength = GetStringToLeftOfComma(s);
                }

                String apertureRange = GetStringToRightOfComma(s);
                DoUpdateZoomAndApertures(apertureRange, focalLength);
            }
        }

        #region Settings_Section
        // get the settings that have been serialized to the app.config file
        private void GetSettings()
        {
            try
            {
                // If either call throws, the fields keep their earlier values. If the first call
                // throws, the ports list is not read at all.
                m_appSettings = Prefs.Settings.RetrieveSettings();
                m_portsToIgnore = Prefs.Settings.RetrievePortsToIgnore();
            }
            catch (Exception)
            {
                return;
            }
        }

        // finish off the settings retreival, managing the dictionary values to locals
        private void FinishSettingsManagement()
        {
            try
            {
                // On failure the extended baud flag keeps whatever value it had before.
                m_checkExtendedBaudRates = Module1.GetBooleanForKey(this.m_appSettings, "ExtendedBaudSearch");
            }
            catch (Exception)
            {
                // use default
            }

            try
            {
                // A missing or unreadable speed falls back to 2.
                m_apertureSpeed = Module1.GetIntForKey(this.m_appSettings, "ApertureSpeed");
            }
            catch (Exception)
            {
                m_apertureSpeed = 2;
            }

            try
            {
                // All six key strings share one try block. If one read throws, the strings already
                // read keep their new values and the rest keep their old ones.
                m_focusInFineString = Module1.GetStringForKey(this.m_appSettings, "FocusInFineString");
                m_focusInCourseString = Module1.GetStringForKey(this.m_appSettings, "FocusInCourseString");
                m_focusOutFineString = Module1.GetStringForKey(this.m_appSettings, "FocusOutFineString");
                m_focusOutCourseString = Module1.GetStringForKey(this.m_appSettings, "FocusOutCourseString");
                m_apertureOpenString = Module1.GetStringForKey(this.m_appSettings, "ApertureOpenString");
                m_apertureCloseString = Module1.GetStringForKey(this.m_appSettings, "ApertureCloseString");
            }
            catch (Exception)
            {
            }

            // see what value signals display in metric units
            if (Module1.GetStringForKey(this.m_appSettings, "DistanceUnits") == "m")
            {
                // Only the exact string "m" turns on metric. Any other value, including "M", turns
                // it off.
                m_metricUnits = true;
            }
            else
            {
                m_metricUnits = false;
            }
        }
        #endregion

        /// <summary>
        /// Deal with commands the controllers sends, or replies that may arrive some time after the comamnd was sent.
        /// This is a communications delegate passed to the SerialComms object, and is only called on found patterns.
        /// </summary>
        private void SpontaneousResponseHandler(String s)
        {
            char[] delimiter;
            string[] distanceCoords = null;
            string[] uartTestFields = null;

            // Each prefix test is a separate if, so one line that contains several markers runs
            // every matching branch.
            if (s.Contains("Lens Disconnected"))
            {
                Module1.DebugPrintWithLogging("(Got lens disconnected message)", 3,  m_logFile, m_programmaticEnableOfDebugLog);
                m_lensConnected = false;
                DoLensDisconnected();
            }
            if (s.Contains("Lens Connected"))
            {
                Module1.DebugPrintWithLogging("(Got lens connected message)", 3, m_logFile, m_programmaticEnableOfDebugLog);
                m_lensConnected = true;
                DoLensConnected();
            }
            if (s.Contains("ut:"))
            {
                try
                {
                    // A "ut:" line holds decimal fields total:fails01:fails23. For "ut:100:2:0"
                    // the test view is given the totalizer plus 100, with 2 and 0 fails. A field
                    // that is missing or not a number is ignored.
                    delimiter = new char[] { ':' };
                    uartTestFields = s.Split(delimiter);
                    m_total_tests = Convert.ToInt32(uartTestFields[1], 10);
                    m_uart01fails = Convert.ToInt32(uartTestFields[2], 10);
                    m_uart23fails = Convert.ToInt32(uartTestFields[3], 10);
                    UpdateControllerTest(m_uartTestTotalizer + m_total_tests, m_uart01fails, m_uart23fails);
                }
                catch (Exception)
                {
                }
            }
            if (s.Contains("ut:roll"))
            {
                // An "ut:roll" line also enters the branch above, where "roll" fails to convert
                // and is ignored. Here it adds 65500 to the totalizer, which is added to every
                // later total.
                m_uartTestTotalizer += 65500;
            }
            if (s.Contains("$:"))
            {
                Module1.DebugPrintWithLogging("(Got distance stop " + s + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                // A stop line that is not "$:DONE", arriving while no collection is running,
                // starts one automatically: old labels are removed and the count goes back to
                // zero.
                if (!m_gatheringDistanceStops)
                {
                    if (s != "$:DONE")
                    {
                        m_gatheringDistanceStops = true;
                        RemoveDistanceLabels();
                        StartDistanceStopGUI();
                        m_numberOfDistanceLabels = 0;
                    }
                }

                try
                {
                    delimiter = new char[] { ':' };
                    distanceCoords = s.Split(delimiter);
                    // two error pairs available
                    if (distanceCoords[1] == "ERR25")
                    {
                        // Both error replies end the collection and restore the controls before
                        // the message is shown.
                        m_gatheringDistanceStops = false;
                        StopDistanceStopGUI();
                        MessageBox.Show("This lens does not report a focus scale.", "Focus Scale Error");
                    }
                    else if (distanceCoords[1] == "ERR26")
                    {
                        m_gatheringDistanceStops = false;
                        StopDistanceStopGUI();
                        MessageBox.Show("This lens does not work well in fast stop collection mode; try normal mode.", "Focus Scale Error");
                    }
                    else
                    {
                        int distance_cm = 0;
                        int distance_inches = 0;
                        if (distanceCoords[1] != "DONE")
                        {
                            // The fields are hex. For "$:64:28:1F4" this gives 100 cm, 40 inches
                            // and focus position 500.
                            distance_cm = Convert.ToInt32(distanceCoords[1], 16);
                            distance_inches = Convert.ToInt32(distanceCoords[2], 16);
                            int focus_position = Convert.ToInt32(distanceCoords[3], 16);

                            // Label slots are created the first time they are needed and reused
                            // later. An index past the end of the array throws, and that exception
                            // is swallowed below.
                            if (m_distanceLabels[m_numberOfDistanceLabels] == null)
                            {
                                m_distanceLabels[m_numberOfDistanceLabels] = new DRAMEREXDistanceLabel();
                            }

                            m_distanceLabels[m_numberOfDistanceLabels].m_distanceCm = distance_cm;
                            m_distanceLabels[m_numberOfDistanceLabels].m_distanceInches = distance_inches;
                            m_distanceLabels[m_numberOfDistanceLabels].m_focusPosition = focus_position;

                            // The 65535/65535 pair is not "DONE", so it is stored and counted like
                            // any other stop before the end test sees it.
                            m_numberOfDistanceLabels += 1;
                        }

                        // found end
                        if (((distance_cm == 65535) && (distance_inches == 65535)) ||
                            ((distanceCoords[1] == "DONE") && m_gatheringDistanceStops))
                        {
                            // need to wait til end of queue here
                            m_comPort.WaitUntilReceiverIdle(3000);
                            // The end is the 65535/65535 pair, or "DONE" while collecting; a
                            // "DONE" outside a collection is ignored. The receiver is first
                            // allowed to go idle so queued stop lines are handled before the range
                            // is read.
                            GetFocusRange();
                            
                            m_gatheringDistanceStops = false;
                            StopDistanceStopGUI();
                            // redo the labels so we don't hit the red zone
                            DoDistanceStopsGUI(false, m_metricUnits);
                            UpdateLensFocusPresetGUI();
                            // The readout is redrawn from the last reported focus value using the
                            // new labels. The mapping is then saved under the current lens name.
                            UpdateDistanceReadout(m_lastFocusValue, m_metricUnits);
                            
                            // save the mapping in the settings
                            WriteLensParmsToUserDefaults(this.m_currentLensName, m_distanceLabels, m_numberOfDistanceLabels);
                        }
                    }

                }
                catch (Exception)
                {
                    // eat it
                }

            }
            if (s.Contains("%:"))
            {
                Module1.DebugPrintWithLogging("(Got focus update " + s + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                try
                {
                    // The text after "%:" is read as hex, for example "%:1A2" gives 418. The
                    // trackbar clamps a value outside its range; the readout gets the value as
                    // sent.
                    int parsedValue = Convert.ToInt32(s.Substring(2), 16);
                    // The readout and m_lastFocusValue get the value from the reply, whatever the
                    // trackbar does with it. The parse assumes "%:" is at the start of the line;
                    // if it is not, the parse throws and the line is dropped.
                    m_disableFocusUpdate = true;
                    trkFocus.Value = parsedValue;

                    // Application.DoEvents is needed so the trackbar event won't fire 
                    // even though we blocked it with m_disableFocusUpdate = true
                    // The event call is apparently lazy.
                    Application.DoEvents();
                    // The guard is cleared only after DoEvents has let the queued trackbar event
                    // run.
                    m_disableFocusUpdate = false;

                    UpdateDistanceReadout(parsedValue, m_metricUnits);
                    // This value is kept so the readout can be redrawn after distance stops are
                    // learned.
                    m_lastFocusValue = parsedValue;
                }
                catch (Exception)
                {
                    // swallow stray chars in serial stream
                }
            }
            if (s.Contains("#:"))
            {
                Module1.DebugPrintWithLogging("(Got flags update " + s + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                UpdateMiscellaneousFlags(s);
            }
            // While distance stops are being collected, learn-complete, aperture and lens replies
            // are skipped.
            if (!m_gatheringDistanceStops)
            {
                if (s.Contains("DONE:LA"))
                {
                    Module1.DebugPrintWithLogging("(Got focus stops complete)", 3, m_logFile, m_programmaticEnableOfDebugLog);
                    // During a focus sync the learn-complete steps are skipped, but the sync flag
                    // is still cleared below.
                    if (!m_doingFocusSync)
                    {
                        GetFocusRange();
                        // The license check uses the range string that GetFocusRange has just
                        // stored.
                        if (GetErrorCode(m_focusRange) == 23)
                        {
                            DoInvalidLicenseError("fp");
                        }
                        DoStepSizeManagement();
                        RestartBackgroundQueries();
                        m_needToLearnStops = false;
                        m_inLearnFocusStops = false;
                        // m_lastFocusValue is set to -1 before DoFocusUpdate runs.
                        m_lastFocusValue = -1;
                        DoFocusUpdate();
                    }
                    m_doingFocusSync = false;
                }

                if (s.Contains("&:"))
                {
                    Module1.DebugPrintWithLogging("(Got aperture update " + s + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                    try
                    {
                        // "&:?" means the aperture is not known. The trackbar goes to 0 under the
                        // update guard, no label is highlighted, and the next UpdateAperture first
                        // sends "in".
                        if (s.Substring(2, 1) == "?")
                        {
                            // keep track of this state, because we need to initilaize when we open the iris
                            m_disableApertureUpdate = true;
                            trkAperture.Value = 0;
                            m_disableApertureUpdate = false;
                            m_lastAperture = 0;
                            HighlightApertureLabel(0);
                            m_needToInitializeAperture = true;
                        }
                        else
                        {
                            // The reply is hex and is halved by a right shift. For "&:1A", 26
                            // becomes stop 13.
                            int reportedValue = Convert.ToInt32(s.Substring(2), 16);
                            m_disableApertureUpdate = true;
                            UInt32 aperture = (UInt32)reportedValue >> 1;
                            trkAperture.Value = (int)aperture;
                            m_disableApertureUpdate = false;
                            m_lastAperture = (int)aperture;
                            HighlightApertureLabel((int)aperture);
                            m_needToInitializeAperture = false;
                        }
                    }
                    catch (Exception)
                    {
                        // eat the stream
                    }

                }

                if (s.Contains("@:"))
                {
                    Module1.DebugPrintWithLogging("(Got lens update " + s + ")", 3, m_logFile, m_programmaticEnableOfDebugLog);
                    // Any "@:" lens reply sets the missed-poll count back to zero.
                    m_missedPolls = 0;
                    UpdateLensStatus(s);
                }


            }

        }

        // take command response event and manage status
        private void UpdateMiscellaneousFlags(String s)
        {
            try
            {
                string flagsHex = s.Substring(2);
                // Bit 1 means RA0 is an input, bit 2 RA1 is an input, bit 4 RA0 is high, bit 8 RA1
                // is high and bit 0x20 is manual focus. For "#:2D" (0x2D = 45) RA0 shows High with
                // the Input radio, RA1 shows High with the High radio, and manual focus is shown.
                int flags = Convert.ToInt32(flagsHex, 16);

                int ra0high;
                int ra1high;
                ra0high = (flags & 4);

                if (ra0high != 0)
                {
                    lblRA0State.Text = "High";
                }
                else
                {
                    lblRA0State.Text = "Low";
                }
                ra1high = (flags & 8);

                if (ra1high != 0)
                {
                    lblRA1State.Text = "High";
                }
                else
                {
                    lblRA1State.Text = "Low";
                }

                // The flag stays true while the radios are set from the reply, so code that reads
                // it can tell these changes from user clicks.
                m_disableGPIOUpdates = true;

                // An input pin selects the Input radio whatever its level. Only output pins select
                // High or Low.
                if ((flags & 1) != 0)
                {
                    rdbRA0Input.Checked = true;
                }
                else if (ra0high != 0)
                {
                    rdbRA0High.Checked = true;
                }
                else
                {
                    rdbRA0Low.Checked = true;
                }
                if ((flags & 2) != 0)
                {
                    rdbRA1Input.Checked = true;
                }
                else if (ra1high != 0)
                {
                    rdbRA1High.Checked = true;
                }
                else
                {
                    rdbRA1Low.Checked = true;
                }
                m_disableGPIOUpdates = false;

                // Manual focus is only shown when there is no lens error, and it sets
                // m_needToLearnStops. A learn-complete reply clears that flag.
                if (((flags & 0x20) != 0) && !m_lensError)
                {
                    lblManualFocus.Visible = true;
                    m_needToLearnStops = true;
                }
                else
                {
                    lblManualFocus.Visible = false;
                }
            }
            catch
            {
                // not enough chars to reach the ones we want
            }
        }

        // GUI - GPIO handlers
        private void rdbRA0Input_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires when the radio is both checked and unchecked, so this only acts
            // when Input becomes checked.
            if (rdbRA0Input.Checked)
            {
                UpdateGPIO_RA0();
            }
        }

        /// <summary>
        /// This does the same for RA1: it acts only when its Input radio becomes checked.
        /// </summary>
        private void rdbRA1Input_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbRA1Input.Checked)
            {
                UpdateGPIO_RA1();
            }
        }

        private void SetPollRateForBaud(int baud)
        {
            int rate_adjust;

            // at low speeds, don't constantly bother the serial server with frequent update requests
            switch (baud)
            {
                // The poll interval is rate × 100: 9600 baud gives 200, the listed faster rates
                // give 100 and any other rate gives 400.
                case 9600:
                    rate_adjust = 2;
                    break;
                case 19200:
                case 38400:
                case 57600:
                case 115200:
                case 230400:
                    rate_adjust = 1;
                    break;
                default:
                    rate_adjust = 4;
                    break;

            }

            // With the new library features the baud-based rate is replaced by 10 (an interval of
            // 1000) and fewer missed polls are allowed, 3 instead of 10.
            if (!m_enableNewLibraryFeatures)
                m_maxNumberOfMissedPolls = 10;
            else
            {
                rate_adjust = 10;
                m_maxNumberOfMissedPolls = 3;

            }

            SetLensPollInterval(rate_adjust);
        }

        // adjust for low speed to make things efficient
        private void SetLensPollInterval(int rate_adjust)
        {
            // For example, a rate of 2 gives an interval of 200.
            m_commTimer.Interval = rate_adjust * 100;
        }

        // used when ending communications
        private void DoDeviceDisconnected()
        {
            // Calls from other threads are sent to the UI thread by invoking this same method
            // again. An exception from Invoke is ignored.
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new DeviceDisconnectedDelegate(DoDeviceDisconnected));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                m_deviceConnected = false;
                txtLibraryName.Text = "Lost Communications with Device!";
            }
        }

        // GUI 
        private void cmdDistanceStops_Click(object sender, EventArgs e)
        {
            // A flagged lens error starts detection first, the same way UpdateAperture does.
            if (m_deviceConnected)
            {
                if (m_lensError)
                {
                    if (!m_detectingLens)
                    {
                        DoLensDetect();
                    }
                }
            }

            if (m_deviceConnected)
            {
                if (!m_lensError)
                {
                    // Background queries are held off while "ds1" is sent, and restarted
                    // afterwards whatever the outcome.
                    HoldOffBackgroundQueries();

                    // Existing labels are removed whether this click starts or cancels learning.
                    RemoveDistanceLabels();
                    String response = m_comPort.SendCommandWithSingleLineResponse("\rds1", 100);
                    if (GetErrorCode(response) == 23)
                    {
                        DoInvalidLicenseError("ds");
                    }
                    else
                    {
                        // The button toggles: if no collection is running it starts one, and if
                        // one is already running it ends it, to match the "Cancel Learning"
                        // caption.
                        if (!m_gatheringDistanceStops)
                        {
                            m_gatheringDistanceStops = true;
                            StartDistanceStopGUI();
                            m_numberOfDistanceLabels = 0;
                        }
                        else
                        {
                            m_gatheringDistanceStops = false;
                            StopDistanceStopGUI();
                        }
                    }
                    RestartBackgroundQueries();
                }
            }
        }

        // if we learn stops, this hides the controls when edits are disabled
        private void StartDistanceStopGUI()
        {
            // The serial handler can call this off the UI thread. In that case the method invokes
            // itself on the form's thread, and any exception from Invoke is ignored.
            if (lblCollimationInstructions.InvokeRequired)
            {
                try
                {
                    this.Invoke(new GenericVoidDelegate(StartDistanceStopGUI));
                }
                catch (Exception)
                {
                    
                }
            }
            else
            {
                // The instructions label and the marquee progress bar show that learning is in
                // progress, and the focus presets are hidden until it ends.
                lblCollimationInstructions.TextAlign = ContentAlignment.TopCenter;
                lblCollimationInstructions.Text = "Learning Focus Scale...";
                pbarDownloadStatus.Style = ProgressBarStyle.Marquee;
                pbarDownloadStatus.Visible = true;
                cmdDistanceStops.Text = "Cancel Learning";
                HidePresetButtons();
            }
        }

        // put the controls back when focus scale learning is completed
        private void StopDistanceStopGUI()
        {
            // This is marshalled the same way as StartDistanceStopGUI.
            if (lblCollimationInstructions.InvokeRequired)
            {
                try
                {
                    this.Invoke(new GenericVoidDelegate(StopDistanceStopGUI));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                lblCollimationInstructions.TextAlign = ContentAlignment.TopLeft;
                lblCollimationInstructions.Text = "";
                pbarDownloadStatus.Style = ProgressBarStyle.Blocks;
                pbarDownloadStatus.Visible = false;
                cmdDistanceStops.Text = "Learn Focus Scale";
                ShowPresetButtons();
                // Both preset panels are refreshed so they reflect the labels just learned.
                UpdateLensFocusPresetGUI();
                UpdateLensAperturePresetGUI();
            }
        }
    }
}
