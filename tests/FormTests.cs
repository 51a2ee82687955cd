using System.Linq;
using System.Windows.Forms;
using ReprogramFlash_CS;
using Xunit;

public class FormTests : FormDriver
{
    [Fact]
    public void StartShowsBuildNumberAndTargets()
    {
        Assert.Equal("Reprogram Flash C# Edition - Build Number : " + typeof(Form1).Assembly.GetName().Version, form.Text);
        Assert.Equal(new object[] { "Microchip PIC18F26K22", "Microchip PIC18F24J10", "Microchip PIC18F24J10-EEPROM",
                                    "Microchip PIC18F67J60", "Atmel ATMega16 / ATMega161", "Microchip PIC16F873" },
                     Get<ComboBox>("ComboBox_target").Items.Cast<object>());
    }

    [Theory]
    // PIC18F26K22 with the three header lines: checksum at word 0x400, end at word 0x401.
    [InlineData(0, "9600\n\n9600\n000400:1234\n000401:0450\n000402:ABCD\n000420:0001\n", "0x000450", "0x1234")]
    // PIC16F873: end from words 3832 and 3833, checksum from 3834 and 3835, high byte first.
    [InlineData(5, "000004:0123\n000EF8:000E\n000EF9:0000\n000EFA:0012\n000EFB:0034\n", "0x000E00", "0x1234")]
    // ATmega16: fixed end 7679, checksum from word 7679.
    [InlineData(4, "000000:1111\n001DFF:BEEF\n", "0x001DFF", "0xBEEF")]
    // A blank line is skipped.
    [InlineData(0, "000400:1234\n\n000401:0450\n", "0x000450", "0x1234")]
    public void LoadShowsEndAndChecksum(int target, string rom, string end, string checksum)
    {
        Load(target, rom);
        Assert.Empty(messages);
        Assert.Equal(end, Get<TextBox>("textBox_programend").Text);
        Assert.Equal(checksum, Get<TextBox>("textBox_programsum").Text);
    }

    [Fact]
    public void LoadRefusesWithoutTargetAndBadFiles()
    {
        Click("ButtonLoad");
        Assert.Equal(new[] { "Select a Target System first" }, messages);
        Assert.Equal("", Get<TextBox>("textBox_fileselected").Text);

        Load(0, "000400:1234\n0004010450\n");
        // PIC18F24J10 ends at byte address 15360 at the most.
        Load(1, "000400:1234\n000401:3C01\n");
        Assert.Equal(new[] { "Select a Target System first", "Unrecognized File Input", "Unrecognized File Input" }, messages);
        Assert.Equal("", Get<TextBox>("textBox_programend").Text);

        // A header that is not a number and a word that is not hex reject the file too, and a
        // rejected file leaves nothing to program, even after a good one.
        Load(0, "000400:1234\n000401:0450\n");
        Load(0, "96OO\n\n9600\n000400:1234\n000401:0450\n");
        Load(0, "000400:12G4\n000401:0450\n");
        Click("ButtonProgram");
        Assert.Equal(new[] { "Unrecognized File Input", "Unrecognized File Input", "Load a Binary File" }, messages.Skip(3));
    }

    [Fact]
    public void DetailsShowsAndHidesTheLog()
    {
        Click("buttonDetails");
        Assert.Equal(new System.Drawing.Size(490, 510), form.Size);
        Assert.Equal("^", Get<Button>("buttonDetails").Text);
        Click("buttonDetails");
        Assert.Equal(new System.Drawing.Size(490, 180), form.Size);
        Assert.Equal("i", Get<Button>("buttonDetails").Text);
    }
}
