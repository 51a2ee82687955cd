// Stand-in for the target's bootloader, the device at the far end of the serial cable. It speaks
// what Form1 sends and works out every reply from what it receives. Each stored word other than
// 0xFFFF prints as a .rom data line "AAAAAA:DDDD"; the boot commands print "force boot" and
// "exit boot".
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Bootloader
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port, then the address bytes and words per frame of the block protocol,
        /// or "word" for the PIC16F873's word protocol.
        /// </summary>
        public static void Main(string[] args)
        {
            SerialPort port = new SerialPort(args[0]);
            port.Open();
            Serve(port, args.Skip(1).ToArray(), Console.Out);
        }

        public static void Serve(SerialPort port, string[] protocol, TextWriter output)
        {
            bool word = protocol[0] == "word";
            int addressBytes = word ? 0 : int.Parse(protocol[0]);
            int words = word ? 0 : int.Parse(protocol[1]);
            int address = 0;
            string recent = "";
            while (true)
            {
                int c = port.ReadByte();
                if (c < 0) return;  // the cable is gone
                recent += (char)c;
                if (recent.Length > 8) recent = recent.Substring(1);
                if (recent == "[BOOT34]")
                {
                    output.WriteLine("force boot");
                }
                else if (c == '>')
                {
                    int first = port.ReadByte();
                    if (first == 'R' && !More(port))
                    {
                        output.WriteLine("exit boot");
                        continue;
                    }
                    if (word) continue;
                    byte[] frame = new byte[addressBytes + 2 * words];
                    frame[0] = (byte)first;
                    for (int i = 1; i < frame.Length; i++) frame[i] = (byte)port.ReadByte();
                    // The reply is the low 8 bits of the sum of the bytes after '>'.
                    byte sum = 0;
                    foreach (byte b in frame) sum += b;
                    port.Write(new[] { sum }, 0, 1);
                    // Only 'P' commits the frame; any other byte drops it.
                    if (port.ReadByte() != 'P') continue;
                    int at = 0;
                    for (int i = 0; i < addressBytes; i++) at |= frame[i] << (8 * i);
                    for (int i = 0; i < words; i++)
                    {
                        Store(output, at / 2 + i, frame[addressBytes + 2 * i] | frame[addressBytes + 2 * i + 1] << 8);
                    }
                    port.Write("p");
                }
                else if (word && (c == 'a' || c == 'd'))
                {
                    // "aXXXX" sets the word address; "dXXXX" stores a word there and moves on by
                    // one. The reply is two hex digits of the sum of the address bytes, plus the
                    // data bytes after a "d".
                    char[] digits = new char[4];
                    for (int i = 0; i < 4; i++) digits[i] = (char)port.ReadByte();
                    int value = Convert.ToInt32(new string(digits), 16);
                    int sum = 0;
                    if (c == 'a')
                    {
                        address = value;
                    }
                    else
                    {
                        Store(output, address++, value);
                        sum = (value >> 8) + value;
                    }
                    port.Write(string.Format("{0:X2}", (sum + (address >> 8) + address) & 0xFF));
                }
            }
        }

        /// <summary>
        /// Whether another byte follows within a short read timeout.
        /// </summary>
        static bool More(SerialPort port)
        {
            Thread.Sleep(200);
            return port.BytesToRead > 0;
        }

        static void Store(TextWriter output, int address, int data)
        {
            if (data != 0xFFFF) output.WriteLine("{0:X6}:{1:X4}", address, data);
        }
    }
}
