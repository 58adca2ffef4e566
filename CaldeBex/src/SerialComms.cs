/*
 * Talks to a lens controller over a serial port: it finds the controller by probing COM ports and
 * baud rates with a version query, sends text commands and checks the reply lines collected in
 * m_returnedLines, and pushes library or firmware images by XMODEM and license files byte by byte.
 * The wait methods clear m_receiveDone and publish the awaited text in m_responseString, then poll
 * every 10 ms, pumping UI messages, until the flag is set again or the timeout passes. Initialize
 * starts two background threads: one drains queued spontaneous lines into OnSerialEvent, the other
 * reopens the port while m_portShouldBeOpen is set. ShutDown, reached through Dispose, stops them
 * through m_shuttingDown, so Initialize must run before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Management; // Requires "System.Management.dll"
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// eventtype is a negative code raised by this class: -2 lens connected, -3 lens disconnected, -4
/// probing "PORT:baud", -5 legacy adapter at "PORT:baud", -6 any spontaneous line (passed as
/// message), -7 detection attempt number.
/// </summary>
public delegate void SerialPortEventHandler(int eventtype, string message);

partial class SerialComms : IDisposable
{
    /// <summary>
    /// Payload of one XMODEM block; the send buffer is this plus the 3 header bytes plus 1 checksum
    /// byte, 132 bytes in all.
    /// </summary>
    private const uint FIRMWARE_LIBRARY_UPDATE_DATA_SIZE = 128;
    /// <summary>
    /// SOH, block number and its complement come before the data in every block.
    /// </summary>
    private const uint FIRMWARE_LIBRARY_UPDATE_HEADER_SIZE = 3;
    /// <summary>
    /// Standard XMODEM control bytes; the upload compares m_xmodemResponse against ACK, NAK and CAN
    /// and writes SOH, EOT and CAN itself.
    /// </summary>
    private const byte XMODEM_BYTE_SOH = 0x01;
    private const byte XMODEM_BYTE_EOT = 0x04;
    private const byte XMODEM_BYTE_ACK = 0x06;
    private const byte XMODEM_BYTE_NAK = 0x15;
    private const byte XMODEM_BYTE_CAN = 0x18;
    /// <summary>
    /// The per-block retry check is resendcount++ &gt; 25, so the 27th NAK in a row for one block
    /// aborts the upload with -4.
    /// </summary>
    private const int MAX_XMODEM_RETRIES = 25;

    /// <summary>
    /// Set false at the start of detection and on a "Lens Disconnected" line, set true on a "Lens
    /// Connected" line by the response thread.
    /// </summary>
    public bool m_lensConnected = false;
    public Stopwatch m_baseTimer;
    public event SerialPortEventHandler OnSerialEvent;
    private Form m_mainForm;
    private readonly SerialPort m_serialPort;
    private readonly StringCollection m_returnedLines;
    /// <summary>
    /// Text the current wait is looking for; WaitForResponses stores all candidates joined with
    /// '/'.
    /// </summary>
    private volatile string m_responseString;
    /// <summary>
    /// Cleared by each wait method before polling; a wait returns early once it is set again.
    /// </summary>
    private volatile bool m_receiveDone;
    /// <summary>
    /// While set, ResponseHandlerThread holds back spontaneous lines so they are not handled in the
    /// middle of a command exchange.
    /// </summary>
    private volatile bool m_commandInProgress;
    /// <summary>
    /// Detection spins on this flag before closing the port, and WaitUntilReceiverIdle polls it.
    /// </summary>
    private volatile bool m_inReceiveHandler;
    /// <summary>
    /// After the upload start command is sent, every return from DoXmodemImageUpload clears both
    /// XMODEM flags.
    /// </summary>
    private bool m_inXModemReceiveMode;
    /// <summary>
    /// Read by SerialCheckerThread; false during detection so the checker does not reopen a port
    /// the probe loop has just closed.
    /// </summary>
    private volatile bool m_portShouldBeOpen;
    private object m_commandLock;
    /// <summary>
    /// Re-entry guard for DetectLensController; it is left set when detection ends because of
    /// shutdown.
    /// </summary>
    private bool m_inDetectionRoutine = false;
    private bool m_triggerXModemReceiveMode;
    /// <summary>
    /// Last XMODEM reply byte seen; the upload zeroes it before each write so a stale ACK or NAK is
    /// not taken as the answer.
    /// </summary>
    private byte m_xmodemResponse;
    /// <summary>
    /// Timeout of the most recent wait; WaitForResponse waits up to five times this for a
    /// still-busy previous wait.
    /// </summary>
    private volatile int m_responseTime;
    private bool m_shuttingDown;
    /// <summary>
    /// Non-generic queue of strings shared between DoSpontaneousResponses and
    /// ResponseHandlerThread, always used under Monitor on the queue itself.
    /// </summary>
    private Queue m_spontaneousResponses;
    private Thread m_responseThread;
    private Thread m_checkerThread;
    /// <summary>
    /// Text record of the XMODEM exchange, searched for "ERR", "Error:", "24::24" and ":13:" when a
    /// block is not ACKed; null outside an upload.
    /// </summary>
    private StringBuilder m_xmodemHistory;
    private bool m_programmaticEnableOfDebugLog;
    private bool m_enableMFGLogging;
    private StreamWriter m_logFile;
    private StreamWriter m_logFileMFG;

    /// <summary>
    /// Counts every NAK during the last upload, not just the retries of one block; written to the
    /// manufacturing log line.
    /// </summary>
    private int m_lastXModemErrorCount;

    /// <summary>
    /// Must be called once before ShutDown or Dispose, since ShutDown aborts and joins
    /// m_responseThread.
    /// </summary>
    public void Initialize(Form mainform)
    {
        m_mainForm = mainform;

        //Start up my thread here to handle responses, including largely-ignored spontaneous responses
        m_responseThread = new Thread(ResponseHandlerThread);
        m_responseThread.Name = "Rx handler thread";
        m_responseThread.IsBackground = true;
        m_responseThread.Start(mainform);

        m_checkerThread = new Thread(SerialCheckerThread);
        m_checkerThread.Name = "Serial checker thread";
        m_checkerThread.IsBackground = true;
        m_checkerThread.Start(mainform);
    }

    /// <summary>
    /// Returns "PORT:baud" on success, e.g. "COM3:115200", "Legacy only" when only the EF-232
    /// adapter answered, "None" (optionally with the forced port and baud) when nothing answered,
    /// or "Error" on re-entry or shutdown.
    /// </summary>
    public string DetectLensController(string[] args, bool extended_baud_rates, StringCollection ports_to_ignore)
    {
        bool done = false;
        bool legacyAdapterFound = false;
        Exception exception = null;
        string[] port_name = new string[0];
        int iterations;
        m_portShouldBeOpen = false;

        //Get port names with descriptions
        ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity");
        ManagementObjectCollection allPnpDevices = searcher.Get();
        // Sized to the device count first and trimmed to the number of COM entries found after the
        // loop.
        Array.Resize(ref port_name, allPnpDevices.Count);
        int i = 0;
        foreach (ManagementObject obj in allPnpDevices)
        {
            if (obj["Name"] != null)
            {
                try
                {
                    if (obj["Name"].ToString().Contains("(COM"))
                    {
                        port_name[i] = obj["Name"].ToString();
                        i++;
                    }
                }
                catch (System.Exception ex)
                {
                }

            }
        }
        Array.Resize(ref port_name, i);
        Array.Sort(port_name, new CustomSerialPortSort());

        int[] baud_rate;
        // Rates are tried from fastest to slowest for each port.
        if (extended_baud_rates)
        {
            baud_rate = new int[6] { 230400, 115200, 57600, 38400, 19200, 9600 };
        }
        else
        {
            baud_rate = new int[2] { 115200, 19200 };
        }

        int number_of_ports = port_name.GetLength(0);
        int number_of_bauds = baud_rate.Length;

        //See if a port number or baud rate was specified
        int pport = Module1.GetIntegerArg(args, "p");
        int pbaud = Module1.GetIntegerArg(args, "b");

        if (pport != -1)
        {
            //Only consider the specified port, even when no port was listed
            Array.Resize(ref port_name, Math.Max(port_name.Length, 1));
            port_name[0] = "COM" + pport.ToString();
            number_of_ports = 1;
        }

        if (pbaud != -1)
        {
            //Only consider the specified baud
            baud_rate[0] = pbaud;
            number_of_bauds = 1;
        }

        // Checked only after the port list is built, so a rejected call still runs the WMI query.
        if (m_inDetectionRoutine)
        {
            return "Error";
        }
        m_inDetectionRoutine = true;

        m_lensConnected = false;
        try
        {
            // Any open session is closed so each candidate port starts from a fresh Open.
            if (m_serialPort.IsOpen)
            {
                m_serialPort.Close();
            }
        }
        catch (Exception ex)
        {
            exception = ex;
            Module1.DebugPrintWithLogging("Error closing serial port: " + exception.ToString(), 2, m_logFile, m_programmaticEnableOfDebugLog);
        }

        int j = 0;
        // i and j are declared outside the loops because the result string is built from
        // port_name[i] and baud_rate[j] after the breaks leave them on the hit.
        for (i = 0; (i < number_of_ports) && !m_shuttingDown; i++)
        {
            for (j = 0; j < number_of_bauds && !m_shuttingDown; j++)
            {
                try
                {
                    // The ignore list is honoured only when no port was forced; setting j to
                    // number_of_bauds ends the baud loop for this port.
                    if (((pport == -1) && (ports_to_ignore != null) && (ports_to_ignore.Contains(port_name[i]))))
                    {
                        j = number_of_bauds;
                    }
                    else
                    {
                        m_serialPort.PortName = GetPortNameFromDecoratedName(port_name[i]);
                        // An empty name means the decorated name could not be parsed, so this port
                        // is skipped.
                        if (m_serialPort.PortName == "")
                        {
                            j = number_of_bauds;
                        }
                        else
                        {
                            m_serialPort.BaudRate = baud_rate[j];
                            m_serialPort.DtrEnable = true;
                            Module1.DebugPrintWithLogging("(Checking port " + m_serialPort.PortName + " at baud " + baud_rate[j] + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
                            this.RaiseSerialEvent(-4, GetPortNameFromDecoratedName(port_name[i]) + ":" + baud_rate[j]);
                            try
                            {
                                if (!m_serialPort.IsOpen)
                                {
                                    m_serialPort.Open();
                                }
                            }
                            catch (Exception ex)
                            {
                                exception = ex;
                                Module1.DebugPrintWithLogging("Error while opening serial port: " + exception.ToString(), 2, m_logFile, m_programmaticEnableOfDebugLog);
                            }
                            // Up to five attempts per port and rate, each resending the routing,
                            // mode and tu0 commands before the vs query.
                            for (iterations = 1; iterations <= 5 && !m_shuttingDown; iterations++)
                            {
                                this.RaiseSerialEvent(-7, iterations.ToString());
                                SendCommand("\rrouteesc,0", 0);
                                SendCommand("\rrm 0,1", 0);
                                SendCommand("\rtu0", 0);
                                // The flags pick the vs timeout (2x + early + 5y) * 400 ms:
                                // attempts 1–2 give 400 ms, attempts 3–4 give 800 ms, attempt 5
                                // gives 2000 ms.
                                int early = (iterations <= 2) ? 1 : 0; //Only do for the relevant checks
                                int x = ((iterations >= 3) && (iterations <= 4)) ? 1 : 0; //Only do for the relevant checks
                                int y = ((iterations == 5)) ? 1 : 0;  //Only do for the relevant checks
                                SendCommand("\rvs", (uint)((x * 2 + (early + y * 5)) * 400));
                                if (m_returnedLines.Count > 0)
                                {
                                    // Extra settle time before scanning lines grows with the
                                    // attempt: 400, 900, 1400, 1900, then 2400 ms; it is skipped
                                    // when no line came back.
                                    Thread.Sleep(iterations * 500 - 100);
                                    for (int k = 0; k < m_returnedLines.Count; k++)
                                    {
                                        // A line containing "s:" is a version reply from a
                                        // controller; "EF-232 Lens Adapter" marks the legacy
                                        // adapter.
                                        if (m_returnedLines[k].Contains("s:"))
                                        {
                                            done = true;
                                            break;
                                        }
                                        if (m_returnedLines[k].Contains("EF-232 Lens Adapter"))
                                        {
                                            this.RaiseSerialEvent(-5, GetPortNameFromDecoratedName(port_name[i]) + ":" + baud_rate[j]);
                                            legacyAdapterFound = true;
                                            break;
                                        }
                                    }
                                    if (done)
                                    {
                                        break;
                                    }
                                    if (legacyAdapterFound)
                                    {
                                        break;
                                    }
                                }
                                // Busy-waits until the receive handler has finished before the
                                // next attempt.
                                while (m_inReceiveHandler)
                                {
                                }
                            }
                            // The port is closed for every outcome except a version reply,
                            // including a legacy hit; m_portShouldBeOpen set below then lets the
                            // checker thread reopen it.
                            if (!done)
                            {
                                while (m_inReceiveHandler)
                                {
                                }
                                m_serialPort.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                if (done || legacyAdapterFound)
                {
                    break;
                }
            }
            if (done || legacyAdapterFound)
            {
                break;
            }
        }
        // From here the checker thread keeps the found port open.
        if (done || legacyAdapterFound)
        {
            m_portShouldBeOpen = true;
        }
        // When shutdown interrupted detection, the guard flag stays set and "Error" is returned.
        if (!m_shuttingDown)
        {
            m_inDetectionRoutine = false;
            if (done)
            {
                return (GetPortNameFromDecoratedName(port_name[i]) + ":" + baud_rate[j]);
            }
            if (legacyAdapterFound)
            {
                return ("Legacy only");
            }
            string result = "None";
            // With both forced, e.g. port 5 at 9600, the result reads "None: On Port COM5 At 9600
            // Baud".
            if (pport != -1)
            {
                result = result + ": On Port " + GetPortNameFromDecoratedName(port_name[0]);
            }
            if (pbaud != -1)
            {
                result = result + " At " + baud_rate[0] + " Baud";
            }
            return result;
        }
        m_portShouldBeOpen = false;
        return ("Error");
    }

    /// <summary>
    /// Exceptions from Close are ignored so callers can close unconditionally.
    /// </summary>
    public void ClosePort()
    {
        try
        {
            m_serialPort.Close();
        }
        catch (Exception ex)
        {
            //  Not a problem
        }
    }

    /// <summary>
    /// The flag is set first so the detection loops, the checker thread and the response thread all
    /// see it; only the response thread is aborted and joined, for up to 8 s.
    /// </summary>
    public void ShutDown()
    {
        m_shuttingDown = true;
        m_responseThread.Abort();
        m_responseThread.Join(8000);
        ClosePort();
    }

    /// <summary>
    /// Default 1000 ms timeout.
    /// </summary>
    public void SendCommand(string s)
    {
        SendCommand(s, 1000);
    }

    public void SendCommandWithNoResponse(string s)
    {
        SendCommandWithNoResponse(s, true);
    }

    /// <summary>
    /// Only the first collected line is returned even if several arrived; "" means no line came
    /// back within the timeout.
    /// </summary>
    public string SendCommandWithSingleLineResponse(string s, uint timeout)
    {
        SendCommand(s, timeout);
        if (m_returnedLines.Count > 0)
        {
            Module1.DebugPrintWithLogging("Returning received line to SendCommandWithSingleLineResponse (With Timeout):" + m_returnedLines[0], 2, m_logFile, m_programmaticEnableOfDebugLog);
            return m_returnedLines[0];
        }
        Module1.DebugPrintWithLogging("Uh-oh, didn't get any lines back for command:" + s + " , returning null string", 2, m_logFile, m_programmaticEnableOfDebugLog);
        return ("");
    }

    public string SendCommandWithSingleLineResponse(string s)
    {
        SendCommand(s, 1000);
        if (m_returnedLines.Count > 0)
        {
            Module1.DebugPrintWithLogging("Returning received line to SendCommandWithSingleLineResponse:" + m_returnedLines[0], 2, m_logFile, m_programmaticEnableOfDebugLog);
            return m_returnedLines[0];
        }
        Module1.DebugPrintWithLogging("Uh-oh, didn't get any lines back for command:" + s + " , returning null string", 2, m_logFile, m_programmaticEnableOfDebugLog);
        return ("");
    }

    /// <summary>
    /// Two leading carriage returns come before the lv 1 query, which gets a 2 s timeout.
    /// </summary>
    public string GetLibraryString()
    {
        return SendCommandWithSingleLineResponse("\r\rlv 1", 2000);
    }

    /// <summary>
    /// Fills info with library revision, software and hardware revision, serial number and the
    /// nolibrary flag; nodevice is only cleared here.
    /// </summary>
    public void GetBasicInfo(s_controllerInfo info)
    {
        info.nolibrary = false;
        info.nodevice = false;
        GetLibraryNumericalVersion(info);
        bool supportsHiddenM5 = false;
        // Revisions below 18, including -1 for "no library identifier", take the older-device path
        // that may need the bootloader.
        if (info.libraryrevision < 18)
        {
            //You can't query 16-bit devices while they're in bootloader, so initially just try issuing a SW command and see what happens.
            SendCommandWithSingleLineResponse("\rtu0", 50);
            string response = SendCommandWithSingleLineResponse("\rvs", 200);
            // A reply starting "s:BEv" is the bootloader's version answer; anything else leads to
            // an ex, rm 0,1 and a fresh vs query.
            if (!response.StartsWith("s:BEv"))
            {
                //Not recognized, so we have to reenter bootloader and check again.
                SendCommand("\rex", 5000);
                WaitForResponse("In bootloader", 1000);
                SendCommand("\rrm 0,1", 0);
                WaitForResponse("OK", 50);//here we need to flush response to M5
                response = SendCommandWithSingleLineResponse("\rvs", 200);
            }
            if (response.StartsWith("s:BEv"))
            {
                // Everything after the first five characters becomes the software revision, e.g.
                // "s:BEvX" gives "X".
                info.swrev = response.Substring(5);
            }
            else
            {
                info.swrev = "Error";
            }
            if (info.libraryrevision == -1)
                info.nolibrary = true;

            supportsHiddenM5 = true;
        }
        else
        {
            // Newer devices answer bv directly, so no bootloader round trip is needed.
            info.swrev = SendCommandWithSingleLineResponse("bv", 50);
            supportsHiddenM5 = false;
        }




        // Each query gives up after 50 ms and yields "" when nothing came back.
        info.hwrev = SendCommandWithSingleLineResponse("hv", 50);
        info.serialnum = SendCommandWithSingleLineResponse("sn 1", 50);

        if (supportsHiddenM5)
        {
            //Check if the lens library is even present or bad or what the id is. Do this last so we don't break comms if 
            //this throws us in the bootloader
            SendCommand("\rbl", 0);
            // Assumed absent until the bl reply proves otherwise.
            info.nolibrary = true;

            string[] strings_to_look_for = new string[] { "r!", "No library found", "In bootloader", "Canon EF-232", "ERR17" };
            // True when any line starts with one of the five markers, including "No library
            // found", so such a start also clears nolibrary.
            if (WaitForResponses(strings_to_look_for, 5000) == true)
            {
                info.nolibrary = false;
            }
            else
            {
                // Reached on timeout or when no line starts with a marker; here substring matches
                // anywhere in any line decide the flag.
                if ((InResponses("No library found") ||
                      InResponses("In bootloader") ||
                      InResponses("ERR17"))) //patch for firmware 1.18 which can't run libs
                {
                    info.nolibrary = true;
                }
                else
                {
                    // The vs reply decides: "s:BEv" means the device sits in its bootloader, while
                    // "s:C2v", "s:CBv" or "s:B1v" mean a library is running.
                    SendCommandWithSingleLineResponse("\rvs", 0);
                    WaitForResponse("s:", 2000);
                    if (InResponses("s:BEv"))
                        info.nolibrary = true;
                    if ((InResponses("s:C2v") ||
                        InResponses("s:CBv") ||  //also if you muck with the lens
                        InResponses("s:B1v")))  //Check that the identifier it gave is not gone here in 1.19 join with 2.1x
                    {
                        info.nolibrary = false;
                    }
                }
            }
            if (info.nolibrary == false)
            {

                // Re-reads the revision only after a library has been confirmed.
                GetLibraryNumericalVersion(info);
            }
        }
    }

    /// <summary>
    /// Returns true only if the wait finished before the timeout and some collected line starts
    /// with s; e.g. timeout 50 with no extension allows about five 10 ms polls.
    /// </summary>
    public bool WaitForResponse(string s, uint timeout)
    {
        Stopwatch timer = new Stopwatch();
        // A previous wait that has not seen its reply gets up to five times its own timeout to
        // finish first; if it still has not, this wait proceeds anyway.
        if (!m_receiveDone)
        {
            Module1.DebugPrintWithLogging("Waiting for response (" + s + "), but receiver is currently busy...", 2, m_logFile, m_programmaticEnableOfDebugLog);
            timer.Start();
            while ((m_responseTime * 5) > timer.ElapsedMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
                if (m_receiveDone)
                {
                    break;
                }
            }
            if (!m_receiveDone)
            {
                Module1.DebugPrintWithLogging("Timed out but receiver is still busy, just going to make the best of it...", 2, m_logFile, m_programmaticEnableOfDebugLog);
            }
        }

        // The global extension is added to every wait timeout in this class.
        timeout = timeout + Module1.g_TimeoutExtension;
        m_receiveDone = false;
        m_responseString = s;
        m_responseTime = (int)timeout;
        Module1.DebugPrintWithLogging("(Waiting for string:" + s + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
        timer.Reset();
        timer.Start();
        if (!m_receiveDone)
        {
            while (timeout > timer.ElapsedMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);//a good number arbitary.
                if (m_receiveDone)
                {
                    break;
                }
            }
        }
        // A timeout returns false even if matching lines had already been collected.
        if (timeout <= timer.ElapsedMilliseconds)
        {
            Module1.DebugPrintWithLogging("(Timed out waiting for string:" + s + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            return false;
        }
        // Matching is by line start here, unlike InResponses, which matches anywhere in a line.
        for (int i = 0; i < m_returnedLines.Count; i++)
        {
            if (m_returnedLines[i].StartsWith(m_responseString))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Like WaitForResponse but for several candidates, and without first waiting for a busy
    /// previous wait; e.g. {"r!", "ERR17"} is published as "r!/ERR17".
    /// </summary>
    public bool WaitForResponses(string[] a, uint timeout)
    {
        //'way of verifying an enter bootloader type string towards the beginning of a session - a waitforresponse is required
        //'to recognize a command from the very start of a session...This method is a method of seeing the proper expected response staring at the beginning
        //' of the serial line rather than as we progress along searching blindly...except that it doesnt know the status when it timesout - whether or
        //'not a lens responded. The thing it is used for doesnt require this perfectly.
        int i;
        string respstring = "";
        for (i = 0; i < a.Length; i++)
        {
            respstring += a[i];
            if (i < a.Length - 1)
            {
                respstring += "/";
            }
        }
        bool foundit = false;
        m_responseString = respstring;
        Module1.DebugPrintWithLogging("Waiting for any of strings:" + respstring, 2, m_logFile, m_programmaticEnableOfDebugLog);
        timeout = timeout + Module1.g_TimeoutExtension;
        m_receiveDone = false;
        m_responseTime = (int)timeout;
        Stopwatch timer = new Stopwatch();
        timer.Reset();
        timer.Start();
        if (!m_receiveDone)
        {
            while (timeout > timer.ElapsedMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);//a good number arbitary.
                if (m_receiveDone)
                {
                    break;
                }
            }
        }
        if (timeout <= timer.ElapsedMilliseconds)
        {
            Module1.DebugPrintWithLogging("(Timed out waiting for and of strings:" + m_responseString + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            return false;
        }
        // Returns true when any line starts with any candidate; every line is checked even after a
        // match.
        for (i = 0; i < m_returnedLines.Count; i++)
        {
            string temp = m_returnedLines[i];
            for (int j = 0; j < a.Length; j++)
            {
                if (temp.StartsWith(a[j]))
                {
                    foundit = true;
                }
            }
        }
        return foundit;
    }

    /// <summary>
    /// Returns -3 for null data and -5 when an old-platform image is not exactly 16512 bytes (129
    /// full blocks); otherwise the upload's own code with image designation 0.
    /// </summary>
    public int DoLibraryUpdate(byte[] data, Control progressbar, bool new_platform)
    {
        if (data == null)
        {
            return (-3);
        }

        if (!new_platform)
        {
            if (data.Length != 16512)
            {
                return (-5);
            }
        }

        return (DoXmodemImageUpload(data, progressbar, 0, new_platform));
    }

    /// <summary>
    /// Same checks as the byte-array overload but reading from a file: -3 if it cannot be opened,
    /// -5 on a wrong old-platform size.
    /// </summary>
    public int DoLibraryUpdate(string path, Control progressbar, bool new_platform)
    {
        StreamReader s = null;
        BinaryReader b = null;
        long fsize;
        byte[] full_stream;
        try
        {
            s = new StreamReader(path);
            b = new BinaryReader(s.BaseStream);
            fsize = new System.IO.FileInfo(path).Length;
        }
        catch (Exception ex)
        {
            return (-3);
        }

        if (!new_platform)
        {
            if (fsize != 16512L)
            {
                b.Close();
                s.Close();
                return (-5);
            }
        }

        // The whole file is read into memory before the upload starts.
        full_stream = b.ReadBytes((int)fsize);
        b.Close();
        s.Close();

        return (DoXmodemImageUpload(full_stream, progressbar, 0, new_platform));
    }

    /// <summary>
    /// Returns 0 when all blocks were ACKed and EOT was sent, -1 bootloader failure, -2 start
    /// command not answered "OK", -30 no starting NAK within 10 s, -4 too many NAKs, -6 unexpected
    /// reply, -11 on "24::24", -n for an "ERRn:" reply, or -30 to -44 for named "Error:" replies.
    /// </summary>
    public int DoXmodemImageUpload(byte[] data, Control progressbar, uint image_designation, bool new_platform)
    {
        byte[] buff = new byte[FIRMWARE_LIBRARY_UPDATE_DATA_SIZE + 4];
        int buffindex;
        uint byteCount;
        byte response;
        // Signed byte counter cast to byte in the default unchecked context, so it wraps
        // correctly: at -128 the block byte is 128 and its complement (byte)(255+128) = 127; at -1
        // it is 255 and the complement 0.
        sbyte blocknum = 1;
        uint blocklen;
        uint blockindex = 0;
        uint blockCount = 0;
        uint bytessent = 0;
        uint dataindex = 0;

        // The control must be a ProgressBar, or the cast throws before anything is sent.
        ProgressBar pb = (ProgressBar)progressbar;
        m_lastXModemErrorCount = 0;

        // The bootloader is entered for designation 0 or the old platform; new-platform uploads
        // with another designation assume the device is already listening.
        if (image_designation == 0 || !new_platform)
        {
            if (this.EnterBootloader() == false)
            {
                return (-1);
            }
        }

        byteCount = (uint)data.Length;

        m_xmodemHistory = new StringBuilder();
        string startReply;
        if (!new_platform)
        {
            string serialNumber = SendCommandWithSingleLineResponse("sn 1");
            // The receive-mode trigger is set before the start command so the reply bytes that
            // follow it are routed to the XMODEM state.
            m_triggerXModemReceiveMode = true;
            startReply = SendCommandWithSingleLineResponse("xm" + serialNumber); //Calibration
        }
        else
        {
            m_triggerXModemReceiveMode = true;
            startReply = SendCommandWithSingleLineResponse("fupdate " + image_designation + " " + byteCount); //Update
        }
        // Every start failure returns -2 after clearing the XMODEM state.
        if (!startReply.StartsWith("OK"))
        {
            m_triggerXModemReceiveMode = false;
            m_inXModemReceiveMode = false;
            m_xmodemHistory = null;
            return (-2);
        }

        Module1.DebugPrintWithLogging("(Starting image upload)", 2, m_logFile, m_programmaticEnableOfDebugLog);

        pb.Visible = true;

        m_serialPort.ReadTimeout = 5000;
        m_xmodemResponse = 0;

        // Blocks are sent only after the receiver's first NAK (0x15), the XMODEM signal to start a
        // checksum-mode transfer. With no NAK within 10 s the upload ends as timed out.
        Stopwatch naktimer = Stopwatch.StartNew();
        do
        {
            Thread.Sleep(10);
            if (naktimer.ElapsedMilliseconds > 10000)
            {
                m_triggerXModemReceiveMode = false;
                m_inXModemReceiveMode = false;
                m_xmodemHistory = null;
                return (-30);
            }
        } while (m_xmodemResponse != XMODEM_BYTE_NAK);

        int resendcount = 0;
        bool resend = false;
        uint part_block;
        // A remainder below 128 adds one partial block; e.g. 200 bytes gives 1 + 1 = 2 blocks, the
        // second carrying 72 data bytes and 56 bytes of 0xFF padding, and 16512 bytes give exactly
        // 129.
        if ((byteCount & 0x7f) == 0)
        {
            part_block = 0;
        }
        else
        {
            part_block = 1;
        }
        blockindex = 0;
        blockCount = (byteCount >> 7) + part_block;

        for (blockindex = 0; blockindex < blockCount; )
        {
            // On a resend the previous buffer, header and checksum are sent unchanged, and
            // bytessent and dataindex are not advanced.
            if (resend == false)
            {
                // The checksum byte is zeroed and then accumulates all 128 payload bytes, wrapping
                // modulo 256 through byte overflow.
                buff[FIRMWARE_LIBRARY_UPDATE_DATA_SIZE + FIRMWARE_LIBRARY_UPDATE_HEADER_SIZE] = 0;

                buff[0] = XMODEM_BYTE_SOH; // start of header
                buff[1] = (byte)blocknum;
                buff[2] = (byte)(255 - blocknum);
                
                buffindex = (int)FIRMWARE_LIBRARY_UPDATE_HEADER_SIZE;
                for (blocklen = FIRMWARE_LIBRARY_UPDATE_DATA_SIZE; blocklen > 0; blocklen--)
                {
                    if (bytessent < byteCount)
                    {
                        buff[buffindex] = data[dataindex++];
                    }
                    else
                    {
                        // Past the end of the data the block is padded with 0xFF, and bytessent
                        // still counts the padding.
                        buff[buffindex] = 0xff;
                    }
                    buff[FIRMWARE_LIBRARY_UPDATE_DATA_SIZE + FIRMWARE_LIBRARY_UPDATE_HEADER_SIZE] += buff[buffindex];
                    bytessent++;
                    buffindex++;
                }
            }

            if (bytessent < byteCount)
            {
                // Percent uses whole-number uint arithmetic; e.g. 16512 bytes with 1280 sent gives
                // 128000 / 16512 = 7.
                pb.Value = Convert.ToInt32((bytessent * 100) / (uint)(data.Length));
            }
            else
            {
                pb.Value = 100;
            }

            System.Windows.Forms.Application.DoEvents();

            m_xmodemResponse = 0;

            m_serialPort.Write(buff, 0, buff.Length);

            Stopwatch timer = new Stopwatch();
            timer.Reset();
            timer.Start();

            // Waits up to 10 s for ACK, NAK, CAN or a carriage return (13), whichever arrives
            // first.
            do
            {
                Thread.Sleep(10);
                if (timer.ElapsedMilliseconds > 10000) //'Let any pending responses fall in
                {
                    break;
                }
                Application.DoEvents();
                response = m_xmodemResponse;
                if (response == XMODEM_BYTE_ACK)
                {
                    break;
                }
                if (response == XMODEM_BYTE_NAK)
                {
                    break;
                }
                if (response == XMODEM_BYTE_CAN)
                {
                    break;
                }
                if (response == 13)
                {
                    break;
                }
            } while (true);

            response = m_xmodemResponse;
            // A NAK resends the same block; the error count rises on every NAK, the per-block
            // retry count only until the next ACK.
            if (response == XMODEM_BYTE_NAK)
            {
                m_lastXModemErrorCount++;
                if (resendcount++ > MAX_XMODEM_RETRIES)
                {
                    m_triggerXModemReceiveMode = false;
                    m_inXModemReceiveMode = false;
                    m_xmodemHistory = null;
                    return (-4);
                }
                resend = true;
                continue;
            }
            // CAN, a carriage return or a silent 10 s all end up here: after 250 ms the code waits
            // until the port has no unread bytes, then inspects the history.
            if (response != XMODEM_BYTE_ACK)
            {

                Thread.Sleep(250); //Normally 2000...but 6X00 devices need a lot of time to pass the error
                if (m_serialPort.BytesToRead > 0)
                {
                    do
                    {
                        Thread.Sleep(10);
                    } while (m_serialPort.BytesToRead > 0);
                }
                Module1.DebugPrintWithLogging("(XModem history:" + m_xmodemHistory + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
                if (m_xmodemHistory.ToString().Contains("ERR"))
                {
                    Module1.DebugPrintWithLogging("(Client has terminated Xmodem with an error)", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    m_triggerXModemReceiveMode = false;
                    m_inXModemReceiveMode = false;
                    string source = m_xmodemHistory.ToString();
                    m_xmodemHistory = null;
                    // Parses the number between "ERR" and the next colon and returns it negated,
                    // e.g. "ERR17:" gives -17.
                    int index = source.IndexOf("ERR");
                    int errend = source.IndexOf(":", index);
                    return -Convert.ToInt32(source.Substring(index + 3, errend - index - 3));
                }
                if (m_xmodemHistory.ToString().Contains("Error:"))
                {
                    // "Error:Timeout" "2A" 30
                    //Error:"Image overlaps" 2A 37
                    //Error:"Bad image" 2A 38
                    //Error:"Erase" 2A 39
                    //Error:"Program" 2A 40
                    //Error:"Verify" 2A 41
                    //Error:"Missing data" 2A 42
                    //Error:"Bad auth" 2A 43
                    //Error:"Memory" 2A 44
                    Module1.DebugPrintWithLogging("(Client has terminated Xmodem with an error)", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    m_triggerXModemReceiveMode = false;
                    m_inXModemReceiveMode = false;
                    string xresponse = m_xmodemHistory.ToString();
                    m_xmodemHistory = null;

                    // The error name is the second colon-separated field after "Error:", e.g.
                    // "Error:X:Bad image" gives words[1] = "Bad image" and -38; an unknown name or
                    // a missing field gives -34.
                    int sindex = xresponse.IndexOf("Error:");
                    string term = xresponse.Substring(sindex + 6);
                    string[] words = term.Split(new string[] { ":" }, StringSplitOptions.None);
                    if (words.Length > 1)
                    {
                        string errorName = words[1];
                        if (errorName.Equals("Timeout"))
                        {
                            return -30;
                        }

                        if (errorName.Equals("Image overlaps"))
                        {
                            return -37;
                        }
                        if (errorName.Equals("Bad image"))
                        {
                            return -38;
                        }
                        if (errorName.Equals("Erase"))
                        {
                            return -39;
                        }
                        if (errorName.Equals("Program"))
                        {
                            return -40;
                        }
                        if (errorName.Equals("Verify"))
                        {
                            return -41;
                        }
                        if (errorName.Equals("Missing data"))
                        {
                            return -42;
                        }
                        if (errorName.Equals("Bad auth"))
                        {
                            return -43;
                        }
                        if (errorName.Equals("Memory"))
                        {
                            return -44;
                        }
                        return -34; //Unknown
                    }
                    else
                    {
                        return -34; //Unknown
                    }
                }
                else
                {
                    // This history pattern returns -11, which DoLibraryUploadError reports as the
                    // device cancelling the transfer.
                    if (m_xmodemHistory.ToString().Contains("24::24"))
                    {
                        Module1.DebugPrintWithLogging("(Client has terminated Xmodem with an error.)", 2, m_logFile, m_programmaticEnableOfDebugLog);
                        m_triggerXModemReceiveMode = false;
                        m_inXModemReceiveMode = false;
                        m_xmodemHistory = null;
                        return -11;
                    }
                    Module1.DebugPrintWithLogging("(Unexpected response from Xmodem client, attempting to clear xmodem...)", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    // Sends one byte every 10 ms for up to 200 tries, about 2 s, stopping once
                    // ":13:" appears in the history; the result is logged but -6 is returned
                    // either way.
                    int wait_iterations = 200; // 200*10 = sec for client to send address

                    do
                    {
                        if (new_platform)
                        {
                            // The new platform is sent CAN to abort the transfer; the old platform
                            // is sent a zero byte.
                            buff[0] = XMODEM_BYTE_CAN;
                        }
                        else
                        {
                            buff[0] = 0;
                        }
                        m_serialPort.Write(buff, 0, 1);
                        Thread.Sleep(10);
                        if (m_xmodemHistory.ToString().Contains(":13:"))
                        {
                            break;
                        }
                        wait_iterations--;
                    } while (wait_iterations > 0);

                    if (m_xmodemHistory.ToString().Contains(":13:"))
                    {
                        Module1.DebugPrintWithLogging("(Xmodem clearing was successful)", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    }
                    else
                    {
                        Module1.DebugPrintWithLogging("(Xmodem clearing was unsuccessful)", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    }
                    m_triggerXModemReceiveMode = false;
                    m_inXModemReceiveMode = false;
                    m_xmodemHistory = null;
                    return (-6);
                }
            }
            // An ACK moves to the next block and resets the per-block retry state.
            blocknum++;
            blockindex++;
            resendcount = 0;
            resend = false;

        }

        m_xmodemResponse = 0;

        // After the last block a single EOT byte ends the transfer.
        buff[0] = XMODEM_BYTE_EOT;
        m_serialPort.Write(buff, 0, 1);

        int waitcount = 0;
        Module1.DebugPrintWithLogging("(Waiting for final ACK...)", 2, m_logFile, m_programmaticEnableOfDebugLog);
        // Waits up to about 1 s, 101 polls of 10 ms, for the final ACK; 0 is returned whether or
        // not it arrives.
        do
        {
            Thread.Sleep(10);
            Application.DoEvents();
            if (m_xmodemResponse == XMODEM_BYTE_ACK)
            {
                break;
            }
        } while (waitcount++ < 100);
        Module1.DebugPrintWithLogging("(Library download complete)", 2, m_logFile, m_programmaticEnableOfDebugLog);
        m_triggerXModemReceiveMode = false;
        m_inXModemReceiveMode = false;
        m_xmodemHistory = null;
        return (0);
    }

    /// <summary>
    /// Returns 0 on success, -3 file cannot be opened, -5 size is not 128 bytes or the device
    /// answered ERR, -1 bootloader failure, -2 lu not answered "OK", -4 neither OK nor ERR after
    /// the bytes.
    /// </summary>
    public int DoLicenseUpdate(string path, Control progressbar)
    {
        const uint LICENSE = 128;

        StreamReader s = null;
        BinaryReader b = null;

        uint index;
        long temp;
        long fsize;

        byte[] data = new byte[1];
        temp = 0;

        ProgressBar pb = (ProgressBar)progressbar;

        try
        {
            s = new StreamReader(path);
            b = new BinaryReader(s.BaseStream);
            fsize = new System.IO.FileInfo(path).Length;
        }
        catch (Exception ex)
        {
            return (-3);
        }

        if (fsize != LICENSE)
        {
            b.Close();
            s.Close();
            return (-5);
        }

        if (this.EnterBootloader() == false)
        {

            b.Close();
            s.Close();
            return (-1);

        }

        string rr = SendCommandWithSingleLineResponse("sn 1");
        // The lu command carries the serial number read just before it, with no separator.
        if (!SendCommandWithSingleLineResponse("lu" + rr).StartsWith("OK"))
        {
            b.Close();
            s.Close();
            return (-2);
        }

        // Cleared so the OK/ERR check after the transfer sees only replies to the license bytes.
        m_returnedLines.Clear();
        pb.Visible = true;


        index = LICENSE;

        do
        {
            // Each of the 128 bytes is written as its own one-byte write, with the progress bar
            // updated after each.
            data[0] = b.ReadByte();
            m_serialPort.Write(data, 0, data.Length);
            temp++;
            pb.Value = Convert.ToInt32((temp * 100) / LICENSE);
            System.Windows.Forms.Application.DoEvents();
            index--;
        } while (index > 0);

        b.Close();
        s.Close();

        // A 200 ms pause gives the device time to answer before the collected lines are checked.
        Thread.Sleep(200);



        if (InResponses("OK"))
        {
            // The license is written with cl only after an OK, before 0 is returned.
            SendCommandWithSingleLineResponse("cl"); //needed to write the license

            return (0);
        }
        else if (InResponses("ERR"))
        {
            return (-5);
        }
        else
        {
            return (-4);
        }
    }

    /// <summary>
    /// Returns false when the root device does not answer qp with a port number; otherwise the qp
    /// reply, e.g. "2", is parsed and the chain is scanned from depth 0.
    /// </summary>
    public bool ScanAllDevices()
    {
        Module1.DebugPrintWithLogging("(Scanning all devices...)", 2, m_logFile, m_programmaticEnableOfDebugLog);
        SendCommand("\rex", 0);
        WaitForResponse("In bootloader", 1000);
        SendCommand("\rrm 0,1", 0);
        WaitForResponse("OK", 50); //this one though is needed because otherwise it will hang 15 seconds when we query 0,0
        string response = SendCommandWithSingleLineResponse("qp", 50);  //Test for hub
        if (!response.StartsWith("ERR") && (response != ""))
        {
            ScanDeviceChain(Convert.ToInt32(response), 0);
            Module1.DebugPrintWithLogging("(Finished scanning)", 2, m_logFile, m_programmaticEnableOfDebugLog);
            return true;
        }
        else
        {
            Module1.DebugPrintWithLogging("(QP command not supported at root device)", 2, m_logFile, m_programmaticEnableOfDebugLog);
            return false;
        }
    }

    /// <summary>
    /// Substring test across all collected lines; with no lines it returns false.
    /// </summary>
    public bool InResponses(string s)
    {
        if (m_returnedLines.Count > 0)
        {
            for (int i = 0; i < m_returnedLines.Count; i++)
            {
                if (m_returnedLines[i].Contains(s))
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected void RaiseSerialEvent(int eventtype, string message)
    {
        // Copying the delegate to a local prevents a race between the null check and the call;
        // handlers run on the caller's thread.
        SerialPortEventHandler handler = OnSerialEvent;
        if (handler != null)
        {
            handler(eventtype, message);
        }
    }

    public int GetBaud()
    {
        return (this.m_serialPort.BaudRate);
    }

    /// <summary>
    /// Returns 0, -1 bootloader failure, -2 baud change asked on USB, -3 rate rejected or not
    /// confirmed (ERR6), or -4 baud change asked on the "0" interface; the rm and wc commands are
    /// sent in every case except -1.
    /// </summary>
    public int WriteConfigurations(CaldeBex.ConfigureFormSettings settings)
    {
        int ret = 0;
        string response;
        string baudInHundreds;
        string legacyArg = "";
        int currbaud = m_serialPort.BaudRate;
        if (this.EnterBootloader() == false)
        {
            return (-1);
        }

        response = SendCommandWithSingleLineResponse("qp", 1000);
        // The qp reply is tested by substring: a "4" marks the USB interface, a "0" the interface
        // that DoConfigurationsError reports as Bluetooth.
        if (response.Contains("4"))
        {
            ret = ((settings.baud_rate != m_serialPort.BaudRate) ? (-2) : (0)); //USB check - can't set baud of virtual COM port
        }

        if (response.Contains("0"))
        {
            if (settings.baud_rate != m_serialPort.BaudRate)
            {
                ret = -4;
            }
        }
        else if (ret == 0)
        {
            if (settings.baud_rate != m_serialPort.BaudRate)
            {
                bool baudchanged = false;
                // br takes the rate in hundreds, e.g. 115200 becomes "br1152".
                baudInHundreds = (settings.baud_rate / 100).ToString();
                SendCommand("\rbr" + baudInHundreds, 0);
                if (!InResponses("ERR6"))
                {
                    // The local port switches to the new rate, and the change counts only if a vs
                    // query at that rate gets an "s:BEv" reply.
                    m_serialPort.BaudRate = settings.baud_rate;
                    SendCommand("\r\r\r\rvs", 0);
                    WaitForResponse("s:BEv", 1000);
                    baudchanged = InResponses("s:BEv");
                }
                else
                {
                    ret = -3;
                }
                // On failure the local rate is restored and br is sent again with the old rate so
                // both ends match.
                if (!baudchanged)
                {
                    m_serialPort.BaudRate = currbaud;
                    baudInHundreds = (m_serialPort.BaudRate / 100).ToString();
                    SendCommand("\rbr" + baudInHundreds, 0);
                    ret = (InResponses("ERR6") ? (-3) : ret);
                }
            }
        }

        // rm takes the verbose flag first and then the inverse of legacy mode, so verbose with
        // legacy gives "rm 1,0". response is reused here for the first argument.
        legacyArg = settings.legacy_mode ? ("0") : ("1");
        response = settings.verbose_mode ? ("1") : ("0");

        SendCommand("rm " + response + "," + legacyArg, 0);
        WaitForResponse("OK", 1000);

        //Write settings to NVM
        SendCommand("wc", 0);
        WaitForResponse("OK", 2000);

        //Back to mixed mode for monitoring
        SendCommand("rm 0,1", 0);
        WaitForResponse("OK", 1000);

        return (ret);
    }

    /// <summary>
    /// Runs the actions named on the command line in order: ff library upload, lf license upload,
    /// then configuration when v, l or sb is present; returns the manufacturing log line, or the
    /// default text when none was built.
    /// </summary>
    public string DoCommandLineConfigurations(string[] args, Control progressbar, Label lbl, bool new_platform)
    {
        CaldeBex.ConfigureFormSettings s = new CaldeBex.ConfigureFormSettings();
        string response = null;
        bool valid;
        int err;
        string ErrMessage = "Error - test not performed";

        ProgressBar pb = (ProgressBar)progressbar;
        valid = false;

        string lf;
        lf = Module1.GetStringArg(args, "ff");
        if (lf != "")
        {
            if (m_enableMFGLogging)
            {
                // The serial number is read before the upload so it can go into the manufacturing
                // log line.
                response = SendCommandWithSingleLineResponse("sn 1");
            }
            lbl.Visible = true;
            lbl.Text = "Updating library...";
            pb.Value = 0;
            err = this.DoLibraryUpdate(lf, progressbar, new_platform);
            // Shows a message box for any nonzero code, so this path can block on user input.
            DoLibraryUploadError(err);
            DateTime now;
            string param = string.Concat(args);
            if (m_enableMFGLogging)
            {
                now = DateTime.Now;
                ErrMessage = "Time: " + now + ",Serial #: " + response + ",Port:" + m_serialPort.PortName + ",XModem Error Code: " + err.ToString() + ",XModem Error Count: " + m_lastXModemErrorCount.ToString() + ",Command Line: " + param;
                // Commas become tabs to make a tab-separated line, including any commas in the
                // serial number or arguments.
                m_logFileMFG.WriteLine(ErrMessage.Replace(",", "\t"));
            }
        }

        lf = Module1.GetStringArg(args, "lf");
        if (lf != "")
        {
            lbl.Visible = true;
            lbl.Text = "Updating license...";
            pb.Value = 0;
            err = this.DoLicenseUpdate(lf, progressbar);
            DoLicenseUpdateError(err);
        }

        // Defaults are off and the current rate, so any one of v, l or sb writes all three
        // settings and an absent flag is written as off.
        s.verbose_mode = false;
        s.legacy_mode = false;
        s.baud_rate = m_serialPort.BaudRate;

        if (Module1.InArguments(args, "v"))
        {
            s.verbose_mode = true;
            valid = true;
        }
        if (Module1.InArguments(args, "l"))
        {
            s.legacy_mode = true;
            valid = true;
        }


        // Only a positive sb value counts; the argument is read a second time to store it.
        if (Module1.GetIntegerArg(args, "sb") > 0)
        {
            s.baud_rate = Module1.GetIntegerArg(args, "sb");
            valid = true;
        }

        if (valid)
        {
            lbl.Text = "Writing configurations...";
            err = this.WriteConfigurations(s);
            DoConfigurationsError(err);
        }

        lbl.Visible = false;
        pb.Visible = false;
        return ErrMessage;
    }

    /// <summary>
    /// Unlisted codes, such as -17 from an "ERR17:" reply, fall to the generic message; 0 shows
    /// nothing.
    /// </summary>
    public void DoLibraryUploadError(int error)
    {
        switch (error)
        {
            case 0:
                break;
            case -44:
                MessageBox.Show("Data won't fit into memory.", "Upload Error");
                break;
            case -43:
                MessageBox.Show("Invalid image.", "Upload Error");
                break;
            case -42:
                MessageBox.Show("Insufficent data in file.", "Upload Error");
                break;
            case -41:
                MessageBox.Show("FLASH verification failed.", "Upload Error");
                break;
            case -40:
                MessageBox.Show("FLASH program error.", "Upload Error");
                break;
            case -39:
                MessageBox.Show("FLASH erase error.", "Upload Error");
                break;
            case -38:
                MessageBox.Show("Invalid image.", "Upload Error");
                break;
            case -37:
                MessageBox.Show("Can't program image - this image overlaps with the current application.", "Upload Error");
                break;
            case -34:
                MessageBox.Show("Generic error during upload.", "Upload Error");
                break;
            case -30:
                MessageBox.Show("Timeout during library download. Firmware not updated.", "Upload Error");
                break;
            case -11:
                MessageBox.Show("The device has canceled the transfer.", "Upload Error");
                break;
            case -6:
                MessageBox.Show("Unexpected response received from lens controller. Firmware not updated.", "Upload Error");
                break;
            case -5:
                MessageBox.Show("This does not appear to be a valid library update file. Firmware not updated.", "Upload Error");
                break;
            case -4:
                MessageBox.Show("There were too many errors while trying to download the firmware. Update unsuccessful.", "Upload Error");
                break;
            case -3:
                MessageBox.Show("There was a problem trying to open the file. Firmware not updated.", "Upload Error");
                break;
            case -2:
                MessageBox.Show("There was a problem trying to start the download. Firmware not updated.", "Upload Error");
                break;
            case -1:
                MessageBox.Show("There was a problem trying to enter the bootloader. Firmware not updated.", "Upload Error");
                break;
            default:
                MessageBox.Show("There was an error during library download. Update unsuccessful.", "Upload Error");
                break;

        }
    }

    public void DoLicenseUpdateError(int error)
    {

        // Codes 0 and any others not listed show no message.
        switch (error)
        {
            case -5:

                MessageBox.Show("This does not appear to be a valid license update file. License not updated.", "License Download Error");
                break;
            case -4:

                MessageBox.Show("Unknown response received during update. License not updated.", "License Download Error");
                break;
            case -3:

                MessageBox.Show("There was a problem trying to open the file. License not updated.", "License Download Error");
                break;

            case -2:

                MessageBox.Show("There was a problem trying to start the download. License not updated.", "License Download Error");
                break;

            case -1:

                MessageBox.Show("There was a problem trying to enter the bootloader. License not updated.", "License Download Error");
                break;
        }
    }

    /// <summary>
    /// Codes 0 and any others not listed show no message.
    /// </summary>
    public void DoConfigurationsError(int error)
    {
        switch (error)
        {
            case -4:
                MessageBox.Show("Baud rate cannot be set for the Bluetooth interface.", "Information");
                break;
            case -3:
                MessageBox.Show("This baud rate is unsupported.", "Settings Error");
                break;
            case -2:
                MessageBox.Show("Baud rate cannot be set for the USB interface.", "Information");
                break;
            case -1:
                MessageBox.Show("There was a problem trying to enter the bootloader. Settings not updated.", "Communications Error");
                break;
        }
    }

    /// <summary>
    /// Polls every 50 ms while the receive handler is busy, up to the extended timeout, then
    /// returns without reporting whether it became idle.
    /// </summary>
    public void WaitUntilReceiverIdle(uint timeout)
    {
        timeout = timeout + Module1.g_TimeoutExtension;
        Stopwatch timer;
        timer = new Stopwatch();
        timer.Start();
        if (m_inReceiveHandler)//don't kill cycles waiting for the receiver to go away if its already NOT busy.
        {
            while (timeout > timer.ElapsedMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(50);
                if (!m_inReceiveHandler)
                {
                    break;
                }
            }
        }
    }

    //'This is needed for parsing the command line arguments (since they cane be
    //'parsed before the globals have been initiated) AND we need to be able to
    //'launch into a mode with logging off for MFG
    public void SetLoggingParameters(bool enable_logging, StreamWriter logfile,
        bool enable_MFG_logging, StreamWriter logfileMFG)
    {
        // The debug flag and writer go to every DebugPrintWithLogging call in this class; the
        // manufacturing writer is used only when its flag is set.
        m_programmaticEnableOfDebugLog = enable_logging;
        m_enableMFGLogging = enable_MFG_logging;
        m_logFile = logfile;
        m_logFileMFG = logfileMFG;

    }

    private void DoSpontaneousResponses(string s)
    {
        // Locked because ResponseHandlerThread dequeues from the same queue on another thread.
        Monitor.Enter(m_spontaneousResponses);
        m_spontaneousResponses.Enqueue(s);
        Monitor.Exit(m_spontaneousResponses);
    }

    /// <summary>
    /// Handles one queued line per pass: "Lens Disconnected" raises -3, "Lens Connected" raises -2,
    /// and every line then raises -6 with its text; handlers run on this background thread, not the
    /// UI thread.
    /// </summary>
    private void ResponseHandlerThread(object s)
    {
        if (!m_shuttingDown)
        {
            //Grab the top line and wait until the wait-on-receive stops blocking...
            while (true)
            {
                if (m_commandInProgress)
                {
                    // Waits out any command in progress, polling every 10 ms, unless shutdown
                    // begins.
                    while (!m_shuttingDown)
                    {
                        Thread.Sleep(10);
                        if (!m_commandInProgress)
                        {
                            break;
                        }
                    }
                }
                Monitor.Enter(m_spontaneousResponses);
                string req = null;
                if (m_spontaneousResponses.Count > 0)
                {
                    req = (string)m_spontaneousResponses.Dequeue();
                }
                Monitor.Exit(m_spontaneousResponses);

                if (req != null)
                {
                    SerialPortEventHandler l;
                    if (req.Contains("Lens Disconnected"))
                    {
                        m_lensConnected = false;
                        if (!m_shuttingDown)
                        {
                            l = OnSerialEvent;
                            if (l != null)
                            {
                                l(-3, "");
                            }
                        }
                    }
                    if (req.Contains("Lens Connected"))
                    {
                        m_lensConnected = true;
                        if (!m_shuttingDown)
                        {
                            l = OnSerialEvent;
                            if (l != null)
                            {
                                l(-2, "");
                            }
                        }
                    }
                    if (!m_shuttingDown)
                    {
                        l = OnSerialEvent;
                        if (l != null)
                        {
                            l(-6, req);
                        }
                    }
                }
                else
                {
                    // An empty queue is polled again after 100 ms.
                    Thread.Sleep(100);
                }

                if (m_shuttingDown)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every 10 ms reopens the port while it should be open; open failures are swallowed and
    /// retried on the next pass until shutdown.
    /// </summary>
    private void SerialCheckerThread(object s)
    {

        do
        {
            try
            {
                if (m_portShouldBeOpen && !m_serialPort.IsOpen)
                {
                    Module1.DebugPrintWithLogging("Trying to re-open serial port", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    m_serialPort.Open();
                    if (m_serialPort.IsOpen)
                    {
                        Module1.DebugPrintWithLogging("Serial port re-opened", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    }
                }
                Thread.Sleep(10);
            }
            catch (Exception ex)
            {
            }
        } while (!m_shuttingDown);
    }

    /// <summary>
    /// Depth-first walk of a routed device chain: route to depth, read and log the device's info,
    /// then ask qp which port it was reached on and recurse through each of ports 0–4 that accepts
    /// rt; depth stops below 10, and port_num is used only in log text.
    /// </summary>
    private void ScanDeviceChain(int port_num, byte depth)
    {
        //Note: This function can take some time to run because WaitForResponse is a blocking function.  A
        //better strategy would be to rework it so that the responses were filled as they came in, instead
        //of having to block on every request, then do all of the recursive checking.
        s_controllerInfo si = new s_controllerInfo();
        string libraryName = null;
        byte i;

        Module1.DebugPrintWithLogging("(Scanning from port " + port_num + " at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);

        // The routing escape is sent before any query so devices without qp support can still be
        // reached at this depth.
        if (depth < 10) //is not a command, so it doesn't have to come last. we need this for stand alone devices that don't have qp support
        {
            SendCommandWithSingleLineResponse("\rrouteesc," + depth, 50);
        }

        GetBasicInfo(si);

        if (si.nodevice)
        {
            Module1.DebugPrintWithLogging("(No device found on port " + port_num + " at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            // With no device here, routing is stepped back one level before returning.
            if (depth > 0)
            {
                SendCommandWithSingleLineResponse("\rrouteesc," + (depth - 1), 50);
            }
            Module1.DebugPrintWithLogging("(Exiting ScanDeviceChain at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            return;
        }

        if (!si.nolibrary)
        {
            libraryName = SendCommandWithSingleLineResponse("\r\rlv 1", 2000);
        }


        Module1.DebugPrintWithLogging(depth + ":hw:" + si.hwrev, 2, m_logFile, m_programmaticEnableOfDebugLog);
        Module1.DebugPrintWithLogging(depth + ":sw:" + si.swrev, 2, m_logFile, m_programmaticEnableOfDebugLog);
        Module1.DebugPrintWithLogging(depth + ":sn:" + si.serialnum, 2, m_logFile, m_programmaticEnableOfDebugLog);
        Module1.DebugPrintWithLogging(depth + ":lb:" + si.nolibrary, 2, m_logFile, m_programmaticEnableOfDebugLog);
        Module1.DebugPrintWithLogging(depth + ":ln:" + libraryName, 2, m_logFile, m_programmaticEnableOfDebugLog);

        // From here depth is the child level, so depth - 1 is this device's own level in the rt
        // and routeesc commands.
        depth++;

        if (depth < 10)
        {
            SendCommand("\rex", 5000);
            WaitForResponse("In bootloader", 1000);
            SendCommand("\rrm 0,1", 0);
            WaitForResponse("OK", 50);
            string response = SendCommandWithSingleLineResponse("qp", 50);

            if (!response.StartsWith("ERR") && response != "")
            {
                // E.g. a qp reply of "2" tries ports 0, 1, 3 and 4; the reply is parsed again on
                // each pass.
                for (i = 0; i < 5; i++)
                {
                    if (Convert.ToInt32(response) != i)
                    {
                        if (!SendCommandWithSingleLineResponse("rt" + i + "," + (depth - 1), 50).StartsWith("ERR"))
                        {
                            Module1.DebugPrintWithLogging("(About to scan port " + i + " at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
                            ScanDeviceChain(i, depth);
                        }
                        else
                        {
                            Module1.DebugPrintWithLogging("(RT not supported at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
                        }
                    }
                    else
                    {
                        Module1.DebugPrintWithLogging("(Not scanning current port " + i + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
                    }
                }
                // Routing returns to this device's level after all child ports are scanned.
                SendCommandWithSingleLineResponse("\rrouteesc," + (depth - 1));
                Module1.DebugPrintWithLogging("(Exiting ScanDeviceChain at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            }
            else
            {
                Module1.DebugPrintWithLogging("(QP command not supported at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
                SendCommandWithSingleLineResponse("\rrouteesc," + (depth - 1), 50);
                Module1.DebugPrintWithLogging("(Exiting ScanDeviceChain at depth " + depth + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            }
        }
    }


    /// <summary>
    /// A "s:BEv" reply to vs means the device is already in its bootloader; otherwise ex is sent,
    /// up to 5 s is allowed for "In bootloader", and success is decided by a second vs query.
    /// </summary>
    private bool EnterBootloader()
    {
        string response;

        response = SendCommandWithSingleLineResponse("\rvs", 200);//this gets bumped by some prior buffer events I think not sure ,200 for speed necessary or not
        if (response.StartsWith("s:BEv"))
        {
            return true;
        }
        else
        {

            SendCommand("\rex", 0);
            WaitForResponse("In bootloader", 5000);
            SendCommand("\rrm 0,1", 0);
            WaitForResponse("OK", 50);
            SendCommand("\rvs", 0);
            WaitForResponse("s:", 1000);
            return InResponses("s:BEv");
        }
    }

    /// <summary>
    /// Removes only trailing CR and LF, e.g. "OK\r\n" becomes "OK".
    /// </summary>
    private string StripLineEnds(string s)
    {
        return (s.TrimEnd(new char[] { '\r', '\n' }));
    }

    /// <summary>
    /// Sets libraryrevision to the number after the first five characters of a vs reply starting
    /// "s:C2", "s:CB" or "s:B1", e.g. "s:C2v18" gives 18; any other reply gives -1.
    /// </summary>
    private void GetLibraryNumericalVersion(s_controllerInfo info)
    {
        SendCommand("\rtu0", 0);//make sure device says oK that it is absent....
        WaitForResponse("OK", 50);
        SendCommand("\rrm 0,1", 0); //flush this response too.
        WaitForResponse("OK", 50);
        WaitForResponse("DONE", 50); //Patch to 6.1a-This string is more of a barrier, whatever else it gets it will at least terminate blocking at 50 ms.

        string response = SendCommandWithSingleLineResponse("\rvs", 200);

        if (!(response.StartsWith("s:C2")) && (!response.StartsWith("s:CB")) && (!response.StartsWith("s:B1"))
            ) //catch the need to recompile the lens such that the identifier hasnt been tempered with.
        {
            info.libraryrevision = -1;
        }
        else
        {
            info.libraryrevision = Convert.ToInt32(response.Substring(5));
        }
    }


    /// <summary>
    /// Extracts the bracketed COM name, e.g. "USB Serial Port (COM3)" gives index2 = 5 and
    /// Substring(index1 + 1, 4) = "COM3"; a name without "(COM" is returned as is, and any
    /// exception, including a null name, gives "".
    /// </summary>
    private string GetPortNameFromDecoratedName(string pname)
    {
        string pname_actual;
        int index1;
        try //split handler
        {

            if (pname.Contains("(COM"))
            {
                index1 = pname.IndexOf("(COM");
                int index2 = pname.Substring(index1).IndexOf(")");
                pname_actual = pname.Substring(index1 + 1, index2 - 1);
            }
            else
            {
                pname_actual = pname;
            }


            return pname_actual;
        }
        catch (System.Exception ex)
        {
            return "";
        }
    }

    /// <summary>
    /// Cleanup is just the full shutdown of the threads and port.
    /// </summary>
    private void Cleanup()
    {
        ShutDown();
    }

    protected virtual void Dispose(bool disposing)
    {
        // The finally block disposes the port even when ShutDown throws, for example when
        // Initialize never created the response thread.
        if (disposing)
        {
            try
            {
                this.Cleanup();
            }
            finally
            {
                m_serialPort.Dispose();
            }
        }
    }

    /// <summary>
    /// Standard dispose pattern: managed cleanup runs through Dispose(true).
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
