// STAND-IN: simulated network projectors, for running and testing the program on machines that have
// no projector. It is not the maker's firmware: it answers PJLink class 1 and 2 on TCP 4352, the
// FP-Z Z commands (GET=...) on TCP 23, the FP-ZUH Z commands ([XXXX?]) on TCP 3023 and the PJLink
// search on UDP 4352, each projector on its own loopback address (127.0.0.2, 127.0.0.3, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ProjectorStub
{
    /// <summary>One simulated projector and its state.</summary>
    public class SimulatedProjector
    {
        public string Address { get; set; }
        public string Class { get; set; } = "1";
        public string Company { get; set; } = "DRAVONOR";
        public string Model { get; set; } = "FP-Z1000";
        /// <summary>Null or empty: no authentication ("PJLINK 0").</summary>
        public string Password { get; set; }
        public string Power { get; set; } = "0";
        public bool AudioMute { get; set; }
        public bool VideoMute { get; set; }
        public string Input { get; set; } = "31";
        public List<string> Inputs { get; set; } = new List<string> { "11", "31", "32" };
        public string ErrorStatus { get; set; } = "000000";
        public string Serial { get; set; }
        public string Mac { get; set; }
        /// <summary>FP-Z DDP firmware version, FP-ZUH main firmware version.</summary>
        public string FirmwareDdp { get; set; } = "1.36";
        public string FirmwareMain { get; set; } = "V1.02";
        public string Led { get; set; } = "03";
        /// <summary>FP-Z error log slots 1 to 20; the other slots are empty.</summary>
        public List<string> ErrorLog { get; set; } = new List<string> { "001A_000F_E1010003" };
        public List<string> ErrorLogLines { get; set; } = new List<string> { "2026/01/05 10:00 E101 Fan", "2026/01/06 11:30 E301 Temperature" };

        public bool IsFpZuh => Company == "DRAVONOR" && Model.StartsWith("FP-ZUH");
        public bool IsFpZ => Company == "DRAVONOR" && Model.StartsWith("FP-Z") && !IsFpZuh;

        /// <summary>"127.0.0.3 class=2 model=FP-ZUH2000 password=secret power=1".</summary>
        public static SimulatedProjector Parse(string line)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var pj = new SimulatedProjector { Address = parts[0] };
            foreach (var pair in parts.Skip(1).Select(p => p.Split('=', 2)))
            {
                switch (pair[0])
                {
                    case "class": pj.Class = pair[1]; break;
                    case "company": pj.Company = pair[1]; break;
                    case "model": pj.Model = pair[1]; break;
                    case "password": pj.Password = pair[1]; break;
                    case "power": pj.Power = pair[1]; break;
                    case "serial": pj.Serial = pair[1]; break;
                    case "ddp": pj.FirmwareDdp = pair[1]; break;
                    case "main": pj.FirmwareMain = pair[1]; break;
                    default: throw new ArgumentException("unknown setting: " + pair[0]);
                }
            }
            return pj;
        }
    }

    /// <summary>Serves a set of simulated projectors until disposed.</summary>
    public sealed class ProjectorStubServer : IDisposable
    {
        public const int PjlinkPort = 4352;
        public const int FpZPort = 23;
        public const int FpZuhPort = 3023;

        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly UdpClient _search;
        private readonly object _lock = new object();

        public IReadOnlyList<SimulatedProjector> Projectors { get; }

        public ProjectorStubServer(IEnumerable<SimulatedProjector> projectors, string broadcastAddress = "127.255.255.255")
        {
            Projectors = projectors.ToList();
            foreach (var pj in Projectors)
            {
                var last = pj.Address.Split('.').Last();
                pj.Serial = pj.Serial ?? "SN" + last.PadLeft(4, '0');
                pj.Mac = pj.Mac ?? "00:11:22:33:44:" + int.Parse(last).ToString("X2");
                Listen(pj, PjlinkPort, ServePjlink);
                if (pj.IsFpZ) Listen(pj, FpZPort, ServeFpZ);
                if (pj.IsFpZuh) Listen(pj, FpZuhPort, ServeFpZuh);
            }
            _search = new UdpClient();
            _search.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _search.Client.Bind(new IPEndPoint(IPAddress.Parse(broadcastAddress), PjlinkPort));
            Task.Run(ServeSearch);
        }

        private void Listen(SimulatedProjector pj, int port, Func<SimulatedProjector, NetworkStream, Task> serve)
        {
            var listener = new TcpListener(IPAddress.Parse(pj.Address), port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listeners.Add(listener);
            Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(_cts.Token); }
                    catch { return; }
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            try { await serve(pj, client.GetStream()); } catch (IOException) { } catch (SocketException) { } catch (OperationCanceledException) { }
                        }
                    });
                }
            });
        }

        private async Task<string> ReadLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            var one = new byte[1];
            while (await stream.ReadAsync(one, 0, 1, _cts.Token) == 1)
            {
                if (one[0] == '\r') return line.ToString();
                line.Append((char)one[0]);
            }
            return null;
        }

        private static Task Write(NetworkStream stream, string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(data, 0, data.Length);
        }

        private async Task ServePjlink(SimulatedProjector pj, NetworkStream stream)
        {
            string random = null;
            if (string.IsNullOrEmpty(pj.Password))
            {
                await Write(stream, "PJLINK 0\r");
            }
            else
            {
                random = Guid.NewGuid().ToString("N").Substring(0, 8);
                await Write(stream, "PJLINK 1 " + random + "\r");
            }
            string line;
            while ((line = await ReadLine(stream)) != null)
            {
                int start = line.IndexOf('%');
                if (start < 0) continue;
                if (random != null)
                {
                    var digest = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(random + pj.Password))).ToLowerInvariant();
                    if (line.Substring(0, start) != digest)
                    {
                        await Write(stream, "PJLINK ERRA\r");
                        return;
                    }
                }
                string reply;
                lock (_lock)
                {
                    reply = AnswerPjlink(pj, line.Substring(start));
                }
                await Write(stream, reply + "\r");
            }
        }

        /// <summary>"%1POWR ?" gives "%1POWR=1"; a set gives "=OK" or an ERR code.</summary>
        private static string AnswerPjlink(SimulatedProjector pj, string command)
        {
            if (command.Length < 6) return "ERR1";
            string head = command.Substring(0, 6);
            string arg = command.Length > 7 ? command.Substring(7) : "";
            if (head[1] > pj.Class[0]) return head + "=ERR1";
            string value;
            switch (head.Substring(2))
            {
                case "CLSS": value = arg == "?" ? pj.Class : "ERR2"; break;
                case "ERST": value = pj.ErrorStatus; break;
                case "INF1": value = pj.Company; break;
                case "INF2": value = pj.Model; break;
                case "INFO": value = pj.Company + " " + pj.Model; break;
                case "SNUM": value = pj.Serial; break;
                // Always 1.00 in this stub. A PJLink class 2 projector reports its own software
                // version.
                case "SVER": value = "1.00"; break;
                // Lamp hours stay at 1234 here, and the lamp state only follows power. A PJLink
                // projector reports the lamp time it has counted.
                case "LAMP": value = "1234 " + (pj.Power == "1" ? "1" : "0"); break;
                case "INST": value = string.Join(" ", pj.Inputs); break;
                case "INNM": value = pj.Inputs.Contains(arg.TrimStart('?')) ? "INPUT " + arg.TrimStart('?') : "ERR2"; break;
                case "POWR":
                    if (arg == "?") { value = pj.Power; break; }
                    if (arg != "0" && arg != "1") { value = "ERR2"; break; }
                    // Power switches at once in this stub, so POWR ? never answers 2 or 3. A
                    // PJLink projector reports cooling (2) and warm-up (3) while it changes state.
                    pj.Power = arg;
                    value = "OK";
                    break;
                case "INPT":
                    if (arg == "?") { value = pj.Input; break; }
                    if (!pj.Inputs.Contains(arg)) { value = "ERR2"; break; }
                    pj.Input = arg;
                    value = "OK";
                    break;
                case "AVMT":
                    if (arg == "?")
                    {
                        value = pj.AudioMute && pj.VideoMute ? "31" : pj.AudioMute ? "21" : pj.VideoMute ? "11" : "30";
                        break;
                    }
                    if (arg.Length != 2 || "123".IndexOf(arg[0]) < 0 || "01".IndexOf(arg[1]) < 0) { value = "ERR2"; break; }
                    if (arg[0] != '2') pj.VideoMute = arg[1] == '1';
                    if (arg[0] != '1') pj.AudioMute = arg[1] == '1';
                    value = "OK";
                    break;
                default: value = "ERR1"; break;
            }
            return head + "=" + value;
        }

        /// <summary>"GET=TEMP1" gives "TEMP1=35"; an unknown item gives "Unsupported item".</summary>
        private async Task ServeFpZ(SimulatedProjector pj, NetworkStream stream)
        {
            string line;
            while ((line = await ReadLine(stream)) != null)
            {
                string item = line.StartsWith("GET=") ? line.Substring(4) : null;
                string value = null;
                int index;
                if (item == null) value = null;
                else if (item == "VER_DDP") value = pj.FirmwareDdp;
                else if (item == "VER_LAN") value = "2.10";
                else if (item == "TEMP1") value = "35";
                else if (item == "TEMP2") value = "41";
                else if (item == "LEDIND") value = pj.Led;
                else if (TryIndex(item, "FANTG", 10, out index)) value = (2000 + index * 100).ToString();
                else if (TryIndex(item, "FANSPD", 10, out index)) value = (1990 + index * 100).ToString();
                else if (TryIndex(item, "ERRLOG", 20, out index)) value = index <= pj.ErrorLog.Count ? pj.ErrorLog[index - 1] : "0x0000_0x0000_0x0000";
                await Write(stream, (value == null ? (item == null ? "Illegal format" : "Unsupported item") : item + "=" + value) + "\r");
            }
        }

        private static bool TryIndex(string item, string name, int max, out int index)
        {
            index = 0;
            return item.StartsWith(name) && int.TryParse(item.Substring(name.Length), out index) && index >= 1 && index <= max;
        }

        /// <summary>"[SSTP?]" gives "[SSTP!45]"; an unknown item gives "[SSTP?]" back, which has no '!'.</summary>
        private async Task ServeFpZuh(SimulatedProjector pj, NetworkStream stream)
        {
            string line;
            while ((line = await ReadLine(stream)) != null)
            {
                string head = line.StartsWith("[") && line.EndsWith("?]") ? line.Substring(1, line.Length - 3) : "";
                string value = null;
                int index;
                switch (head)
                {
                    case "FWVR": value = pj.FirmwareMain; break;
                    case "FWMF": value = "F1.10"; break;
                    case "FWMA": value = "A1.20"; break;
                    case "FWIS": value = "S2.00"; break;
                    case "FWLA": value = "L3.01"; break;
                    case "FWFM": value = "M1.05"; break;
                    case "FWHD": value = "H1.00"; break;
                    case "SSTP": value = "45"; break;
                    case "HUTP": value = "50"; break;
                    case "ATTP": value = "28"; break;
                    case "PWTP": value = "39"; break;
                    case "SYSG+ELOG": value = string.Concat(pj.ErrorLogLines.Select(l => l + "\r\n")); break;
                    default:
                        if (TryIndex(head, "LDIG+TP", 6, out index)) value = (30 + index).ToString();
                        else if (TryIndex(head, "FANG+FA", 16, out index)) value = (1500 + index * 10).ToString();
                        break;
                }
                await Write(stream, value == null ? line : "[" + head + "!" + value + "]");
            }
        }

        /// <summary>"%2SRCH" gives "%2ACKN=MAC" from each projector's own address.</summary>
        private async Task ServeSearch()
        {
            while (!_cts.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try { received = await _search.ReceiveAsync(_cts.Token); }
                catch { return; }
                if (Encoding.ASCII.GetString(received.Buffer).Trim() != "%2SRCH") continue;
                foreach (var pj in Projectors)
                {
                    using (var reply = new UdpClient(new IPEndPoint(IPAddress.Parse(pj.Address), 0)))
                    {
                        var data = Encoding.ASCII.GetBytes("%2ACKN=" + pj.Mac + "\r");
                        await reply.SendAsync(data, data.Length, new IPEndPoint(received.RemoteEndPoint.Address, PjlinkPort));
                    }
                }
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listeners.ForEach(l => l.Stop());
            _search.Dispose();
        }
    }

    public static class Program
    {
        /// <summary>Arguments: a file of projector lines, or projector lines themselves.</summary>
        public static void Main(string[] args)
        {
            var lines = args.Length == 1 && File.Exists(args[0]) ? File.ReadAllLines(args[0]) : args;
            var projectors = lines.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(SimulatedProjector.Parse).ToList();
            using (new ProjectorStubServer(projectors))
            {
                foreach (var pj in projectors)
                {
                    Console.WriteLine($"{pj.Address}: class {pj.Class}, {pj.Company} {pj.Model}, power {pj.Power}");
                }
                Console.WriteLine("Projector stand-in running; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
