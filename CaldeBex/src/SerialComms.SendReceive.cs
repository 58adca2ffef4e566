using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

partial class SerialComms
{
    private readonly StringBuilder m_partialLine = new StringBuilder();
    private Thread m_readerThread;

    public SerialComms()
    {
        m_serialPort = new SerialPort();
        m_returnedLines = new StringCollection();
        m_spontaneousResponses = new Queue();
        m_commandLock = new object();
        m_baseTimer = new Stopwatch();
        m_baseTimer.Start();
        m_responseString = "";
        m_receiveDone = true;

        // DataReceived is not raised under Mono, so a thread of our own polls the port and runs
        // the receive handler whenever bytes are waiting.
        m_readerThread = new Thread(ReaderThread);
        m_readerThread.Name = "Serial reader thread";
        m_readerThread.IsBackground = true;
        m_readerThread.Start();
    }

    /// <summary>
    /// Sends a command terminated by a carriage return and waits up to the timeout (plus
    /// g_TimeoutExtension) for the first reply line. The reply lines are left in m_returnedLines.
    /// </summary>
    public void SendCommand(string s, uint timeout)
    {
        lock (m_commandLock)
        {
            m_commandInProgress = true;
            m_returnedLines.Clear();
            m_responseString = "";
            m_receiveDone = false;
            timeout = timeout + Module1.g_TimeoutExtension;
            m_responseTime = (int)timeout;
            Module1.DebugPrintWithLogging("(Sending command:" + s.Replace("\r", "\\r") + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            try
            {
                m_serialPort.Write(s + "\r");
            }
            catch (Exception ex)
            {
                Module1.DebugPrintWithLogging("Error writing to serial port: " + ex.Message, 2, m_logFile, m_programmaticEnableOfDebugLog);
                m_commandInProgress = false;
                return;
            }
            Stopwatch timer = new Stopwatch();
            timer.Start();
            while (!m_receiveDone && timer.ElapsedMilliseconds < timeout)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            m_commandInProgress = false;
        }
    }

    /// <summary>
    /// Writes a command without waiting; any reply is left to the receive handler. With
    /// terminate set the command is ended with a carriage return.
    /// </summary>
    public void SendCommandWithNoResponse(string s, bool terminate)
    {
        lock (m_commandLock)
        {
            Module1.DebugPrintWithLogging("(Sending command with no response:" + s.Replace("\r", "\\r") + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
            try
            {
                m_serialPort.Write(terminate ? s + "\r" : s);
            }
            catch (Exception ex)
            {
                Module1.DebugPrintWithLogging("Error writing to serial port: " + ex.Message, 2, m_logFile, m_programmaticEnableOfDebugLog);
            }
        }
    }

    private void ReaderThread()
    {
        while (!m_shuttingDown)
        {
            bool waiting = false;
            try
            {
                waiting = m_serialPort.IsOpen && m_serialPort.BytesToRead > 0;
            }
            catch (Exception)
            {
            }
            if (waiting)
            {
                SerialPortDataReceived();
            }
            else
            {
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>
    /// The receive handler. In XMODEM mode every byte is the transfer's answer: it is kept in
    /// m_xmodemResponse and written to the history, printable bytes as text and the others as
    /// ":decimal:" (so CR is ":13:" and two CANs "24::24"). Otherwise bytes are gathered into
    /// lines; the lines the controller sends unasked are queued for the response thread, and the
    /// rest are kept as replies.
    /// </summary>
    private void SerialPortDataReceived()
    {
        m_inReceiveHandler = true;
        try
        {
            byte[] buffer = new byte[m_serialPort.BytesToRead];
            int count = m_serialPort.Read(buffer, 0, buffer.Length);
            for (int i = 0; i < count; i++)
            {
                byte b = buffer[i];
                if (m_inXModemReceiveMode)
                {
                    m_xmodemResponse = b;
                    StringBuilder history = m_xmodemHistory;
                    if (history != null)
                    {
                        history.Append((b >= 32 && b < 127) ? ((char)b).ToString() : ":" + b + ":");
                    }
                }
                else if (b == '\r' || b == '\n')
                {
                    if (m_partialLine.Length > 0)
                    {
                        string line = m_partialLine.ToString();
                        m_partialLine.Length = 0;
                        HandleReceivedLine(line);
                        // The reply to the start command is the last line before the transfer.
                        if (m_triggerXModemReceiveMode)
                        {
                            m_inXModemReceiveMode = true;
                        }
                    }
                }
                else
                {
                    m_partialLine.Append((char)b);
                }
            }
        }
        catch (Exception ex)
        {
            Module1.DebugPrintWithLogging("Error reading serial port: " + ex.Message, 2, m_logFile, m_programmaticEnableOfDebugLog);
        }
        finally
        {
            m_inReceiveHandler = false;
        }
    }

    private static readonly string[] s_spontaneousPatterns = { "Lens Connected", "Lens Disconnected", "@:", "%:", "&:", "#:", "$:", "ut:", "DONE:LA" };

    private void HandleReceivedLine(string line)
    {
        Module1.DebugPrintWithLogging("(Received:" + line + ")", 2, m_logFile, m_programmaticEnableOfDebugLog);
        foreach (string pattern in s_spontaneousPatterns)
        {
            if (line.Contains(pattern))
            {
                DoSpontaneousResponses(line);
                return;
            }
        }
        m_returnedLines.Add(line);
        // WaitForResponses joins the strings it waits for with "/".
        foreach (string wanted in m_responseString.Split('/'))
        {
            if (line.StartsWith(wanted))
            {
                m_receiveDone = true;
            }
        }
    }
}
