/*
 * Opens secondary windows from the main form's menu handlers and checks them against the running
 * COM3 device script. The tests cover the controller test counters, the key and unit preferences
 * and their saving to settings, the large status view following the sliders, and the About box.
 * Windows that the form keeps in private fields are read by reflection. Modal windows are handled
 * through Dialogs.OnDialog, which the dialog timer calls while the modal loop runs.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class WindowTests
    {
        [Fact]
        public void TestViewShowsRisingCountsUntilStopped()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    Call(form, "testLensControllerToolStripMenuItem_Click", null, null);
                    var view = Get<CaldeBex.ControllerTestView>(form, "m_controllerTestView");
                    var total = Find<Label>(view, "lblTotal");
                    Click(view, "cmdStart");
                    // Both counters must move before stop is clicked: the total must reach 1000
                    // and the UART fail count must leave 0.
                    Assert.True(Ui.WaitFor(() => int.Parse(total.Text) >= 1000));
                    Assert.True(Ui.WaitFor(() => Find<Label>(view, "lblUart01Fails").Text != "0"));
                    Click(view, "cmdStop");
                    // The test waits for this line in the device log before it checks the
                    // counters.
                    Assert.True(controller.WaitForLog("rx tu0"));
                    // After a 300 ms settle, the total must stay the same over another 600 ms of
                    // pumping, which shows counting has stopped.
                    Ui.Pump(300);
                    string stopped = total.Text;
                    Ui.Pump(600);
                    Assert.Equal(stopped, total.Text);
                    Close(form);
                });
            }
        }

        [Fact]
        public void PreferencesChangeKeysAndUnitsAndAreKept()
        {
            string file = Controller.Bin + "/stops.txt";
            File.WriteAllLines(file, new[] { "$:64:28:960", "$:C8:4F:C1C", "$:DONE" });
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false, "-distance", file);
                    // Set before the click, because the preferences dialog is modal and the click
                    // handler returns only after this handler has pressed OK.
                    Dialogs.OnDialog = dialog =>
                    {
                        // The F5 key is sent to the fine focus-out field, and Imperial is chosen
                        // so distances show in feet.
                        Call(Find<TextBox>(dialog, "txtFocusOutFineString"), "OnKeyDown", new KeyEventArgs(Keys.F5));
                        Find<RadioButton>(dialog, "rdbImperial").Checked = true;
                        Click(dialog, "cmdOK");
                        return true;
                    };
                    Call(form, "preferencesToolStripMenuItem_Click", null, null);
                    Assert.Equal("Focus Distance (ft):", Find<Label>(form, "lblFocusDistance").Text);
                    // The device reports focus 2750; the slider follows, and the distance box
                    // shows 5.0 ft from the loaded distance file.
                    controller.Send("focus 2750");
                    Assert.True(Ui.WaitFor(() => Find<CustomControl.CustomTrackBar>(form, "trkFocus").Value == 2750));
                    Assert.Equal("5.0 ft", Find<TextBox>(form, "txtFocusDistance").Text);
                    // F5 on the form now steps focus out by 5, so 2750 becomes the 2755 sent to
                    // the device.
                    Key(form, Keys.F5);
                    Assert.True(controller.WaitForLog("focus 2755"));
                    Close(form);

                    // Restarting with the settings kept shows that the key and the units were
                    // saved.
                    form = Start(true, "-noautodetect");
                    Assert.Equal("F5", Get<string>(form, "m_focusOutFineString"));
                    Assert.False(Get<bool>(form, "m_metricUnits"));
                    Close(form);
                });
            }
        }

        [Fact]
        public void LargeStatusFollowsTheSliders()
        {
            using (new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    // Waits until the form has built its aperture labels, which are indexed below.
                    Assert.True(Ui.WaitFor(() => Get<Label[]>(form, "m_apertureLabels") != null));
                    Call(form, "showLargeStatusWindowToolStripMenuItem_Click", null, null);
                    var view = (CaldeBex.LargeStatusView)Get<Form>(form, "m_largeStatusView");
                    Assert.Equal("24mm", view.lblFocalLength.Text);
                    ClickSlider(Find<CustomControl.CustomTrackBar>(form, "trkAperture"), 9);
                    // The label for slider value 9 is at index 8, one below the value.
                    Assert.Equal("f/" + Get<Label[]>(form, "m_apertureLabels")[8].Text, view.lblAperture.Text);
                    Close(view);
                    Close(form);
                });
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndLogo()
        {
            Ui.Run(() =>
            {
                var form = Start(false, "-noautodetect");
                string version = null;
                bool logo = false;
                // The handler copies the values out and closes the box itself; the asserts run
                // once the click handler returns after the modal box closes.
                Dialogs.OnDialog = dialog =>
                {
                    version = Find<Label>(dialog, "lblVersion").Text;
                    logo = ((CaldeBex.AboutForm)dialog).pctMellariaEngineering.Image != null;
                    dialog.Close();
                    return true;
                };
                Call(form, "aboutToolStripMenuItem_Click", null, null);
                Assert.Equal("Version 1.1.8.0", version);
                Assert.True(logo);
                Close(form);
            });
        }
    }
}
