/*
 * Gives the tests one shared UI thread and the helpers they use to drive the program. Ui starts an
 * STA thread with its own message loop and a control that owns a handle; Run marshals each test
 * body onto that thread, and WaitFor keeps its loop pumping while it polls a condition. Dialogs
 * starts its timer on the same thread, so while a test waits, modal boxes are answered. Controller
 * starts and stops the COM3 device script around a test, and Program opens forms and reaches
 * private members by reflection. Parallel tests are turned off because all of them share these
 * statics, the thread and the files in the program folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs test bodies on one UI thread, as the program's forms run; waits pump its messages.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Invoke on this control runs code on the UI thread; it is set only after the thread has
        /// created its handle.
        /// </summary>
        private static Control s_marshal;

        static Ui()
        {
            // The thread may not touch this class's statics before this constructor ends.
            ManualResetEvent ready = new ManualResetEvent(false);
            // A local that is read only after ready fires, so the write on the thread is ordered
            // before the read here.
            Control marshal = null;
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                // Reading Handle creates the window handle on this thread, which Invoke needs.
                IntPtr handle = marshal.Handle;
                // The timer is created on this thread so its ticks run in this loop, and also in
                // any modal loop the program opens here.
                Dialogs.Start();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            // Background, so the endless Application.Run loop does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            s_marshal = marshal;
        }

        public static void Run(Action body)
        {
            Exception error = null;
            // Invoke blocks the calling thread until the body finishes; exceptions are caught
            // inside so they come back here instead of reaching the message loop.
            s_marshal.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }));
            if (error != null)
            {
                // Rethrows on the test's thread with the original stack trace, so the failing
                // assertion is reported where it happened.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // Pumps messages every 20 ms so timers, dialogs and UI updates can run, which only
            // works when called on the UI thread; with the default timeout, a condition that is
            // never met costs about ten seconds.
            while (!condition() && (timer.ElapsedMilliseconds < milliseconds))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked once more after the loop, so a condition met right at the timeout still
            // counts.
            return condition();
        }

        public static void Pump(int milliseconds)
        {
            WaitFor(() => false, milliseconds);
        }
    }

    /// <summary>
    /// Answers the modal dialogs the program opens, all through the run: message boxes are
    /// recorded and closed, file dialogs get the next queued path, and other dialogs go to
    /// OnDialog.
    /// </summary>
    static class Dialogs
    {
        /// <summary>
        /// Texts of the message boxes closed so far, in order; Reset clears it when a test starts
        /// the main window.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        public static readonly Queue<string> Files = new Queue<string>();
        /// <summary>
        /// Called for each other modal form; returning true clears it, so each handler answers one
        /// dialog.
        /// </summary>
        public static Func<Form, bool> OnDialog;
        private static System.Windows.Forms.Timer s_timer;

        public static void Start()
        {
            s_timer = new System.Windows.Forms.Timer();
            s_timer.Interval = 100;
            s_timer.Tick += Answer;
            s_timer.Start();
        }

        public static void Reset()
        {
            Messages.Clear();
            Files.Clear();
            OnDialog = null;
        }

        private static void Answer(object sender, EventArgs e)
        {
            // Copied to an array, because clicking a button closes forms and changes OpenForms
            // during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                // The message box and file dialog forms of the WinForms implementation have no
                // public type, so they are matched by type name and read through a private field.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    // The first button is clicked whatever the box offers, so a question gets its
                    // first answer.
                    form.Controls.OfType<Button>().First().PerformClick();
                }
                else if ((form.GetType().Name == "DialogForm") && (Files.Count > 0))
                {
                    // The path is typed into the editable combo box, and Open or Save is pressed
                    // to finish the dialog with it.
                    form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Files.Dequeue();
                    form.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                }
                else if (form.Modal && (OnDialog != null) && OnDialog(form))
                {
                    OnDialog = null;
                }
            }
        }

        public static bool WaitForMessage(string text, int milliseconds = 15000)
        {
            return Ui.WaitFor(() => Messages.Any(m => m.Contains(text)), milliseconds);
        }
    }

    /// <summary>
    /// The lens-controller stand-in on COM3 in the program's folder (stubs/serial.sh), driven
    /// through its control FIFO and read through its log.
    /// </summary>
    class Controller : IDisposable
    {
        /// <summary>
        /// The program's output folder, which holds the executable, its config, the COM3 files and
        /// the logs; the trailing slash is trimmed so paths join with '/'.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../.."));

        public Controller(string options = "")
        {
            // The old log is deleted first so that Log and WaitForLog see only this run's traffic.
            File.Delete(Bin + "/COM3.log");
            Shell("start", options);
        }

        public static void Shell(string command, string options = "")
        {
            Script("stubs/serial.sh", command + " \"" + Bin + "\" COM3 " + options);
        }

        // Runs one of the repository's scripts and waits for it.
        public static void Script(string script, string arguments)
        {
            // Waits for the script to exit, so start or stop has finished before the test goes on.
            Process.Start(new ProcessStartInfo("bash", "\"" + Root + "/" + script + "\" " + arguments) { UseShellExecute = false }).WaitForExit();
        }

        public void Send(string line)
        {
            // The file is opened and closed for each line, so every line is flushed to the control
            // FIFO at once.
            using (StreamWriter fifo = new StreamWriter(new FileStream(Bin + "/COM3.ctl", FileMode.Open, FileAccess.Write)))
            {
                fifo.Write(line + "\n");
            }
        }

        public string Log
        {
            // Returns empty until the script has created the log, so Contains checks fail until
            // then.
            get { return File.Exists(Bin + "/COM3.log") ? File.ReadAllText(Bin + "/COM3.log") : ""; }
        }

        public bool WaitForLog(string text, int milliseconds = 10000)
        {
            return Ui.WaitFor(() => Log.Contains(text), milliseconds);
        }

        public void Dispose()
        {
            // Stops the script; because tests create Controller in a using block, this also runs
            // when an assertion throws.
            Shell("stop");
        }
    }

    /// <summary>
    /// Reaches the program's private members the way its own code does.
    /// </summary>
    static class Program
    {
        public static T Get<T>(object target, string field)
        {
            // The lookup uses only the runtime type, so a private field declared in a base class
            // is not found.
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Takes the first method with this name and argument count; argument types are not
                // compared.
                return target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                    .First(m => (m.Name == method) && (m.GetParameters().Length == args.Length)).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so tests see the program's own exception; the
                // return after it is never reached.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches all nested controls; a name that is not found throws
            // IndexOutOfRangeException.
            return (T)form.Controls.Find(name, true)[0];
        }

        public static string SettingsFile
        {
            get { return Controller.Bin + "/CaldeBex.exe.config"; }
        }

        /// <summary>
        /// Starts the main window as Program.Main does, from default settings unless kept.
        /// </summary>
        public static CaldeBex.MainForm Start(bool keep_settings, params string[] args)
        {
            if (!keep_settings)
            {
                // With the config file deleted, the form starts from default settings.
                File.Delete(SettingsFile);
            }
            Dialogs.Reset();
            CaldeBex.MainForm form = new CaldeBex.MainForm(args);
            form.Show();
            // One pass of the message loop lets load-time events run before the test inspects the
            // form.
            Application.DoEvents();
            return form;
        }

        public static void Close(Form form)
        {
            form.Close();
            form.Dispose();
        }

        public static void Click(Control form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        public static void Key(Form form, Keys key)
        {
            // Calls the form's own OnKeyDown, so the form's key handling runs without focus or
            // real key messages.
            Call(form, "OnKeyDown", new KeyEventArgs(key));
        }

        // A left click on the slider at the pixel of the given value.
        public static void ClickSlider(CustomControl.CustomTrackBar slider, int value)
        {
            // Presses and releases at the thumb pixel for the value, halfway down the slider.
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, slider.GetPixelPositionFromValue(value), slider.Height / 2, 0);
            Call(slider, "OnMouseDown", click);
            Call(slider, "OnMouseUp", click);
        }
    }
}
