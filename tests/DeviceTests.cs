/*
 * Drives the main form against a simulated controller to check device discovery, firmware and
 * license uploads, baud configuration, chain scanning and command-file runs. Each test builds a
 * Controller, whose constructor arguments set the simulated revision, baud or lens. It then runs
 * the form inside Ui.Run, clicks buttons by control name, and reads back text boxes, the Dialogs
 * record and the controller's Log. Files the form opens are written under Controller.Bin by
 * MakeFile and queued in Dialogs.Files before the click that asks for one.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FindDeviceShowsTheControllerOrSaysNoneAnswered()
        {
            Ui.Run(() =>
            {
                // Declared outside the using block so the same form can be searched again after
                // the controller has been disposed.
                CaldeBex.MainForm form;
                using (new Controller())
                {
                    // The form is started with -noautodetect, and the test relies on the Find
                    // Device click to fill in the fields checked below.
                    form = Start(false, "-noautodetect");
                    Click(form, "cmdFindDevice");
                    Assert.Equal("COM3", Find<TextBox>(form, "txtPort").Text);
                    Assert.Equal("115200", Find<TextBox>(form, "txtBaudRate").Text);
                    Assert.Equal("5.1", Find<TextBox>(form, "txtHWRev").Text);
                    Assert.Equal("1.19", Find<TextBox>(form, "txtSWRev").Text);
                    Assert.Equal("11042", Find<TextBox>(form, "txtSerialNum").Text);
                    Assert.Equal("Canon EF-232 Library 20a", Find<TextBox>(form, "txtLibraryName").Text);
                }
                // The controller is gone by now, so the same search has to report that no device
                // answered.
                Click(form, "cmdFindDevice");
                Assert.Equal("No DRAMEREX Device Found", Find<TextBox>(form, "txtLibraryName").Text);
                Close(form);

                // The -p 7 switch names one port, and the expected message adds it in parentheses
                // as COM7.
                form = Start(false, "-p", "7");
                Assert.Equal("No DRAMEREX Device Found   ( On Port COM7 )", Find<TextBox>(form, "txtLibraryName").Text);
                Close(form);
            });
        }

        [Fact]
        public void ExtendedBaudSearchFindsAControllerAtAnUncommonRate()
        {
            // The simulated controller runs at 57600. The form's first search does not find it,
            // and Find Device reports that rate only after the extended search menu handler has
            // been called.
            using (new Controller("--baud 57600"))
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    Assert.StartsWith("No DRAMEREX Device Found", Find<TextBox>(form, "txtLibraryName").Text);
                    Call(form, "extendedBaudSearchToolStripMenuItem_Click", null, null);
                    Click(form, "cmdFindDevice");
                    Assert.Equal("57600", Find<TextBox>(form, "txtBaudRate").Text);
                    Close(form);
                });
            }
        }
    
        /// <summary>
        /// Writes size bytes whose values are i*7 cut to a byte, so the content varies and repeats
        /// every 256 bytes. For example, index 40 gives 280, which is stored as 24.
        /// </summary>
        private static string MakeFile(string name, int size)
        {
            string path = Controller.Bin + "/" + name;
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        [Fact]
        public void UpdateFirmwareUploadsTheChosenLibrary()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    // 1000 bytes fill 8 XMODEM blocks of 128 bytes, the last one only partly
                    // (7*128 is 896). That is the count the controller log must show.
                    Dialogs.Files.Enqueue(MakeFile("lib.dramerex", 1000));
                    Click(form, "cmdUpdateFirmware");
                    Assert.Empty(Dialogs.Messages);
                    Assert.Contains("xmodem accepted 8 blocks (1000 bytes)", controller.Log);
                    // A finished upload leaves the bar at 100, and the library name is read back
                    // from the controller afterwards.
                    Assert.Equal(100, Find<ProgressBar>(form, "pbarDownloadStatus").Value);
                    Assert.Equal("Canon EF-232 Library 20a", Find<TextBox>(form, "txtLibraryName").Text);
                    Close(form);
                });
            }
        }

        [Fact]
        public void UpdateFirmwareOnAnOlderPlatformRefusesAWrongSizeFile()
        {
            // With --revision 17 the controller reports library 17a, and the same 1000-byte file
            // is then refused before any transfer starts, so the log must contain no fupdate.
            using (var controller = new Controller("--revision 17"))
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    Assert.Equal("Canon EF-232 Library 17a", Find<TextBox>(form, "txtLibraryName").Text);
                    Dialogs.Files.Enqueue(MakeFile("lib.dramerex", 1000));
                    Click(form, "cmdUpdateFirmware");
                    Assert.Equal(new[] { "This does not appear to be a valid library update file. Firmware not updated." }, Dialogs.Messages);
                    Assert.DoesNotContain("fupdate", controller.Log);
                    Close(form);
                });
            }
        }

        [Fact]
        public void UpdateLicenseIsRefusedAndTheLensIsDetectedAgain()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    // A 128-byte file reaches the controller and is refused there. The form must
                    // report the failure, still identify the lens and leave the misc controls
                    // enabled.
                    Dialogs.Files.Enqueue(MakeFile("licence.bel", 128));
                    Click(form, "cmdUpdateLicense");
                    Assert.Equal(new[] { "This does not appear to be a valid license update file. License not updated." }, Dialogs.Messages);
                    Assert.Contains("licence refused", controller.Log);
                    Assert.Equal("Canon EF 24-105mm f/4 L IS USM", Find<TextBox>(form, "txtLensType").Text);
                    Assert.True(Find<GroupBox>(form, "grpMiscControls").Enabled);
                    Close(form);
                });
            }
        }

        [Fact]
        public void ConfigureDeviceChangesTheBaudAtBothEnds()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false);
                    // Acts as the user inside the modal configuration dialog by choosing the baud
                    // and pressing OK while that window is open.
                    Dialogs.OnDialog = dialog =>
                    {
                        Find<ComboBox>(dialog, "cmbBaudRate").SelectedItem = "19200";
                        Click(dialog, "cmdOK");
                        return true;
                    };
                    Call(form, "configureDeviceToolStripMenuItem_Click", null, null);
                    Assert.Empty(Dialogs.Messages);
                    // Both ends must show 19200: the controller's log and the form's baud box. The
                    // library name is then read again at the new rate.
                    Assert.Contains("baud 19200", controller.Log);
                    Assert.Equal("19200", Find<TextBox>(form, "txtBaudRate").Text);
                    Assert.Equal("Canon EF-232 Library 20a", Find<TextBox>(form, "txtLibraryName").Text);
                    Close(form);
                });
            }
        }

        [Fact]
        public void ScanAllDevicesWritesTheChainToTheDebugLog()
        {
            // The debug file lands in the Logs folder under Controller.Bin. Deleting it first
            // keeps text from an earlier run from passing the checks below.
            string log = Controller.Bin + "/Logs/scan.txt";
            File.Delete(log);
            using (new Controller())
            {
                Ui.Run(() =>
                {
                    var form = Start(false, "-debugfile", "scan.txt");
                    Click(form, "cmdScanAllDevices");
                    Assert.Equal("Canon EF-232 Library 20a", Find<TextBox>(form, "txtLibraryName").Text);
                    Close(form);
                });
            }
            // Read only after the using block, once the form is closed and the controller
            // disposed.
            string text = File.ReadAllText(log);
            // Entries carry the chain depth as a prefix, with 0 for the directly attached
            // controller, and the scan also has to note depth 1.
            Assert.Contains("0:hw:5.1", text);
            Assert.Contains("0:sn:11042", text);
            Assert.Contains("0:ln:Canon EF-232 Library 20a", text);
            Assert.Contains("(RT not supported at depth 1)", text);
        }

        [Fact]
        public void ComfileRunsEachLineAndWritesTheManufacturingLog()
        {
            // -ff runs before the platform is known, so it takes an older platform's image
            string library = MakeFile("lib.dramerex", 16512);
            // Each command-file line is one set of switches. Both lines target port 3 with the
            // same 16512-byte image, a size the revision 17 controller accepts (XModem error code
            // 0), whereas it refused 1000 bytes in the test above.
            string comfile = Controller.Bin + "/lines.txt";
            File.WriteAllLines(comfile, new[] { "-p 3 -ff " + library, "-p 3 -ff " + library });
            string log = Controller.Bin + "/Logs/mfg.txt";
            File.Delete(log);
            using (new Controller("--revision 17"))
            {
                Ui.Run(() =>
                {
                    var form = Start(false, "-comfile", comfile, "-logfile", "mfg.txt");
                    Assert.Empty(Dialogs.Messages);
                    // The command-file run opens a separate status window, and the test takes the
                    // single one that is open.
                    var status = Application.OpenForms.OfType<CaldeBex.MFGStatus>().Single();
                    var lines = Find<ListBox>(status, "lstStatus").Items.Cast<string>().ToArray();
                    // Four status lines are expected: the third is Testing... and the fourth is
                    // the summary with time, serial, port and XModem error code 0.
                    Assert.Equal(4, lines.Length);
                    Assert.Equal("Testing...", lines[2]);
                    Assert.StartsWith("Time: ", lines[3]);
                    Assert.Contains(",Serial #: 11042,Port:COM3,XModem Error Code: 0,", lines[3]);
                    Close(status);
                    Close(form);
                });
            }
            // Each of the two command lines adds one line to the manufacturing log.
            Assert.Equal(2, File.ReadAllLines(log).Length);
        }
    }
}
