/*
 * Starts the main window through the shared helpers and checks two start-up behaviours. With the
 * COM3 device script running, it picks that port and writes both log files into the folder given
 * by the arguments. A collapsed section and a window position saved on exit come back on the next
 * start.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartFindsControllerAndWritesTheLogs()
        {
            string logs = Controller.Bin + "/StartLogs";
            // Logs from earlier runs are removed, so the file checks below can only pass on files
            // written by this run.
            if (Directory.Exists(logs))
            {
                Directory.Delete(logs, true);
            }
            using (new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false, "-logdir", logs, "-logfile", "mfg.txt", "-debugfile", "debug.txt");
                    Assert.Equal("DRAMEREX Device Interface - COM3, 115200 Baud", form.Text);
                    Close(form);
                });
            }
            // Checked only after the form is closed and the using block has stopped the device
            // script.
            Assert.True(File.Exists(logs + "/mfg.txt"));
            Assert.Contains("(Checking port COM3 at baud 115200)", File.ReadAllText(logs + "/debug.txt"));
        }

        [Fact]
        public void CollapsedSectionAndPositionAreRestored()
        {
            Ui.Run(() =>
            {
                var form = Start(false, "-noautodetect");
                int height = form.ClientSize.Height;
                int apertureTop = Find<GroupBox>(form, "grpFocus").Top;
                Click(form, "cmdToggleAperture");
                Assert.False(Find<GroupBox>(form, "grpAperture").Visible);
                Assert.True(Find<GroupBox>(form, "grpFocus").Top < apertureTop);
                form.Location = new Point(40, 50);
                Call(form, "exitToolStripMenuItem_Click", null, null);
                form.Dispose();

                // Passing true keeps the settings file written by the exit handler above, so this
                // start reads the collapsed state and location back.
                form = Start(true, "-noautodetect");
                Assert.False(Find<GroupBox>(form, "grpAperture").Visible);
                Assert.True(Find<GroupBox>(form, "grpFunctions").Visible);
                Assert.True(form.ClientSize.Height < height);
                Assert.Equal(new Point(40, 50), form.Location);
                Close(form);
            });
        }
    }
}
