/*
 * Tests the main form's private decision rules and the helpers in Module1, mostly without a
 * controller. Private methods are reached by reflection. Detect wraps DetectLensType and its two
 * out arrays, and Call feeds raw report strings to SpontaneousResponseHandler to check slider,
 * GPIO and test-view updates. The Module1 tests pin down version comparison, field lookup in
 * version blocks, RTF tag removal and switch parsing with small literal inputs.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class RuleTests
    {
        private static string[] Detect(CaldeBex.MainForm form, string d1, string d2, double f1, double f2, string range, out bool[] collimation, out string[] parameters)
        {
            // Reflection writes out parameters back into the argument array. Slots 5 and 6
            // therefore hold empty placeholders before the call and the results after it.
            object[] args = { d1, d2, f1, f2, range, new bool[0], new string[0] };
            var names = (string[])form.GetType().GetMethod("DetectLensType", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
            collimation = (bool[])args[5];
            parameters = (string[])args[6];
            return names;
        }

        [Fact]
        public void LensListMatchesZoomApertureAndFocusSpan()
        {
            Ui.Run(() =>
            {
                // No controller exists in this test, so the rule is invoked directly on a form
                // started with -noautodetect.
                var form = Start(false, "-noautodetect");
                // a prime does not match inside zoom names, and f/1.8 leaves out f/1.4
                var names = Detect(form, "50", "50", 1.8, 1.8, "", out bool[] collimation, out string[] parameters);
                Assert.Equal(new[] { "Canon EF 50mm f/1.8 II", "Canon EF 50mm f/1.8 STM" }, names);
                // Only the STM entry carries collimation parameters, so its flag is true and the
                // II entry's parameter string is empty.
                Assert.Equal(new[] { false, true }, collimation);
                Assert.Equal(new[] { "", "c:1 pa:0.85 pb:0.12 pc:0.03" }, parameters);

                Assert.Equal(new[] { "Canon EF-S 18-55mm f/3.5-5.6 IS II" }, Detect(form, "18", "55", 3.5, 5.6, "", out collimation, out parameters));
                // A second aperture of 6.3 lies outside the listed 3.5-5.6 and matches nothing. A
                // single reading of 4.5, with 0 as the second value, lies inside that range and
                // matches.
                Assert.Empty(Detect(form, "18", "55", 3.5, 6.3, "", out collimation, out parameters));
                // one reading inside a listed range matches
                Assert.Single(Detect(form, "18", "55", 4.5, 0, "", out collimation, out parameters));

                // the focus span picks between lines within 10%
                Assert.Equal(new[] { "Canon EF 70-200mm f/2.8 L IS II USM" }, Detect(form, "70", "200", 2.8, 2.8, "fmin:2000 fmax:3600 current:2500", out collimation, out parameters));
                // A span of 0 to 3700 fits the L USM entry and 2000 to 3600 fits the IS II entry.
                // With no span, both 70-200 f/2.8 entries remain.
                Assert.Equal(new[] { "Canon EF 70-200mm f/2.8 L USM" }, Detect(form, "70", "200", 2.8, 2.8, "fmin:0 fmax:3700", out collimation, out parameters));
                Assert.Equal(2, Detect(form, "70", "200", 2.8, 2.8, "", out collimation, out parameters).Length);
                Close(form);
            });
        }

        [Fact]
        public void IrisIndexIsTheNearestStop()
        {
            Ui.Run(() =>
            {
                var form = Start(false, "-noautodetect");
                // The expected indexes rise by 8 per full stop (4.0 gives 40 and 5.6 gives 48) and
                // by 16 from 2.0 to 4.0. 0.5, below the table, gives 0, and 300, beyond it, gives
                // -1.
                Assert.Equal(40, Call(form, "GetIndexFromIris", 4.0));
                Assert.Equal(24, Call(form, "GetIndexFromIris", 2.0));
                Assert.Equal(48, Call(form, "GetIndexFromIris", 5.6));
                Assert.Equal(0, Call(form, "GetIndexFromIris", 0.5));
                Assert.Equal(-1, Call(form, "GetIndexFromIris", 300.0));
                Close(form);
            });
        }

        [Fact]
        public void ControllerReportsSetSlidersFlagsAndCounts()
        {
            Ui.Run(() =>
            {
                var form = Start(false, "-noautodetect");
                // The aperture maximum is set by hand because no controller supplies one here.
                Find<CustomControl.CustomTrackBar>(form, "trkAperture").Maximum = 20;
                // &:0A puts the aperture slider at 5 and clears the initialize flag. &:? then
                // resets the slider to 0 and sets the flag again.
                Call(form, "SpontaneousResponseHandler", "&:0A");
                Assert.Equal(5, Find<CustomControl.CustomTrackBar>(form, "trkAperture").Value);
                Assert.False(Get<bool>(form, "m_needToInitializeAperture"));
                Call(form, "SpontaneousResponseHandler", "&:?");
                Assert.Equal(0, Find<CustomControl.CustomTrackBar>(form, "trkAperture").Value);
                Assert.True(Get<bool>(form, "m_needToInitializeAperture"));

                // Hex 1A2 is 418 decimal. The report %:zz is not hex and leaves the slider where
                // it was.
                Call(form, "SpontaneousResponseHandler", "%:1A2");
                Assert.Equal(418, Find<CustomControl.CustomTrackBar>(form, "trkFocus").Value);
                Call(form, "SpontaneousResponseHandler", "%:zz");
                Assert.Equal(418, Find<CustomControl.CustomTrackBar>(form, "trkFocus").Value);

                // One #: report sets RA0 as an input reading high, RA1 low and the manual focus
                // label visible. #:08 then sets RA1 high and hides that label.
                Call(form, "SpontaneousResponseHandler", "#:25");
                Assert.True(Find<RadioButton>(form, "rdbRA0Input").Checked);
                Assert.Equal("High", Find<Label>(form, "lblRA0State").Text);
                Assert.True(Find<RadioButton>(form, "rdbRA1Low").Checked);
                Assert.Equal("Low", Find<Label>(form, "lblRA1State").Text);
                Assert.True(Find<Label>(form, "lblManualFocus").Visible);
                Call(form, "SpontaneousResponseHandler", "#:08");
                Assert.True(Find<RadioButton>(form, "rdbRA1High").Checked);
                Assert.False(Find<Label>(form, "lblManualFocus").Visible);

                // The test view must be open for ut: reports to reach it. Across the roll marker
                // the totals add up, so 65500 and 100 give 65600, and the fails label shows the
                // last report's 6.
                Call(form, "testLensControllerToolStripMenuItem_Click", null, null);
                var view = Get<CaldeBex.ControllerTestView>(form, "m_controllerTestView");
                Call(form, "SpontaneousResponseHandler", "ut:65500:3:4");
                Call(form, "SpontaneousResponseHandler", "ut:roll");
                Call(form, "SpontaneousResponseHandler", "ut:100:5:6");
                Assert.Equal("65600", Find<Label>(view, "lblTotal").Text);
                Assert.Equal("6", Find<Label>(view, "lblUart23Fails").Text);
                Close(form);
            });
        }

        [Fact]
        public void ApertureSpeedIsHeldToItsRange()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    // A speed above the range is sent as 10 and one below it as 1. The newline in
                    // the second wait stops the earlier speed 10 line from matching speed 1.
                    Call(form, "ActivateLibrarySpecificFeatures", 25);
                    Assert.True(controller.WaitForLog("speed 10"));
                    Call(form, "ActivateLibrarySpecificFeatures", -3);
                    Assert.True(controller.WaitForLog("speed 1\n"));
                    Close(form);
                });
            }
        }

        [Fact]
        public void VersionsCompareByNumberedParts()
        {
            Assert.True(Module1.CompareVersions("1.2.0.0", "1.1.8.0") > 0);
            Assert.True(Module1.CompareVersions("1.1.10", "1.1.9") > 0);
            Assert.True(Module1.CompareVersions("1.1", "1.1.0.1") < 0);
            Assert.Equal(0, Module1.CompareVersions("1.2", "1.2.0.0"));
            Assert.Throws<FormatException>(() => Module1.CompareVersions("1.x", "1.0"));
        }

        [Fact]
        public void VersionFileFieldsAreFoundByWholeNameWithoutCase()
        {
            string block = "Lib:{numericalversion=21;letterversion=a;filename=x.dramerex;downloadUrl=https://host/x;}";
            // Field names match without regard to case and only as whole names. version finds
            // neither numericalversion nor letterversion, name does not find filename, and a miss
            // returns an empty string. The downloadUrl value comes back with its colons and
            // slashes intact.
            Assert.Equal("21", Module1.GetFieldFromDictionary(block, "NumericalVersion"));
            Assert.Equal("https://host/x", Module1.GetFieldFromDictionary(block, "downloadurl"));
            Assert.Equal("", Module1.GetFieldFromDictionary(block, "version"));
            Assert.Equal("", Module1.GetFieldFromDictionary(block, "name"));
            // With 2, the removed span is the group naming a.bmp together with the group around
            // it. The x goes too, and only b remains.
            Assert.Equal("{\\rtf1 b}", Module1.DeleteRTFTag("{\\rtf1 {{\\NeXTGraphic a.bmp \\width9}x}b}", "a.bmp", 2));
        }

        [Fact]
        public void SwitchesTakeTheirValueOrNone()
        {
            string[] args = { "-p", "7", "-logfile", "-debugfile", "d.txt", "-b", "fast" };
            // -b is followed by fast, which is not a number, and -sb is absent, so both give -1.
            Assert.Equal(7, Module1.GetIntegerArg(args, "p"));
            Assert.Equal(-1, Module1.GetIntegerArg(args, "b"));
            Assert.Equal(-1, Module1.GetIntegerArg(args, "sb"));
            // -logfile is followed by another switch, so it has no value but still counts as
            // present. l does not match logfile, so names have to match whole.
            Assert.Equal("", Module1.GetStringArg(args, "logfile"));
            Assert.True(Module1.InArguments(args, "logfile"));
            Assert.False(Module1.InArguments(args, "l"));
            Assert.Equal("d.txt", Module1.GetStringArg(args, "debugfile"));
        }
    }
}
