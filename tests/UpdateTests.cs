/*
 * Opens the updates window from the main form's menu handler and checks what it shows, both when
 * the update server script answers and when it is stopped. The first test also saves the library
 * through a queued file dialog and reads the release notes window. It then uploads the library to
 * the COM3 device and checks the confirmation text, the device log, and the library name the main
 * form reads back. UpdateServer runs the server script with a command and the Logs folder in the
 * program's output.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class UpdateTests
    {
        private static CaldeBex.UpdateChecker OpenUpdates(CaldeBex.MainForm form)
        {
            Call(form, "checkForUpdatesToolStripMenuItem_Click", null, null);
            // The form keeps the window in a private field, which is read after the click handler
            // has opened it.
            return Get<CaldeBex.UpdateChecker>(form, "m_updateForm");
        }

        private static void UpdateServer(string command)
        {
            Controller.Script("stubs/update_server/update_server.sh", command + " \"" + Controller.Bin + "/Logs\"");
        }

        [Fact]
        public void UpdatesWindowComparesVersionsSavesAndUploadsTheLibraryAndShowsNotes()
        {
            string saved = Controller.Bin + "/saved.dramerex";
            // Deleted first, so the length check below reads a file that this test saved.
            File.Delete(saved);
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    var updates = OpenUpdates(form);
                    // The labels are read only once release notes is enabled, which this test
                    // takes as the point where the status is shown.
                    Assert.True(Ui.WaitFor(() => Find<Button>(updates, "cmdReleaseNotes").Enabled));
                    Assert.Equal("Current Application Version: 1.2.0.0", Find<Label>(updates, "lblCurrentAppVersion").Text);
                    Assert.Equal("A Newer Version of the Application is Available", Find<Label>(updates, "lblAppStatus").Text);
                    Assert.Equal("My Library Version: 20a", Find<Label>(updates, "lblMyLibVersion").Text);
                    Assert.Equal("Current Library Version: 21a", Find<Label>(updates, "lblCurrentLibVersion").Text);
                    Assert.Equal("A Newer Version of the Library is Available", Find<Label>(updates, "lblLibraryStatus").Text);
                    Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);

                    // Queued before the click, so the dialog timer types this path into the save
                    // dialog.
                    Dialogs.Files.Enqueue(saved);
                    Click(updates, "cmdSaveLibrary");
                    // The saved library is 1000 bytes, the same size the device log reports for
                    // the upload below.
                    Assert.Equal(1000, new FileInfo(saved).Length);

                    Click(updates, "cmdReleaseNotes");
                    var notes = Application.OpenForms.OfType<CaldeBex.ReleaseNotes>().Single();
                    string text = Find<RichTextBox>(notes, "rtbNotes").Text;
                    Assert.Contains("Release Notes", text);
                    Assert.DoesNotContain("mellaria450", text);
                    Close(notes);

                    Click(updates, "cmdUpdateDevice");
                    // The confirmation box is answered with its first button and recorded, and it
                    // must be the only message shown.
                    Assert.Equal(new[] { "Are you sure you want to upgrade from Canon EF-232 Library to Canon EF-232 Library." }, Dialogs.Messages);
                    // XMODEM sends 128-byte blocks, so 1000 bytes need 8 blocks: 7 blocks hold
                    // only 896 bytes, while 8 blocks hold 1024.
                    Assert.Contains("xmodem accepted 8 blocks (1000 bytes)", controller.Log);
                    Assert.Equal("Canon EF-232 Library 20a", Find<TextBox>(form, "txtLibraryName").Text);
                    Close(form);
                });
            }
        }

        [Fact]
        public void UpdatesWindowSaysWhenTheServerCannotBeReached()
        {
            // The server is stopped before the form opens and restarted in finally, so later tests
            // find it running even if an assertion fails.
            UpdateServer("stop");
            try
            {
                Ui.Run(() =>
                {
                    var form = Start(false, "-noautodetect");
                    var updates = OpenUpdates(form);
                    // The test waits on the library label and then reads the application label
                    // only once.
                    Assert.True(Ui.WaitFor(() => Find<Label>(updates, "lblLibraryStatus").Text == "There Was an Error While Fetching Library Status"));
                    Assert.Equal("There Was an Error While Fetching Application Status", Find<Label>(updates, "lblAppStatus").Text);
                    // Saving stays disabled when no library status could be fetched.
                    Assert.False(Find<Button>(updates, "cmdSaveLibrary").Enabled);
                    Close(updates);
                    Close(form);
                });
            }
            finally
            {
                UpdateServer("start");
            }
        }
    }
}
