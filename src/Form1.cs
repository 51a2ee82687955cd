/*
 * Loads a text ROM image into an array of 16-bit words and sends it over a serial port to a
 * bootloader on one of six microcontroller targets. ButtonLoad_Click parses the file into
 * memorymap and reads the end address and checksum out of words inside the image.
 * ButtonProgram_Click opens the port and arms a state machine that process_Serial then runs on the
 * UI thread. Bytes reach it from the DataReceived event, marshalled with BeginInvoke, and from the
 * 50 ms timer. Block targets send framed blocks and check a checksum byte and a 'p'
 * acknowledgement, while the PIC16F873 uses its own ASCII word-at-a-time exchange; both retry
 * through SERIAL_FLUSH. Per-target behaviour comes from parallel arrays indexed by TargetIndex.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using System.Deployment.Application;

namespace ReprogramFlash_CS
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Values of serial_state. PROGRAM_INIT is the state that every retry, every completion and
        /// every call made while not programming returns to.
        /// </summary>
        private const byte PROGRAM_INIT   = 0;
        private const byte VERIFY_CHECKSUM= 1;
        private const byte VERIFY_PROGRAM = 2;
        private const byte SERIAL_FLUSH   = 3;
        private const byte SEND_NEXT_DATA = 4;

        /// <summary>
        /// Indices into target_names and into every per-target table below. TargetIndex is the
        /// combo box's SelectedIndex, so all of these must follow the order of target_names. Only
        /// PIC16F873 is compared against directly.
        /// </summary>
        private static int    PIC18F26K22     = 0;
        private static int    PIC18F24J10     = 1;
        private static int    PIC18F24J10_EEPROM = 2;
        private static int    PIC18F67J60     = 3;
        private static int    ATMEGA16        = 4;
        private static int    PIC16F873       = 5;

        /// <summary>
        /// Empty until a port is picked in the combo box; the Program and boot handlers refuse to
        /// run while it is empty.
        /// </summary>
        private string  	SelectedComPort = "";
        /// <summary>
        /// -1 means no target is chosen yet. Every table lookup indexes with it, so the handlers
        /// check for a negative value first.
        /// </summary>
        private int       TargetIndex = -1;
        private String[]  target_names = {"Microchip PIC18F26K22",
                                          "Microchip PIC18F24J10",
                                          "Microchip PIC18F24J10-EEPROM",
                                          "Microchip PIC18F67J60",
                                          "Atmel ATMega16 / ATMega161",
                                          "Microchip PIC16F873"};

        /// <summary>
        /// Word count per target: memorymap is cleared over this many words on load, Insertrom
        /// drops records at or above it, the senders stop at it, and it is the progress bar
        /// maximum.
        /// </summary>
        private int[]  MEMSIZEARRAY    = {  32768,
                                             8192,
                                             8192,
                                             65536,
                                             8192,
                                             0xF00};
        /// <summary>
        /// Upper limit for the end address read from the image; a larger value makes
        /// ButtonLoad_Click reject the file.
        /// </summary>
        private uint[]  maxbyteaddress  = {  0xFFFF,
                                             15360,
                                             14336,
                                             130560,
                                             15360,
                                             7680};
        /// <summary>
        /// Used when the file has no baud-rate header lines; only the program rate is used to open
        /// the port.
        /// </summary>
        private int[]  default_startup_rate = {   9600,
                                                  9600,
                                                  9600,
                                                  38400,
                                                  9600,
                                                  9600};
        private int[]  default_program_rate = {   9600,
                                                  9600,
                                                  9600,
                                                  38400,
                                                  9600,
                                                  9600};
        /// <summary>
        /// All entries are empty. A non-empty startup text makes ButtonProgram_Click refuse to
        /// start.
        /// </summary>
        private String[]  default_startup_text = {  "",
                                                    "",
                                                    "",
                                                    "",
                                                    "",
                                                    ""};
        /// <summary>
        /// Fill values for even and odd memorymap indices before a file is read. SendProgramString
        /// treats 0xFFFF words as blank, so blocks the file never writes are skipped only while
        /// these stay 0xFFFF.
        /// </summary>
        private ushort[]  defaultlowint = { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };
        private ushort[]  defaulthighint= { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };

        /// <summary>
        /// First word address ever transmitted. Both senders raise program_address to this value,
        /// so lower words are never sent.
        /// </summary>
        private uint [] startwordaddress = {  0x400,
                                      0x400,
                                      0x400,
                                      0x400,
                                      0,
                                      4    };
        /// <summary>
        /// Word index of the image's checksum. For PIC16F873 the words at 3834 and 3835 hold its
        /// high and low bytes.
        /// </summary>
        private uint [] csum_address = {    0x400,
                                    0x400,
                                    0x400,
                                    0x400,
                                   7679,
                                   3834  };
        /// <summary>
        /// End address used when datalength_addrlo is 0xFFFFFFFF, meaning the image carries no
        /// length word; here that applies only to the ATMega16 entry.
        /// </summary>
        private uint [] fixed_last_address = {  0,
                                        0,
                                        0,
                                        0,
                                        7679,
                                        0    };
        /// <summary>
        /// Word indices of the low and high parts of the end address, with 0xFFFFFFFF meaning
        /// absent. For PIC16F873, index 3832 holds the high byte and 3833 the low byte.
        /// </summary>
        private uint [] datalength_addrlo = {     0x401,
                                          0x401,
                                          0x401,
                                          0x401,
                                    0xFFFFFFFF,
                                    3833   };
        private uint [] datalength_addrhi = { 0xFFFFFFFF,
                                      0xFFFFFFFF,
                                      0xFFFFFFFF,
                                      0x402,
                                      0xFFFFFFFF,
                                      3832  };
        /// <summary>
        /// Words per transmitted block. A frame is 1 + addrout_length + 2*block_length bytes, e.g.
        /// 1+2+64 = 67 for 32 words, or 1+2+128 = 131 for the ATMega16 entry.
        /// </summary>
        private ushort [] block_length = {     32,
                                       32,
                                       32,
                                       32,
                                       64,
                                       1     };
        /// <summary>
        /// Number of little-endian byte-address bytes sent after '&gt;'. A value of 3 lets
        /// PIC18F67J60 byte addresses above 0xFFFF fit in a frame.
        /// </summary>
        private ushort [] addrout_length = {  2,
                                      2,
                                      2,
                                      3,
                                      2,
                                      2     };
        /// <summary>
        /// Copy of MEMSIZEARRAY for the loaded target, used by Insertrom as its bound.
        /// </summary>
        private int     memsize = 0;
        /// <summary>
        /// Stays below 4 until a file loads successfully; the Program, Force Boot and Exit Boot
        /// handlers use that test to mean no valid file.
        /// </summary>
        private uint    last_address = 0;
        private ushort  programcsum = 0;
        private int     program_baudrate = 0;
        private int     startup_baudrate = 0;
        /// <summary>
        /// Gates DataReceived forwarding. It is cleared whenever the port is closed, so late events
        /// do not queue DoUpdate.
        /// </summary>
        private bool    receive_handler_open = false;

        /// <summary>
        /// Image indexed by word address; only the first memsize entries are filled on load.
        /// </summary>
        private ushort [] memorymap = new ushort[(1024*512)];
        /// <summary>
        /// Used only by process_Serial_PIC16F873. checksum_want is the expected reply, byte_index
        /// says which hex digit comes next, and sent_data says whether the pending reply answers a
        /// data word rather than the address command. These fields are static, so all Form1
        /// instances share them.
        /// </summary>
        static byte checksum_want = 0;
        static byte byte_index = 0;
        static bool sent_data = false;

        /// <summary>
        /// Word address of the current block or word. It advances only after a confirmed reply, so
        /// a retry resends the same data.
        /// </summary>
        private uint     program_address = 0;
        private ushort   program_data = 0;
        private string   startup_text = "";
        private bool     programming = false;
        /// <summary>
        /// 8-bit sum of the last frame, leaving out the leading '&gt;'; it is compared with the
        /// single reply byte.
        /// </summary>
        private byte     expectedchar = 0;
        /// <summary>
        /// Count of consecutive failures. Every good reply resets it to zero.
        /// </summary>
        private int      msg_fail_count = 0;
        private SerialPort sp = new SerialPort();

        /// <summary>
        /// Decremented once per call that carries no received byte, i.e. once per timer tick, so
        /// 100 ticks at 50 ms is about 5 s before a timeout.
        /// </summary>
        private int message_timeout = 0;
        private DateTime StartTime;

        /// <summary>
        /// 0 means the compact window and 1 the expanded window that shows the log.
        /// </summary>
        private int sizetoggle = 0;

        /// <summary>
        /// Current state constant. checksum_read collects the two hex digits of a PIC16F873 reply.
        /// </summary>
        private byte serial_state = 0;
        private ushort checksum_read = 0;

        /// <summary>
        /// Fills the port list, sorted by port number, and the target list, then hooks the serial
        /// events once for the life of the form.
        /// </summary>
        public Form1()
        {
            int idx;

            InitializeComponent();

            string[] ports = SerialPort.GetPortNames();
            System.Version version;
            version = GetRunningVersion();

            Text = "Reprogram Flash C# Edition - Build Number : " + version.ToString();

            // Counts the port names, the same value as ports.Length.
            idx = 0;
            foreach (string port in ports) {
                ++idx;
            }
            int [] portval = new int[idx];
            idx = 0;
            foreach (string port1 in ports) {
                try
                {
                    // Parses the number after the first three characters, e.g. "COM12" gives 12.
                    // The index idx++ is evaluated before Parse runs, so a name that fails to
                    // parse still advances idx and keeps key 0, which keeps both arrays aligned.
                    portval[idx++] = Int32.Parse(port1.Substring(3));
                } catch {}
            }
            // Example: names {"COM10","COM3"} with keys {10,3} become {"COM3","COM10"}, a numeric
            // order instead of string order.
            Array.Sort(portval, ports);  // synchronize corresponding arrays so they are sorted by port val

            foreach (string port1 in ports) {
                ComboBox_comport.Items.Add(port1);
            }

            idx = 0;
            // The order of these items sets SelectedIndex, which becomes TargetIndex, so it must
            // match the per-target tables.
            foreach (string target in target_names) {
                ComboBox_target.Items.Add(target);
            }
            sp.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
            sp.ErrorReceived += new SerialErrorReceivedEventHandler(sp_ErrorReceived);
        }

        /// <summary>
        /// Drains every byte already buffered, one at a time, into process_Serial as a received
        /// character. It runs only on the UI thread (from the timer or through BeginInvoke), so the
        /// state machine never runs on two threads at once.
        /// </summary>
        private void DoUpdate(object s, EventArgs e)
        {
            if (sp.IsOpen)
            {
                try
                {
                    if (sp.BytesToRead > 0)
                    {
                        byte[] buffer = new byte[10];
                        int nbytes = sp.BytesToRead;
                        // IsOpen is checked again for each byte because process_Serial can close
                        // the port part-way through, on completion or abort, and that ends the
                        // loop.
                        while (nbytes > 0 && sp.IsOpen)
                        {
                            // Uses the 500 ms ReadTimeout; a TimeoutException ends the drain
                            // without an error.
                            sp.Read(buffer, 0, 1);
                            nbytes--;
                            process_Serial(true, buffer[0]);
                        }

                    }
                }
                catch (TimeoutException) { }
            }
        }


        void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (receive_handler_open)
            {
                // SerialPort raises DataReceived on a worker thread, and BeginInvoke moves the
                // work to the UI thread because process_Serial updates controls.
                BeginInvoke(new EventHandler(DoUpdate));
            }
        }

        void sp_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Drops unread input after a line error. The damaged reply then ends in a timeout and
            // a retry.
            sp.DiscardInBuffer();
        }

        private void ComboBox_comport_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedComPort = ComboBox_comport.GetItemText(ComboBox_comport.SelectedItem);
        }
        private void ComboBox_target_SelectedIndexChanged(object sender, EventArgs e)
        {
            TargetIndex = ComboBox_target.SelectedIndex;
        }

        /// <summary>
        /// File format: an optional startup baud line of at most 6 characters, a startup text line,
        /// a program baud line, then records "AAAAAA:DDDD" with a hex word address and a hex word.
        /// When the first or third line is longer than 6 characters, defaults are used and lines
        /// jumps to 3, so that same line is handled as a record in the same pass.
        /// </summary>
        private void ButtonLoad_Click(object sender, EventArgs e)
        {
            if (TargetIndex < 0)
            {
                MessageBox.Show("Select a Target System first");
                return;
            }
            else                                // open selected file
            {
                if (openBinaryFileDialog.ShowDialog() == DialogResult.OK)
                {
                    textBox_fileselected.Text = openBinaryFileDialog.FileName;
                    // Clears memsize words to the defaults before reading, so words from an
                    // earlier image do not survive into the new one.
                    memsize = MEMSIZEARRAY[TargetIndex];
                    progressBar.Maximum = memsize;
                    for (int i = 0; i < memsize; i++)       // memset memorymap
                    {
                        if ((i & 1) == 0) { memorymap[i] = defaultlowint[TargetIndex]; }
                        else { memorymap[i] = defaulthighint[TargetIndex]; }
                    }
                    string line;

                    System.IO.StreamReader file = new System.IO.StreamReader(openBinaryFileDialog.FileName);
                    int lines = 0;
                    bool failure = false;
                    // Stops at the first failure; later lines are not read.
                    while ((line = file.ReadLine()) != null && !failure)
                    {
                        if (lines == 0)
                        {
                            // Example: "9600" has 4 characters and is parsed as a baud rate, while
                            // "000400:1234" has 11 and is treated as a record.
                            if (line.Length > 6) // no start up baud rate field
                            {
                                lines = 3;
                                startup_baudrate = default_startup_rate[TargetIndex];
                                startup_text = default_startup_text[TargetIndex];
                                program_baudrate = default_program_rate[TargetIndex];
                            }
                            else
                            {
                                // A non-numeric header line sets failure.
                                failure = !Int32.TryParse(line, out startup_baudrate);
                            }
                        }
                        else if (lines == 1)
                        {
                            // Whenever the header is present, the second line is taken verbatim as
                            // startup text.
                            startup_text = line;
                        } 
                        else if (lines == 2)
                        {
                            if (line.Length > 6)   // no program_baud_rate field
                            {
                                lines = 3;
                                program_baudrate = default_program_rate[TargetIndex];
                            }
                            else
                            {
                                failure = !Int32.TryParse(line, out program_baudrate);
                            }
                        }
                        if (lines > 2)
                        {
                            // Lines shorter than 7 characters go to Insertrom, which ignores
                            // anything under 11 characters, so short or blank lines are skipped.
                            // Longer lines must have ':' at index 6.
                            if (line.Length < 7 || line[6] == ':')
                            {
                                // A non-hex digit throws FormatException, which is treated as an
                                // unrecognized file.
                                try { Insertrom(line); } catch (FormatException) { failure = true; }
                            }
                            else
                            {
                                failure = true;
                            }
                        }
                        lines++;
                    }
                    file.Close();
                    if (!failure)
                    {
                        if (TargetIndex == PIC16F873)
                        {
                            // This target keeps one byte per word, high byte first. Example:
                            // memorymap[3832]=0x0E and [3833]=0x10 give 0x0E10 = 3600, which is
                            // within the 3831 limit. The checksum combines words 3834 and 3835 the
                            // same way.
                            last_address = (uint)(memorymap[datalength_addrhi[TargetIndex]]*256+memorymap[datalength_addrlo[TargetIndex]]); 
                            if (last_address > 3831) failure = true;
                            programcsum = (ushort)(memorymap[csum_address[TargetIndex]]*256+memorymap[csum_address[TargetIndex]+1]);
                        }
                        else
                        {
                            // Other targets use the low word plus, when present, the high word
                            // shifted left 16. Example for PIC18F67J60: [0x401]=0x2000 and
                            // [0x402]=0x0001 give 0x12000 = 73728, which is within 130560.
                            if (datalength_addrlo[TargetIndex] == 0xFFFFFFFF)
                            {
                                last_address = fixed_last_address[TargetIndex];
                            }
                            else
                            {
                                last_address = memorymap[datalength_addrlo[TargetIndex]];
                            }
                            if (datalength_addrhi[TargetIndex] != 0xFFFFFFFF)
                            {
                                last_address += ((uint)memorymap[datalength_addrhi[TargetIndex]]) << 16;
                            }
                            if (last_address > maxbyteaddress[TargetIndex])
                            {
                                failure = true;
                            }
                            // For the PIC18 entries this reads word 0x400, which is also the first
                            // word transmitted.
                            programcsum = memorymap[csum_address[TargetIndex]];
                        }
                    }
                    if (failure)
                    {
                        // Setting last_address to 0 is what makes the Program and boot buttons
                        // refuse. memorymap keeps whatever was read before the failure, and the
                        // text boxes keep their earlier values.
                        last_address = 0;
                        MessageBox.Show("Unrecognized File Input");
                        return;
                    }
                    // Shows the end address as six hex digits and the checksum as four.
                    textBox_programend.Text = String.Format("0x{0:X06}", last_address);
                    textBox_programsum.Text = String.Format("0x{0:X04}", programcsum);
                }
            }
        }

        /// <summary>
        /// Parses one "AAAAAA:DDDD" record into memorymap. It ignores lines under 11 characters, a
        /// missing colon, and addresses at or above memsize, and it reads nothing past the eleventh
        /// character. Example: "000401:0E10" stores 0x0E10 at word 0x401.
        /// </summary>
        private void Insertrom(string srec)
        {
            uint address = 0;
            ushort data = 0;

            if (srec.Length < 6 + 1 + 4) return;
            if (srec[6] != ':') return;
            address = UInt32.Parse(srec.Substring(0, 6), System.Globalization.NumberStyles.HexNumber);
            if (address >= memsize) return;
            data = UInt16.Parse(srec.Substring(6 + 1, 4), System.Globalization.NumberStyles.HexNumber);
            memorymap[address] = data;
        }
        /// <summary>
        /// Validates the inputs, opens the port at program_baudrate and arms the state machine.
        /// Nothing is sent here; the next timer tick calls process_Serial in PROGRAM_INIT, which
        /// sends the first frame.
        /// </summary>
        private void ButtonProgram_Click(object sender, EventArgs e)
        {
            if (last_address < 4)
            {
                MessageBox.Show("Load a Binary File");
                return;
            }
            if (SelectedComPort.Length <= 0)
            {
                MessageBox.Show("Select a COM port");
                return;
            }
            if (TargetIndex < 0)
            {
                MessageBox.Show("Select a Target System");
                return;
            }
            if (startup_text.Length > 0)
            {
                MessageBox.Show("Startup Text output not yet supported");
                return;
            }
            try
            {
                sp.PortName = SelectedComPort;
                sp.BaudRate = program_baudrate;
                sp.Handshake = Handshake.None;
                sp.ReadTimeout = 500;
                sp.WriteTimeout = 1500;
                sp.Open();
            }
            catch (Exception ex)
            {
                // If Open throws, the flags are cleared and the IsOpen test below skips arming.
                receive_handler_open = false;
                programming = false;
                MessageBox.Show(ex.Message);
            }
            if (sp.IsOpen)
            {
	            logbox.Text = "Begin Programming\n";
	            StartTime = DateTime.Now;
	            receive_handler_open = true;
	            program_address = 0;
	            programming = true;
	            // All state is set here on the UI thread. The timer does nothing until programming
	            // is true.
	            serial_state = PROGRAM_INIT;
	            msg_fail_count = 0;
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Events are detached before the port is closed so no DataReceived call can queue work
            // onto a closing form.
            receive_handler_open = false;
            sp.DataReceived -= new SerialDataReceivedEventHandler(sp_DataReceived);
            sp.ErrorReceived -= new SerialErrorReceivedEventHandler(sp_ErrorReceived);
            if (sp.IsOpen) sp.Close();
        }

        /// <summary>
        /// Discards pending data in both directions, then writes 100 zero bytes. A write error only
        /// shows a message, and the caller still counts the retry.
        /// </summary>
        private void Flush_Serial()
        {
            Byte[] SendBuffer = new byte[100];
            for (int i = 0; i < 100; i++)
            {
                SendBuffer[i] = 0;
            }
            sp.DiscardOutBuffer();
            sp.DiscardInBuffer();
            try
            {
                sp.Write(SendBuffer, 0, 100);
            }
            catch (Exception)
            {
                MessageBox.Show("Communication Write Error.\n", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void Show_Complete()
        {
            // Closes the port and clears programming first, so neither the timer nor DoUpdate
            // feeds the state machine any longer.
            receive_handler_open = false;
            if (sp.IsOpen) sp.Close();
            progressBar.Value = 0;
            programming = false;
            TimeSpan delta;
            DateTime now = DateTime.Now;
            delta = now.Subtract(StartTime);
            string strx;
            // Hours, minutes, seconds and hundredths; e.g. 65.234 s gives "00:01:05.23 Elapsed".
            strx = String.Format("{0:00}:{1:00}:{2:00}.{3:00} Elapsed\n", delta.Hours, delta.Minutes,
                            delta.Seconds, delta.Milliseconds / 10);
            logbox.Text = logbox.Text + strx;
            MessageBox.Show("Update Complete");
        }

        /// <summary>
        /// Builds and writes the next non-blank block frame: '&gt;', the byte address (word address
        /// × 2) in addrout_length little-endian bytes, then block_length words, each low byte
        /// first. Returns false when program_address reaches MEMSIZEARRAY, meaning nothing is left;
        /// otherwise sets expectedchar and returns true.
        /// </summary>
        private bool SendProgramString()
        {
            if (program_address < startwordaddress[TargetIndex])
            {
                program_address = startwordaddress[TargetIndex];
            }
            Byte[] SendBuffer = new byte[512];

            SendBuffer[0] = (byte)'>';

            bool nonblank = false;
            while (!nonblank && (program_address < MEMSIZEARRAY[TargetIndex]))
            {
                // Example: word 0x400 gives byte address 0x800, sent as 0x00, 0x08, plus a third
                // 0x00 on 3-byte targets.
                SendBuffer[1] = (byte)(((program_address * 2) & 0xFF));
                if (addrout_length[TargetIndex] >= 2)
                {
                    SendBuffer[2] = (byte)(((program_address * 2) & 0xFF00) >> 8);
                }
                if (addrout_length[TargetIndex] >= 3)
                {
                    SendBuffer[3] = (byte)(((program_address * 2) & 0xFF0000) >> 16);
                }                     int index = 0;
                for (int i = 0; i < block_length[TargetIndex]; i++)
                {
                    SendBuffer[addrout_length[TargetIndex] + 1 + index] = (byte)(memorymap[program_address + i] & 0xFF);
                    SendBuffer[addrout_length[TargetIndex] + 2 + index] = (byte)((memorymap[program_address + i] & 0xFF00) >> 8);
                    // A single word other than 0xFFFF marks the whole block to be sent; an
                    // all-blank block is skipped by advancing one block.
                    if (memorymap[program_address + i] != 0xFFFF)
                    {
                        nonblank = true;
                    }
                    index += 2;
                }
                if (!nonblank)
                {
                    program_address += block_length[TargetIndex];
                }
            }
            // The stopping point is MEMSIZEARRAY, not last_address, so blank skipping is what
            // keeps an empty tail from being sent.
            if (program_address >= MEMSIZEARRAY[TargetIndex]) return false;         // we're done - no more to send

                byte expected = 0;
	            // Adds bytes 1 through the end of the frame, wrapping mod 256, and leaves out '>'.
	            // For 32 words with a 2-byte address that is i = 1..66.
	            for (int i = 1;i < block_length[TargetIndex]*2+addrout_length[TargetIndex]+1; i++)
	            {
		            expected += SendBuffer[i];
	            }
	            expectedchar = expected;
	            // Discarding input here drops leftover bytes, so the next byte read is the reply
	            // to this frame.
	            sp.DiscardOutBuffer();
	            sp.DiscardInBuffer();
	            try
	            {
		            sp.Write (SendBuffer, 0, block_length[TargetIndex] * 2 + addrout_length[TargetIndex]+1);
	            }
	            catch (Exception)
	            {
                    // A write error is only reported and the method still returns true. The
                    // machine then waits, times out and goes to SERIAL_FLUSH.
                    MessageBox.Show("Communication Write Error.\n", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	            }
	            logbox.Text = logbox.Text + (string.Format ("Sending Block at address 0x{0:X06}\n", program_address));
	
            return true;                // need to acknowledge
        }


        /// <summary>
        /// Writes each character as one byte, its low 8 bits. The PIC16F873 path sends
        /// five-character commands such as "a0004" through it.
        /// </summary>
        private void SendFormattedString(string instr)
        {
            Byte[] SendBuffer = new byte[512];

            for (int i = 0; i < instr.Length; i++)
            {
                SendBuffer[i] = (byte)(instr[i]);
            }

            sp.DiscardOutBuffer();
            sp.DiscardInBuffer();
                        try
            {
                sp.Write(SendBuffer, 0, instr.Length);
            }
            catch (Exception)
            {
                MessageBox.Show("Communication Write Error.\n", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            logbox.AppendText("Sending " + instr + "\r\n");
        }

        /// <summary>
        /// Example: 'B' gives 11 and '7' gives 7. Any non-hex character gives 0, so a garbled reply
        /// produces a checksum mismatch rather than an exception.
        /// </summary>
        private byte HexChar2Dec(byte inchar)
        {
            if ((inchar >= '0') && (inchar <= '9'))
            {
                return (byte)(inchar - 48);
            }
            else if ((inchar >= 'a') && (inchar <= 'f'))
            {
                return (byte)(inchar - 'a' + 10);
            }
            else if ((inchar >= 'A') && (inchar <= 'F'))
            {
                return (byte)(inchar - 'A' + 10);
            }

            return (0);     // default to zero
        }

        /// <summary>
        /// ASCII exchange: "a" plus four hex digits sets the address, then "d" plus four hex digits
        /// sends each word, and the target answers each command with two hex digits of an 8-bit
        /// checksum. Words go out one after another from startwordaddress to MEMSIZEARRAY with no
        /// blank skipping. After a failure, SERIAL_FLUSH in process_Serial returns here to
        /// PROGRAM_INIT, which resends the address at the current program_address.
        /// </summary>
        private void process_Serial_PIC16F873(Boolean char_recvd, byte inchar)
        {
            string strx;

            switch (serial_state)
            {
                case PROGRAM_INIT:
                    if (program_address < startwordaddress[TargetIndex])
                    {
                        program_address = startwordaddress[TargetIndex];
                    }
                    program_data = 0;
                    strx = (string.Format("a{0:X04}", program_address));
                    SendFormattedString(strx);
                    // Sum of the address's high and low bytes, keeping the low 8 bits. Example:
                    // address 4 sends "a0004" and expects 0x04, i.e. the reply "04".
                    checksum_want = (byte)((program_address >> 8) + (program_address));
                    serial_state = VERIFY_CHECKSUM;
                    message_timeout = 100;
                    byte_index = 0;
                    sent_data = false;
                    break;
                case VERIFY_CHECKSUM:     // waiting for checksum
                    if (char_recvd)
                    {
                        if (byte_index == 0)
                        {
                            // The first digit is the high nibble; e.g. "6" then "1" gives 6*16+1 =
                            // 0x61.
                            checksum_read = (ushort)(HexChar2Dec(inchar) * 16);
                            byte_index = 1;
                        }
                        else
                        {
                            checksum_read += (HexChar2Dec(inchar));
                            if (checksum_read == checksum_want)
                            {
                                msg_fail_count = 0;
                                // Progress Bar
                                progressBar.Value = (int)program_address;
                                // When sent_data is false the reply answered the address command,
                                // so program_address stays put and that word is then sent as data.
                                if (sent_data)
                                {
                                    program_address += 1;
                                    if (program_address >= MEMSIZEARRAY[TargetIndex])
                                    {
                                        // Show_Complete clears programming, so the next
                                        // process_Serial call resets the state to PROGRAM_INIT
                                        // even though SEND_NEXT_DATA is set below.
                                        Show_Complete();
                                        serial_state = PROGRAM_INIT;
                                    }
                                }
                                serial_state = SEND_NEXT_DATA;
                            }
                            else
                            {
                                // SERIAL_FLUSH is handled by process_Serial's own switch, not by
                                // this method.
                                serial_state = SERIAL_FLUSH;
                            }
                        }
                    }
                    else if (message_timeout > 0)
                    {
                        message_timeout--;
                    }
                    else
                    {
                        logbox.Text = logbox.Text + ("---------------------- Checksum Reply Timeout\n");
                        serial_state = SERIAL_FLUSH;
                    }
                    break;
                case SEND_NEXT_DATA:  // data transmit
                    program_data = memorymap[program_address];
                    strx = string.Format("d{0:X04}", program_data);
                    SendFormattedString(strx);
                    // Uses the address after the word (program_address+1). Example: word 0x2834 at
                    // address 4 sends "d2834" and expects 5 plus the low byte of 0x28+0x2834,
                    // which is 0x5C, for a total of 0x61.
                    checksum_want = (byte)(((program_address+1) >> 8) + (program_address+1));
                    checksum_want += (byte)((program_data >> 8) + (program_data));
                    serial_state = VERIFY_CHECKSUM;
                    message_timeout = 100;
                    byte_index = 0;
                    sent_data = true;
                    break;
            }
        }
        /// <summary>
        /// Central state machine, called with char_recvd true for each received byte and false for
        /// each timer tick. For block targets, VERIFY_CHECKSUM waits for one byte equal to
        /// expectedchar and then sends 'P'. VERIFY_PROGRAM waits for 'p', then advances one block
        /// and sends the next. SERIAL_FLUSH flushes and retries the same block from PROGRAM_INIT.
        /// </summary>
        private void process_Serial(Boolean char_recvd, byte inchar)
        {
            if (!programming)
            {
                // Any call made while not programming resets the state, so a new run always starts
                // from PROGRAM_INIT.
                serial_state = PROGRAM_INIT;
                return;
            }
            // The PIC16F873 path is delegated in every state except SERIAL_FLUSH, so both
            // protocols share the retry count and the abort.
            if ((TargetIndex == PIC16F873) && (serial_state != SERIAL_FLUSH))
            {
                process_Serial_PIC16F873(char_recvd, inchar);
                return;
            }
            switch (serial_state)
            {
                case PROGRAM_INIT:
                    // In this state either a tick or any received byte triggers the send.
                    if (SendProgramString()) // verify contains data to send, else need to move on to verify program - need to do checksum
                    {
                        serial_state = VERIFY_CHECKSUM;
                        message_timeout = 100;      // timeout reading the reply
                    }
                    else
                    {
                        Show_Complete();
                        serial_state = PROGRAM_INIT;
                    }
                    break;
                case VERIFY_CHECKSUM:     // waiting for checksum
                    if (char_recvd) 
                    {
                        // Any other byte flushes at once; the machine does not wait for more
                        // bytes.
                        if (inchar == expectedchar)
                        {
                            msg_fail_count = 0;
                            logbox.Text = logbox.Text + (".");
                            byte[] SendBuffer = new byte[2];
                            sp.DiscardOutBuffer();
                            sp.DiscardInBuffer();
                            try
                            {
                                SendBuffer[0] = (byte)'P';
                                sp.Write(SendBuffer, 0, 1);
                            }
                            catch (Exception)
                            {
                                logbox.Text = logbox.Text + (string.Format("---------------------- Comm Write Error 'P'\n"));
                                MessageBox.Show("Communication Write Error.\n", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                serial_state = SERIAL_FLUSH;
                            }
                            if (serial_state != SERIAL_FLUSH)
                            {
                                serial_state = VERIFY_PROGRAM;               // next verify that the response is 'P'
                                message_timeout = 100;
                            }
                        }
                        else
                        {
                            logbox.Text = logbox.Text + (string.Format("---------------------- Invalid checksum : Expected {0:X02}, Received {1:X02}\n", expectedchar, inchar));
                            serial_state = SERIAL_FLUSH;
                        }
                    }
                    else
                    {
                        if (message_timeout > 0)
                        {
                            message_timeout--;
                        }
                        else
                        {
                            logbox.Text = logbox.Text + ("---------------------- Checksum Reply Timeout\n");
                            serial_state = SERIAL_FLUSH;
                        }
                    }
                    break;
                case VERIFY_PROGRAM:  // waiting for response from the version to program next block
                    if (char_recvd)
                    {
                        if (inchar == 'p')
                        {
                            msg_fail_count = 0;
                            logbox.Text += "Reply Received\n";
                            progressBar.Value = (int)program_address;
                            // program_address advances only after 'p'. The progress bar shows the
                            // start of the block just confirmed.
                            program_address += block_length[TargetIndex];
                            if (SendProgramString())
                            {
                                serial_state = VERIFY_CHECKSUM;
                                message_timeout = 100;
                            }
                            else
                            {
                                Show_Complete();
                                serial_state = PROGRAM_INIT;
                            }
                        }
                        else
                        {
                            logbox.Text = logbox.Text + ("---------------------- Invalid reply to program command\n");
                            serial_state = SERIAL_FLUSH;
                        }
                    }
                    else
                    {
                        if (message_timeout > 0)
                        {
                            message_timeout--;
                        }
                        else
                        {
                            logbox.Text = logbox.Text + ("---------------------- Confirm Program Reply Timeout\n");
                            serial_state = SERIAL_FLUSH;
                        }

                    }
                    break;
                case SERIAL_FLUSH:
                    Flush_Serial();
                    msg_fail_count++;
                    // Every flush adds one and every good reply resets the count, so the eleventh
                    // consecutive failure aborts. Abort leaves serial_state at SERIAL_FLUSH, and
                    // the next call resets it because programming is false.
                    if (msg_fail_count > 10)
                    {
                        receive_handler_open = false;
                        if (sp.IsOpen)
                            sp.Close();
                        programming = false;
                        MessageBox.Show(string.Format("Error programming address 0x{0:X06}", program_address));
                    }
                    else
                    {
                        serial_state = PROGRAM_INIT;
                    }
                    break;
            }
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The first tick runs at the designer's interval; every later tick uses 50 ms, which
            // the 100-tick timeouts are based on.
            timer1.Interval = 50;
            if (programming && (sp.IsOpen))
            {
                DoUpdate(sender, e);    // Mono's SerialPort never raises DataReceived: read replies here
                process_Serial(false, 0);
            }                

        }

        /// <summary>
        /// Switches between a compact height that hides the log box, which starts at y=175, and a
        /// taller height that shows it. ActiveForm is whichever form currently has focus.
        /// </summary>
        private void buttonDetails_Click(object sender, EventArgs e)
        {
            if (sizetoggle == 0)
            {
                sizetoggle = 1;
                buttonDetails.Text = "^";
                ActiveForm.Size = new System.Drawing.Size(490, 510);
            }
            else
            {
                sizetoggle = 0;
                buttonDetails.Text = "i";
                ActiveForm.Size = new System.Drawing.Size(490, 180);
            }
        }

        /// <summary>
        /// Returns the ClickOnce deployment version when the application runs as a ClickOnce
        /// deployment; otherwise CurrentDeployment throws and the assembly version is used.
        /// </summary>
        private System.Version GetRunningVersion()
        {
            try
            {
                return System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
            }
            catch
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Sends the two bytes "&gt;R" at program_baudrate, then closes the port. It refuses while
        /// the port is open so it cannot mix with programming, and it needs a loaded file because
        /// only loading sets program_baudrate.
        /// </summary>
        private void buttonExitBoot_Click(object sender, EventArgs e)
        {
            if (sp.IsOpen)
            {
                MessageBox.Show("Cannot send Exit Boot while comm port is open - please wait for current operation to complete.");
                return;
            }
            if (last_address < 4)
            {
                MessageBox.Show("Please Load a Binary File first");
                return;
            }
            if (SelectedComPort.Length <= 0)
            {
                MessageBox.Show("Please Select a COM port first");
                return;
            }
            if (TargetIndex < 0)
            {
                MessageBox.Show("Please Select a Target System first");
                return;
            }
            try
            {
                sp.PortName = SelectedComPort;
                sp.BaudRate = program_baudrate;
                sp.Handshake = Handshake.None;
                sp.ReadTimeout = 500;
                sp.WriteTimeout = 1500;
                sp.Open();
            }
            catch (Exception ex)
            {
                receive_handler_open = false;
                programming = false;
                MessageBox.Show(ex.Message);
            }
            if (sp.IsOpen)
            {
	            logbox.Text += "Send Exit Boot\n";
                Byte[] SendBuffer = new byte[10];
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();
                try
                {
                    SendBuffer[0] = (byte)'>';
                    SendBuffer[1] = (byte)'R';
                    sp.Write(SendBuffer, 0, 2);
                    sp.Close();
                }
                catch (Exception)
                {
                    logbox.Text = logbox.Text + (string.Format("---------------------- Comm Write Error 'P'\n"));
                    MessageBox.Show("Communication Write Error.\n", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    sp.Close();
                }
            }
        }

        /// <summary>
        /// Works like buttonExitBoot_Click but sends the eight-byte bracketed ASCII command built
        /// below, then closes the port.
        /// </summary>
        private void buttonForceBoot_Click(object sender, EventArgs e)
        {
            if (sp.IsOpen)
            {
                MessageBox.Show("Cannot send force boot while comm port is open - please wait for current operation to complete.");
                return;
            }
            if (last_address < 4)
            {
                MessageBox.Show("Please Load a Binary File first");
                return;
            }
            if (SelectedComPort.Length <= 0)
            {
                MessageBox.Show("Please Select a COM port first");
                return;
            }
            if (TargetIndex < 0)
            {
                MessageBox.Show("Please Select a Target System first");
                return;
            }
            try
            {
                sp.PortName = SelectedComPort;
                sp.BaudRate = program_baudrate;
                sp.Handshake = Handshake.None;
                sp.ReadTimeout = 500;
                sp.WriteTimeout = 1500;
                sp.Open();
            }
            catch (Exception ex)
            {
                receive_handler_open = false;
                programming = false;
                MessageBox.Show(ex.Message);
            }
            if (sp.IsOpen)
            {
	            logbox.Text += "Send Force Boot\n";
                Byte[] SendBuffer = new byte[10];
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();
                try
                {
                    SendBuffer[0] = (byte)'[';
                    SendBuffer[1] = (byte)'B';
                    SendBuffer[2] = (byte)'O';
                    SendBuffer[3] = (byte)'O';
                    SendBuffer[4] = (byte)'T';
                    SendBuffer[5] = (byte)'3';
                    SendBuffer[6] = (byte)'4';
                    SendBuffer[7] = (byte)']';

                    sp.Write(SendBuffer, 0, 8);
                    sp.Close();
                }
                catch (Exception)
                {
                    logbox.Text = logbox.Text + (string.Format("---------------------- Comm Write Error 'P'\n"));
                    MessageBox.Show("Communication Write Error.\n", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    sp.Close();
                }
            }				

        }
    }
}
