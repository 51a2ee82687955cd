using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Program Flash, Force Boot and Exit Boot over a virtual serial cable that socat makes before
/// Form1 lists the ports, with the bootloader stand-in on its device end.
/// </summary>
public class SerialTests : FormDriver
{
    const string Port = "/dev/ttyUSB91", DeviceEnd = "/dev/bootloader91";
    readonly Process cable = Cable();
    readonly SerialPort device = new SerialPort(DeviceEnd);
    readonly StringWriter bootloaderLines = new StringWriter();

    static Process Cable()
    {
        Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + DeviceEnd);
        while (!File.Exists(Port) || !File.Exists(DeviceEnd)) Thread.Sleep(10);
        return socat;
    }

    public override void Dispose()
    {
        base.Dispose();
        cable.Kill();
        cable.WaitForExit();
        File.Delete(Port);
        File.Delete(DeviceEnd);
    }

    /// <summary>
    /// Chooses the port in Form1, opens the device end and runs the bootloader stand-in there,
    /// with these protocol arguments, until the cable is gone.
    /// </summary>
    void Connect(params string[] bootloader)
    {
        Get<ComboBox>("ComboBox_comport").SelectedItem = Port;
        device.Open();
        // Mono may report the cable's end as a timeout rather than as end of stream.
        new Thread(() => { try { Bootloader.Program.Serve(device, bootloader, bootloaderLines); } catch (System.TimeoutException) { } }) { IsBackground = true }.Start();
    }

    void Flash(int target, string rom, params string[] bootloader)
    {
        Load(target, rom);
        Connect(bootloader);
        Click("ButtonProgram");
        Pump(() => messages.Count > 0, 600);
        Assert.Equal(new[] { "Update Complete" }, messages);
        Assert.Equal(rom, bootloaderLines.ToString());
    }

    [Theory]
    // PIC18F26K22: words in two blocks.
    [InlineData(0, "2", "32", "000400:1234\n000401:0450\n000402:ABCD\n000420:0001\n")]
    // PIC18F67J60: a word at 0x8000, so three address bytes.
    [InlineData(3, "3", "32", "000400:1234\n000401:0000\n000402:0001\n008000:5678\n")]
    // ATmega16: 64-word frames from word 0.
    [InlineData(4, "2", "64", "000000:1111\n000040:2222\n001DFF:BEEF\n")]
    public void ProgramFlashWritesTheFileInFrames(int target, string addressBytes, string wordsPerFrame, string rom)
    {
        Flash(target, rom, addressBytes, wordsPerFrame);
    }

    [Fact]
    public void ProgramFlashWritesThePIC16F873FileWordByWord()
    {
        Flash(5, "000004:0123\n000100:3FFF\n000EF8:000E\n000EF9:0000\n000EFA:0012\n000EFB:0034\n", "word");
    }

    [Fact]
    public void ProgramFlashGivesUpWhenThePIC16F873DoesNotAnswer()
    {
        Load(5, "000004:0123\n000EF8:000E\n000EF9:0000\n");
        Get<ComboBox>("ComboBox_comport").SelectedItem = Port;
        device.Open();
        Click("ButtonProgram");
        Pump(() => messages.Count > 0, 120);
        Assert.Equal(new[] { "Error programming address 0x000004" }, messages);
    }

    [Fact]
    public void ProgramFlashCompletesWhenMoreBytesFollowTheLastReply()
    {
        Load(0, "000400:1234\n000401:0450\n");
        Get<ComboBox>("ComboBox_comport").SelectedItem = Port;
        device.Open();
        new Thread(() =>
        {
            byte[] frame = new byte[67];    // '>', two address bytes and 32 words
            for (int i = 0; i < frame.Length; i++) frame[i] = (byte)device.ReadByte();
            device.Write(new[] { (byte)frame.Skip(1).Sum(b => b) }, 0, 1);
            device.ReadByte();              // 'P'
            device.Write("p\n");
        }) { IsBackground = true }.Start();
        Click("ButtonProgram");
        Pump(() => messages.Count > 0);
        Assert.Equal(new[] { "Update Complete" }, messages);
    }

    [Fact]
    public void ProgramFlashRefusesAndSendsNothing()
    {
        device.Open();
        Click("ButtonProgram");
        Load(0, "000400:1234\n000401:0450\n");
        Click("ButtonProgram");
        Get<ComboBox>("ComboBox_comport").SelectedItem = Port;
        Load(0, "9600\nHELLO\n9600\n000400:1234\n000401:0450\n");
        Click("ButtonProgram");
        Assert.Equal(new[] { "Load a Binary File", "Select a COM port", "Startup Text output not yet supported" }, messages);
        Thread.Sleep(200);
        Assert.Equal(0, device.BytesToRead);
    }

    [Fact]
    public void ForceAndExitBootReachTheBootloader()
    {
        Connect("2", "32");
        Click("buttonForceBoot");
        Assert.Equal(new[] { "Please Load a Binary File first" }, messages);
        Load(0, "000400:1234\n000401:0450\n");
        Click("buttonForceBoot");
        Pump(() => bootloaderLines.ToString().Contains("force boot"));
        Click("buttonExitBoot");
        Pump(() => bootloaderLines.ToString().Contains("exit boot"));
        Assert.Equal("force boot\nexit boot\n", bootloaderLines.ToString());
        Assert.Single(messages);
    }
}
