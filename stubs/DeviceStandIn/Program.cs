// Stand-in for the hardware device: one DSP loudspeaker device (a multi-channel amplifier or a beam
// column) as LandeBex finds it on TCP port 23. It keeps in memory what the program sends it
// (identity, preset meta and data blocks, FIR taps, network, standby, GPIO, auto power-on, firmware
// blocks) and answers the program's requests from that state. It has no audio path and no sensors,
// so its level messages report silence at room temperature.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public static class Program
    {
        const string Term = "+#\r\n";
        static readonly CultureInfo De = CultureInfo.CreateSpecificCulture("de-DE");
        static readonly object gate = new object();
        static readonly DateTime started = DateTime.Now;
        static string sheetsFile;

        // Identity: the handshake reply; 4, 7, 8 and 101 change it.
        static string type = "hd P12", name, version = "1.1.0";
        static int id = 1001, preset = 1;
        static bool locked, maintenance;
        // Shape of the device, from the data sheet of its type (the program's fallback sheet if none).
        static bool beam, dante;
        static int inputs = 1, outputs = 1, taps = 384;
        // Preset blocks of 256 bytes by "82|87;preset;index;factory"; FIR taps in the order they
        // come over the wire (last tap first) by "31|11;preset;channel;factory".
        static readonly Dictionary<string, byte[]> blocks = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, int[]> firs = new Dictionary<string, int[]>();
        // Network (addresses as hex text, as the program writes them), standby, GPIO, auto power-on.
        static bool dhcp = true;
        static string mac = "70B3D51F0000", ip, gateway = "00000000", mask = "FFFFFF00", dns = "00000000";
        static string standbyActive = "0", standbyMinutes = "0", standbyDb = "0", gpio = "0", autoPowerOn = "0";
        // Firmware: the microcontroller image (97, checked by 98) and the DSP parts (99, 100).
        static readonly byte[] ucImage = Enumerable.Repeat((byte)0xFF, 131072).ToArray();
        static readonly Dictionary<int, string> dspBlocks = new Dictionary<int, string>();
        static string dspNumBytes;

        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            string Option(string key, string otherwise) => options.TryGetValue(key, out var value) ? value : otherwise;

            type = Option("type", type);
            id = int.Parse(Option("id", id.ToString()));
            name = Option("name", type);
            version = Option("version", version);
            sheetsFile = Option("datasheets", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasheets", "datasheets.dsxml"));
            LoadShape();

            var listener = new TcpListener(IPAddress.Parse(Option("address", "0.0.0.0")), int.Parse(Option("port", "23")));
            listener.Start();
            Console.WriteLine("Device stand-in \"" + name + "\" (" + type + ", ID " + id + ", firmware " + version + ", "
                + (beam ? "beam" : "multi") + ", " + inputs + " in, " + outputs + " out) listening on " + listener.LocalEndpoint);
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                new Thread(() => Serve(socket)) { IsBackground = true }.Start();
            }
        }

        static void LoadShape()
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            XElement sheet = XDocument.Load(sheetsFile).Root.Elements("DataSheet").FirstOrDefault(e => (string)e.Element("DeviceType") == type);
            if (sheet == null)
            {
                Console.WriteLine("No data sheet for \"" + type + "\" in " + sheetsFile + ": the program will ask for the device infos.");
                beam = dante = false; inputs = outputs = 1; taps = 384;
                return;
            }
            beam = (string)sheet.Attribute(xsi + "type") == "BeamDataSheet";
            dante = (bool?)sheet.Element("Dante") ?? false;
            inputs = beam ? 1 : (int?)sheet.Element("NumberOfInputs") ?? 1;
            outputs = (int)sheet.Element("NumberOfOutputs");
            taps = (int)sheet.Element("NumberOfFIRFilterTaps");
        }

        /// <summary>
        /// One connection: frames end in "+#\r\n"; text that stays without one for 200 ms (a manual
        /// message) counts as a frame too. While the program has the LED timer on (5(1)1), level
        /// messages go out every 200 ms between frames.
        /// </summary>
        static void Serve(Socket socket)
        {
            socket.NoDelay = true;
            EndPoint remote = socket.RemoteEndPoint;
            Console.WriteLine("Connected: " + remote);
            bool levels = false;
            string text = "";
            byte[] buffer = new byte[8192];
            try
            {
                while (true)
                {
                    if (socket.Poll(200000, SelectMode.SelectRead))
                    {
                        int count = socket.Receive(buffer);
                        if (count == 0)
                            break;
                        text += Encoding.ASCII.GetString(buffer, 0, count);
                        int end;
                        while ((end = text.IndexOf(Term)) >= 0)
                        {
                            Handle(socket, text.Substring(0, end), ref levels);
                            text = text.Substring(end + Term.Length);
                        }
                    }
                    else if (text.Length > 0)
                    {
                        Handle(socket, text, ref levels);
                        text = "";
                    }
                    else if (levels)
                    {
                        Send(socket, Levels());
                    }
                }
            }
            catch (SocketException e)
            {
                Console.WriteLine(e.Message);
            }
            socket.Close();
            Console.WriteLine("Closed: " + remote);
        }

        static void Handle(Socket socket, string frame, ref bool levels)
        {
            Console.WriteLine("<- " + frame);
            string[] parts = frame.Trim().Split('(', ')');
            if (parts.Length < 3 || !int.TryParse(parts[0], out int number))
                return;
            string reply;
            try
            {
                lock (gate)
                    reply = Answer(number, parts[1].Split(';'), parts[2].TrimEnd(';').Split(';'), socket, ref levels);
            }
            catch (Exception e)
            {
                // A message it cannot read is printed and left unanswered.
                Console.WriteLine("Not understood: " + e.Message);
                return;
            }
            if (reply != null)
                Send(socket, reply);
        }

        static void Send(Socket socket, string message)
        {
            if (!message.StartsWith("102("))
                Console.WriteLine("-> " + message);
            socket.Send(Encoding.ASCII.GetBytes(message + Term));
        }

        /// <summary>
        /// The reply to one message "number(p;...)v;...", or null where the program reads none.
        /// Every message the program only sends is acknowledged as 6(number)index.
        /// </summary>
        static string Answer(int number, string[] p, string[] v, Socket socket, ref bool levels)
        {
            switch (number)
            {
                case 1:
                    return "2()" + type + ";" + id + ";" + version + ";" + preset + ";" + (locked ? 1 : 0) + ";" + (maintenance ? 1 : 0) + ";" + name;
                case 4:
                    type = v[0]; id = int.Parse(v[1]); version = v[2]; preset = int.Parse(v[3]);
                    locked = v[4] == "1"; maintenance = v[5] == "1"; name = v[6];
                    LoadShape();
                    break;
                case 5:
                    levels = p[0] == "1";
                    break;
                case 7:
                    name = v[0];
                    break;
                case 8:
                    maintenance = p[0] == "1";
                    break;
                case 50:
                    PutText(Block((beam ? "82;" : "87;") + preset + ";0;0"), 0, 41, v[0]);
                    break;
                case 81:
                    preset = int.Parse(p[0]);
                    break;
                case 82:
                case 87:
                    FromHex(v[0]).Take(256).ToArray().CopyTo(Block(number + ";" + p[0] + ";" + p[1] + ";" + (p.Length > 2 ? p[2] : "0")), 0);
                    return "6(" + number + ")" + p[1];
                case 83:
                case 85:
                    return (number + 1) + "(256)" + ToHex(Block((number == 83 ? "82;" : "87;") + p[0] + ";" + p[1] + ";0"));
                case 11:
                case 31:
                    string key = number + ";" + p[0] + ";" + p[1] + ";" + p[3];
                    if (!firs.TryGetValue(key, out int[] words))
                        firs[key] = words = new int[taps];
                    for (int k = 0, r = int.Parse(p[2]) * v.Length; k < v.Length && r + k < taps; k++)
                        words[r + k] = Word(v[k]);
                    return "6(" + number + ")" + p[2];
                case 70:
                case 72:
                    return (number + 1) + "(256)" + Sector((number == 70 ? "31;" : "11;") + p[0] + ";" + p[1] + ";0", int.Parse(p[2]));
                case 97:
                    // Block 0 starts an update, which writes into an erased image.
                    if (p[0] == "0")
                        for (int k = 0; k < ucImage.Length; k++)
                            ucImage[k] = 0xFF;
                    FromHex(v[0]).CopyTo(ucImage, int.Parse(p[0]) * 256);
                    return "6(97)" + p[0];
                case 98:
                    ushort crc = Crc16(ucImage);
                    Console.WriteLine("Microcontroller firmware of " + p[0] + " bytes: CRC " + crc + (crc.ToString() == p[1] ? " matches." : " does not match " + p[1] + "."));
                    return null;
                case 99:
                    dspNumBytes = string.Join(";", v);
                    dspBlocks.Clear();
                    return "6(99)0";
                case 100:
                    dspBlocks[int.Parse(p[0])] = v[0];
                    return "6(100)" + p[0];
                case 101:
                    version = v[0];
                    Console.WriteLine("DSP firmware " + version + ": " + dspNumBytes?.Split(';').Length + " sizes, " + dspBlocks.Count + " blocks.");
                    break;
                case 103:
                    standbyActive = p[0]; standbyMinutes = v[0]; standbyDb = v[1];
                    break;
                case 104:
                    return "105(" + standbyActive + ")" + standbyMinutes + ";" + standbyDb;
                case 108:
                    gpio = v[0];
                    break;
                case 109:
                    return "110(1)" + gpio;
                case 111:
                    dhcp = p[0] == "1"; mac = v[0]; ip = v[1]; gateway = v[2]; mask = v[3]; dns = v[4];
                    return null;
                case 211:
                    mac = v[0];
                    return null;
                case 212:
                    dhcp = p[0] == "1"; ip = v[0]; gateway = v[1]; mask = v[2]; dns = v[3];
                    return null;
                case 112:
                    string address = dhcp || ip == null ? ToHex(((IPEndPoint)socket.LocalEndPoint).Address.MapToIPv4().GetAddressBytes()) : ip;
                    return "113(" + (dhcp ? 1 : 0) + ")" + mac + ";" + address + ";" + gateway + ";" + mask + ";" + dns;
                case 114:
                    autoPowerOn = v[0];
                    break;
                case 115:
                    return "116(1)" + autoPowerOn;
                case 120:
                    return "121(1)" + PresetInfo(int.Parse(p[0]));
            }
            return "6(" + number + ")0";
        }

        static byte[] Block(string key)
        {
            if (!blocks.TryGetValue(key, out byte[] block))
                blocks[key] = block = new byte[256];
            return block;
        }

        /// <summary>
        /// Name, date and note of a preset as its first blocks hold them, in the program's preset
        /// structs (zero-terminated text): the name (41 bytes) opens the data block of a
        /// multi-channel device and the meta block of a beam; the change date (21, de-DE) and the
        /// note (41) follow it there and open the meta block of a multi-channel device.
        /// </summary>
        static string PresetInfo(int number)
        {
            byte[] meta = Block("82;" + number + ";0;0"), data = Block("87;" + number + ";0;0");
            string date = GetText(meta, beam ? 41 : 0, 21);
            if (!DateTime.TryParse(date, De, DateTimeStyles.None, out _))
                date = started.ToString(De);
            return GetText(beam ? meta : data, 0, 41) + ";" + date + ";" + GetText(meta, beam ? 62 : 21, 41);
        }

        static string GetText(byte[] block, int offset, int length)
        {
            string text = Encoding.ASCII.GetString(block, offset, length);
            return text.Split('\0')[0].TrimEnd();
        }

        static void PutText(byte[] block, int offset, int length, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text.PadRight(length - 1).Substring(0, length - 1) + "\0");
            bytes.CopyTo(block, offset);
        }

        /// <summary>
        /// FIR sector s as the program reads it back: 64 taps of 4 bytes, little-endian, sector s
        /// holding taps (S-1-s)*64 up to (S-s)*64-1 of S sectors. Tap t arrived as word taps-1-t.
        /// </summary>
        static string Sector(string key, int s)
        {
            firs.TryGetValue(key, out int[] words);
            int sectors = (taps * 4 + 255) / 256;
            byte[] bytes = new byte[256];
            for (int j = 0; j < 64; j++)
            {
                int r = taps - 1 - ((sectors - 1 - s) * 64 + j);
                if (words != null && r >= 0 && r < taps)
                    BitConverter.GetBytes(words[r]).CopyTo(bytes, 4 * j);
            }
            return ToHex(bytes);
        }

        /// <summary>
        /// One fixed-point value as FixedPoint.to824string writes it: the 32-bit word in 8 hex digits.
        /// </summary>
        static int Word(string text)
        {
            return unchecked((int)Convert.ToUInt32(text, 16));
        }

        static string Levels()
        {
            // Multi: temperature, peak and RMS per input (twice with Dante), peak and RMS voltage
            // per output. Beam: peak and RMS of its input, primary and secondary.
            IEnumerable<string> values = beam
                ? Enumerable.Repeat("-100", 4)
                : new[] { "25" }.Concat(Enumerable.Repeat("-100", inputs * (dante ? 4 : 2))).Concat(Enumerable.Repeat("0", outputs * 2));
            return "102(1)" + string.Join(";", values);
        }

        static byte[] FromHex(string hex)
        {
            hex = hex.Replace(' ', '0');
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// CRC-16 (polynomial 0xA001 reflected, start 0), as the program's firmware update computes it.
        /// </summary>
        static ushort Crc16(byte[] bytes)
        {
            ushort crc = 0;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
