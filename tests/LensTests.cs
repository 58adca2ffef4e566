/*
 * Covers lens identification and live control on the main form against the simulated controller.
 * The tests attach and detach lenses, move the aperture and focus sliders by click and key, set
 * GPIO pins by radio button, and drop the controller in the middle of a session. Changes made on
 * the form are checked against the commands in controller.Log, and changes from the controller are
 * checked against the form. Replies arrive asynchronously, so checks mostly go through Ui.WaitFor
 * or WaitForLog.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class LensTests
    {
        [Fact]
        public void LensIsNamedFromTheListAndClearedWhenRemoved()
        {
            using (var controller = new Controller("--lens 50"))
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    var lenses = Find<ComboBox>(form, "cmbLenses");
                    // --lens 50 fits two catalog entries, so the choice list is shown and
                    // collimation stays disabled until the entry that supports it is chosen.
                    Assert.True(lenses.Visible);
                    Assert.Equal(new[] { "Canon EF 50mm f/1.8 II", "Canon EF 50mm f/1.8 STM" }, lenses.Items.Cast<string>());
                    Assert.False(Find<Button>(form, "cmdCollimateLens").Enabled);
                    lenses.SelectedIndex = 1;
                    Assert.True(Find<Button>(form, "cmdCollimateLens").Enabled);

                    // Attaching a lens that matches one entry hides the list and fills in the type
                    // and the zoom.
                    controller.Send("attach 24-105");
                    Assert.True(Ui.WaitFor(() => Find<TextBox>(form, "txtLensType").Text == "Canon EF 24-105mm f/4 L IS USM"));
                    Assert.False(lenses.Visible);
                    Assert.True(Ui.WaitFor(() => Find<TextBox>(form, "txtCurrentZoom").Text == "24mm"));

                    // After detach the type box shows no lens and the aperture group is disabled.
                    controller.Send("detach");
                    Assert.True(Ui.WaitFor(() => Find<TextBox>(form, "txtLensType").Text == "No Lens Detected"));
                    Assert.False(Find<GroupBox>(form, "grpAperture").Enabled);
                    Close(form);
                });
            }
        }

        [Fact]
        public void ApertureFollowsSliderKeysAndController()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    var slider = Find<CustomControl.CustomTrackBar>(form, "trkAperture");
                    Assert.True(Ui.WaitFor(() => Get<Label[]>(form, "m_apertureLabels") != null));
                    // For slider position n, labels[n-1] is the bold label: position 8 bolds
                    // labels[7], then 9 bolds labels[8] and clears labels[7].
                    var labels = Get<Label[]>(form, "m_apertureLabels");
                    Assert.Equal("4.0", labels[0].Text);

                    ClickSlider(slider, 8);
                    Assert.True(controller.WaitForLog("iris 8"));
                    Assert.True(labels[7].Font.Bold);
                    Key(form, Keys.Up);
                    Assert.True(controller.WaitForLog("iris 9"));
                    Assert.True(labels[8].Font.Bold);
                    Assert.False(labels[7].Font.Bold);

                    // With aperture control unchecked, the Down key must send nothing. After a 500
                    // ms pump the log still holds the single ma8 from the slider click and none
                    // from stepping down from 9.
                    Find<CheckBox>(form, "chkAllowAperture").Checked = false;
                    Key(form, Keys.Down);
                    Ui.Pump(500);
                    Assert.Single(controller.Log.Split('\n'), line => line == "rx ma8");
                    Close(form);
                });
            }
        }

        [Fact]
        public void FocusFollowsSliderAndKeys()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    var slider = Find<CustomControl.CustomTrackBar>(form, "trkFocus");
                    // The range matches the fmin 1200 and fmax 3700 that the controller reports
                    // for fp in SerialTests.
                    Assert.Equal(1200, slider.Minimum);
                    Assert.Equal(3700, slider.Maximum);

                    ClickSlider(slider, 2150);
                    Assert.True(controller.WaitForLog("focus " + slider.Value));
                    int value = slider.Value;
                    // Right moves focus by 5 and Shift+Left by 50. Starting from v, the two keys
                    // give v+5 and then v+5-50, which is the v-45 awaited.
                    Key(form, Keys.Right);
                    Assert.True(controller.WaitForLog("focus " + (value + 5)));
                    Key(form, Keys.Left | Keys.Shift);
                    Assert.True(controller.WaitForLog("focus " + (value - 45)));

                    // A position report from the controller has to move the slider as well.
                    controller.Send("focus 3000");
                    Assert.True(Ui.WaitFor(() => slider.Value == 3000));
                    Close(form);
                });
            }
        }

        [Fact]
        public void GpioButtonsSetThePinsAndFlagsShowTheirState()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    Find<RadioButton>(form, "rdbRA0High").Checked = true;
                    // The pin command is checked straight after the radio change, while the state
                    // label is awaited because it follows the controller's report.
                    Assert.Contains("gpio 0 1", controller.Log);
                    Assert.True(Ui.WaitFor(() => Find<Label>(form, "lblRA0State").Text == "High"));
                    Find<RadioButton>(form, "rdbRA0Low").Checked = true;
                    Assert.Contains("gpio 0 0", controller.Log);
                    Assert.True(Ui.WaitFor(() => Find<Label>(form, "lblRA0State").Text == "Low"));
                    Find<RadioButton>(form, "rdbRA0Input").Checked = true;
                    Assert.Contains("gpio 0 2", controller.Log);

                    // Unasked reports from the controller update the input state and the manual
                    // focus label.
                    controller.Send("input 1 high");
                    Assert.True(Ui.WaitFor(() => Find<Label>(form, "lblRA1State").Text == "High"));
                    controller.Send("mf on");
                    Assert.True(Ui.WaitFor(() => Find<Label>(form, "lblManualFocus").Visible));
                    Close(form);
                });
            }
        }

        [Fact]
        public void LostControllerIsReported()
        {
            // Not in a using block, because the test disposes it in the middle of the session. The
            // ls exchange is awaited so the session is live before the link drops, and the lost
            // message is given up to 15 seconds.
            var controller = new Controller();
            Ui.Run(() =>
            {
                var form = Start(false);
                Assert.True(controller.WaitForLog("rx ls"));
                controller.Dispose();
                Assert.True(Ui.WaitFor(() => Find<TextBox>(form, "txtLibraryName").Text == "Lost Communications with Device!", 15000));
                Close(form);
            });
        }
    }
}
