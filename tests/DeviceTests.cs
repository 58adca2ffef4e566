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
                CaldeBex.MainForm form;
                using (new Controller())
                {
                    form = Start(false, "-noautodetect");
                    Click(form, "cmdFindDevice");
                    Assert.Equal("COM3", Find<TextBox>(form, "txtPort").Text);
                    Assert.Equal("115200", Find<TextBox>(form, "txtBaudRate").Text);
                    Assert.Equal("5.1", Find<TextBox>(form, "txtHWRev").Text);
                    Assert.Equal("1.19", Find<TextBox>(form, "txtSWRev").Text);
                    Assert.Equal("11042", Find<TextBox>(form, "txtSerialNum").Text);
                    Assert.Equal("Canon EF-232 Library 20a", Find<TextBox>(form, "txtLibraryName").Text);
                }
                Click(form, "cmdFindDevice");
                Assert.Equal("No DRAMEREX Device Found", Find<TextBox>(form, "txtLibraryName").Text);
                Close(form);

                form = Start(false, "-p", "7");
                Assert.Equal("No DRAMEREX Device Found   ( On Port COM7 )", Find<TextBox>(form, "txtLibraryName").Text);
                Close(form);
            });
        }

        [Fact]
        public void ExtendedBaudSearchFindsAControllerAtAnUncommonRate()
        {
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
    }
}
