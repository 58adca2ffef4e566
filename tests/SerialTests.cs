/*
 * Exercises SerialComms directly against the simulated controller, with only a bare Form as owner.
 * Each port is initialized with its owner and found with DetectLensController before commands or
 * uploads are sent. One test keeps command replies apart from unasked messages and checks the
 * timeout once the controller is gone. The other drives DoLibraryUpdate through each way the
 * controller can end an XMODEM transfer and pins the return code for each.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SerialTests
    {
        [Fact]
        public void RepliesAreKeptApartFromWhatTheControllerSendsUnasked()
        {
            using (var controller = new Controller())
            {
                Ui.Run(() =>
                {
                    var owner = new Form();
                    var port = new SerialComms();
                    port.Initialize(owner);
                    // Detection returns the port and the baud joined by a colon.
                    Assert.Equal("COM3:115200", port.DetectLensController(new string[0], false, null));
                    Assert.Equal("OK", port.SendCommandWithSingleLineResponse("fa2000"));
                    Assert.Equal("fmin:1200 fmax:3700 current:2000", port.SendCommandWithSingleLineResponse("fp"));
                    // written once the wait has begun, so the reply cannot come before it
                    new Thread(() => { Thread.Sleep(200); port.SendCommandWithNoResponse("\rex", true); }).Start();
                    // Either listed text satisfies the wait. Afterwards no OK is pending, so the
                    // single wait times out and returns false.
                    Assert.True(port.WaitForResponses(new[] { "No library found", "In bootloader" }, 1000));
                    Assert.False(port.WaitForResponse("OK", 100));
                    controller.Dispose();
                    // With the controller disposed, the command gets an empty reply once its 300
                    // ms timeout has passed.
                    Assert.Equal("", port.SendCommandWithSingleLineResponse("vs", 300));
                    port.ShutDown();
                    owner.Dispose();
                });
            }
        }

        /// <summary>
        /// Initializes and detects so the returned port is ready for uploads. The detection result
        /// is not checked here.
        /// </summary>
        private static SerialComms Open(Form owner)
        {
            var port = new SerialComms();
            port.Initialize(owner);
            port.DetectLensController(new string[0], false, null);
            return port;
        }

        [Fact]
        public void XmodemUploadReportsHowTheControllerEndedIt()
        {
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            Ui.Run(() =>
            {
                var owner = new Form();
                var progress = new ProgressBar();
                using (var controller = new Controller())
                {
                    var port = Open(owner);
                    // 300 bytes fill 3 blocks of 128. With the same image, passing false as the
                    // last argument returns -5, and a null image returns -3.
                    Assert.Equal(0, port.DoLibraryUpdate(image, progress, true));
                    Assert.True(controller.WaitForLog("xmodem accepted 3 blocks (300 bytes)"));
                    Assert.Equal(-5, port.DoLibraryUpdate(image, progress, false));
                    Assert.Equal(-3, port.DoLibraryUpdate((byte[])null, progress, true));
                    // Each xmodem-fail command sets how the controller ends the next transfer, and
                    // each ending has its own code: err -17, error -38, overlap -37 and cancel
                    // -11.
                    controller.Send("xmodem-fail err");
                    Assert.Equal(-17, port.DoLibraryUpdate(image, progress, true));
                    controller.Send("xmodem-fail error");
                    Assert.Equal(-38, port.DoLibraryUpdate(image, progress, true));
                    controller.Send("xmodem-fail overlap");
                    Assert.Equal(-37, port.DoLibraryUpdate(image, progress, true));
                    controller.Send("xmodem-fail cancel");
                    Assert.Equal(-11, port.DoLibraryUpdate(image, progress, true));
                    // replies are read as lines again once the transfer has ended
                    Assert.Equal("11042", port.SendCommandWithSingleLineResponse("sn 1"));
                    // a controller that never asks for the first block ends the upload as timed out
                    controller.Send("xmodem-fail silent");
                    Assert.Equal(-30, port.DoLibraryUpdate(image, progress, true));
                    port.ShutDown();
                }
                // a controller that keeps refusing blocks ends the upload after its retries
                using (var controller = new Controller())
                {
                    var port = Open(owner);
                    controller.Send("xmodem-fail nak");
                    Assert.Equal(-4, port.DoLibraryUpdate(image, progress, true));
                    port.ShutDown();
                }
                owner.Dispose();
            });
        }
    }
}
