/*
 * Checks the focus distance scale and the focus and aperture presets on the main form. Scales are
 * learned from the controller with the Learn Focus Scale button or read from a file given with
 * -distance, and the tests read the resulting labels through private fields with Get. Focus moves
 * sent from the simulated controller must update the distance text and the sliders. A second
 * Start(true) is expected to show the scale and presets stored during the first run. Collimation
 * is driven by repeated clicks on one button.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class FocusScaleTests
    {
        private static string[] ScaleTexts(Form form)
        {
            // m_distanceLabels can hold more entries than are in use. Only the first
            // m_numberOfDistanceLabels count, so Take drops the rest.
            var stops = Get<DRAMEREXDistanceLabel[]>(form, "m_distanceLabels");
            return stops.Take(Get<int>(form, "m_numberOfDistanceLabels")).Select(s => s.m_labelString.Text).ToArray();
        }

        [Fact]
        public void LearnedScaleNamesTheDistanceAndIsRestoredForTheLens()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    Click(form, "cmdDistanceStops");
                    // Learning is done when six labels exist and the gathering flag is cleared.
                    // Waiting on the count alone could read a scale that is still being filled.
                    Assert.True(Ui.WaitFor(() => Get<int>(form, "m_numberOfDistanceLabels") == 6 && !Get<bool>(form, "m_gatheringDistanceStops")));
                    Assert.Equal(new[] { "0.45", "0.70", "1.00", "1.50", "3.00", "10.00" }, ScaleTexts(form));
                    controller.Send("focus 2150");
                    Assert.True(Ui.WaitFor(() => Find<TextBox>(form, "txtFocusDistance").Text == "1.00 m"));
                    // 2375 lies between learned stops, and the expected 1.25 m falls between the
                    // 1.00 and 1.50 labels instead of matching either one.
                    controller.Send("focus 2375");
                    Assert.True(Ui.WaitFor(() => Find<TextBox>(form, "txtFocusDistance").Text == "1.25 m"));
                    Close(form);

                    // The new form is expected to show the scale learned above without learning it
                    // again.
                    form = Start(true);
                    Assert.Equal(new[] { "0.45", "0.70", "1.00", "1.50", "3.00", "10.00" }, ScaleTexts(form));
                    Close(form);
                });
            }
        }

        [Fact]
        public void LensWithoutAScaleSaysSo()
        {
            // The 18-55 lens reports no scale. The form has to show the message, restore the
            // button caption and keep zero labels.
            using (new Controller("--lens 18-55"))
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    Click(form, "cmdDistanceStops");
                    Assert.True(Dialogs.WaitForMessage("This lens does not report a focus scale."));
                    Assert.Equal("Learn Focus Scale", Find<Button>(form, "cmdDistanceStops").Text);
                    Assert.Equal(0, Get<int>(form, "m_numberOfDistanceLabels"));
                    Close(form);
                });
            }
        }

        [Fact]
        public void DistanceFileSuppliesTheStops()
        {
            string file = Controller.Bin + "/stops.txt";
            // The two stop entries before the DONE line give two labels, expected as 0.50 and
            // 2.00.
            File.WriteAllLines(file, new[] { "$:32:14:4E2", "$:C8:4F:A28", "$:DONE" });
            using (new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false, "-distance", file);
                    Assert.True(Ui.WaitFor(() => Get<int>(form, "m_numberOfDistanceLabels") == 2));
                    Assert.Equal(new[] { "0.50", "2.00" }, ScaleTexts(form));
                    Close(form);
                });
            }
        }

        [Fact]
        public void PresetsReturnFocusAndApertureToWhereTheyWereStored()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    controller.Send("focus 3000");
                    Assert.True(Ui.WaitFor(() => Find<CustomControl.CustomTrackBar>(form, "trkFocus").Value == 3000));
                    // The preset is stored at 3000, and focus then moves to 2000 so that going
                    // back has to send fa3000 to the controller.
                    Click(form, "cmdSetFocusPreset");
                    controller.Send("focus 2000");
                    Assert.True(Ui.WaitFor(() => Find<CustomControl.CustomTrackBar>(form, "trkFocus").Value == 2000));
                    Click(form, "cmdGoToFocusPreset");
                    Assert.True(controller.WaitForLog("rx fa3000"));
                    Assert.True(Get<Label>(form, "m_focusPresetTickMark").Visible);

                    // The aperture labels appear some time after start, so the slider is used only
                    // once they exist.
                    Assert.True(Ui.WaitFor(() => Get<Label[]>(form, "m_apertureLabels") != null));
                    ClickSlider(Find<CustomControl.CustomTrackBar>(form, "trkAperture"), 6);
                    Click(form, "cmdSetAperturePreset");
                    Key(form, Keys.Up);
                    Assert.True(controller.WaitForLog("iris 7"));
                    Click(form, "cmdGoToAperturePreset");
                    // The preset is set at 6, the Up key steps to 7, and going back must send ma6
                    // a second time: the first came from the slider click and the second from the
                    // preset.
                    Assert.True(Ui.WaitFor(() => controller.Log.Split('\n').Count(l => l == "rx ma6") == 2));
                    Close(form);

                    // Both presets must come back after the restart with Start(true).
                    form = Start(true);
                    Assert.Equal(3000, Get<int>(form, "m_focusPreset"));
                    Assert.Equal(6, Get<int>(form, "m_aperturePreset"));
                    Close(form);
                });
            }
        }

        [Fact]
        public void CollimationRunsToItsResultAndCancelReturnsToTheStart()
        {
            using (new Controller("--lens 50"))
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    // Index 1 is the 50mm STM entry, the one for which LensTests sees the
                    // collimation button enabled.
                    Find<ComboBox>(form, "cmbLenses").SelectedIndex = 1;
                    Click(form, "cmdCollimateLens");
                    // Two clicks reach step 2 of 4, and Cancel must then clear the instructions
                    // and restore the caption.
                    Click(form, "cmdCollimateLens");
                    Assert.StartsWith("Step 2 of 4", Find<Label>(form, "lblCollimationInstructions").Text);
                    Click(form, "cmdCancelCollimation");
                    Assert.Equal("", Find<Label>(form, "lblCollimationInstructions").Text);
                    Assert.Equal("Collimate Lens", Find<Button>(form, "cmdCollimateLens").Text);

                    // From the start, five clicks go past step 4 and end with the result message,
                    // after which the caption is restored.
                    for (int i = 0; i < 5; i++)
                    {
                        Click(form, "cmdCollimateLens");
                    }
                    Assert.True(Dialogs.WaitForMessage("The result is 0.00"));
                    Assert.Equal("Collimate Lens", Find<Button>(form, "cmdCollimateLens").Text);
                    Close(form);
                });
            }
        }
    }
}
