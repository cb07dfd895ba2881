// Stand-in for the networked TV that the library drives; it is not the TV's own software. It speaks
// the TV's SOAP-over-HTTP remote protocol on TCP port 905 and takes wake-on-LAN packets on UDP port
// 9, keeps the state that the requests change, and computes every answer from that state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TvStandIn
{
    public class StandInTv : IDisposable
    {
        public const int Port = 905;

        /// <summary>
        /// The channel lists: view id, name and the numbers of the channels on the list, in order.
        /// </summary>
        private static readonly (string View, string Name, int[] Channels)[] ChannelLists =
        {
            ("tv-all", "All channels", new[] { 1, 2, 3, 4, 5 }),
            ("favlist-1", "Favourites", new[] { 3, 5 }),
            ("favlist-2", "Sports", new[] { 4 }),
        };

        /// <summary>
        /// The remote-control keys that choose a source, and the name the TV reports for each.
        /// </summary>
        private static readonly Dictionary<int, string> SourceKeys = new Dictionary<int, string>
        {
            { 0x48, "TV" }, { 0x49, "RADIO" }, { 0x72, "AV1" }, { 0x73, "AV2" }, { 0x74, "AV3" },
            { 0x75, "AVS" }, { 0x76, "PC IN" }, { 0x77, "HDMI1" }, { 0x78, "COMP" }, { 0x79, "HDMI2" },
            { 0x7A, "HDMI3" }, { 0x7B, "HDMI4" }, { 0x7C, "ANALOG" }, { 0x7D, "SPDIF_IN" },
        };

        private readonly string _softwareVersion;
        private readonly string _macAddress;
        private readonly string _pin;
        private readonly TcpListener _listener;
        private readonly UdpClient _wolReceiver;
        private readonly object _lock = new object();
        private readonly HashSet<string> _clientIds = new HashSet<string>();
        private readonly HashSet<string> _pairings = new HashSet<string>();
        private int _lastFcid = 1000;

        public string Power { get; private set; } = "standby";
        public string Mode { get; private set; } = "tv";
        public string Locator { get; private set; } = "channel://1:ch-1";
        public bool Muted { get; private set; }
        /// <summary>The volume on the TV's own scale, 0..99.</summary>
        public int Volume { get; private set; } = 20;
        public bool Pip { get; private set; }
        public bool ZapMode { get; private set; }
        public bool WolEnable { get; private set; } = true;
        public bool WolInteractive { get; private set; } = true;
        public string ParentalLock { get; private set; }
        public string Application { get; private set; }
        public List<string> Keys { get; } = new List<string>();
        public List<string> OsdTexts { get; } = new List<string>();

        public StandInTv(IPAddress address, string softwareVersion = "1.2.3", string macAddress = "02:00:00:00:00:01", string pin = "1234")
        {
            _softwareVersion = softwareVersion;
            _macAddress = macAddress;
            _pin = pin;
            _listener = new TcpListener(address, Port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _wolReceiver = new UdpClient(new IPEndPoint(address, 9));
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(client));
                }
            });
            Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult packet;
                    try { packet = await _wolReceiver.ReceiveAsync(); }
                    catch (Exception) { return; }
                    Wake(packet.Buffer);
                }
            });
        }

        public void Dispose()
        {
            _listener.Stop();
            _wolReceiver.Dispose();
        }

        /// <summary>
        /// Reads one HTTP POST (headers, then Content-Length bytes of body) and answers it: 200 with
        /// the SOAP reply, or 403 with no body where the request is refused.
        /// </summary>
        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var data = new List<byte>();
                    var buffer = new byte[4096];
                    int headerEnd, length;
                    while (true)
                    {
                        var text = Encoding.Latin1.GetString(data.ToArray());
                        headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                        var match = Regex.Match(text.Substring(0, Math.Max(headerEnd, 0)), @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                        length = match.Success ? int.Parse(match.Groups[1].Value) : 0;
                        if (headerEnd >= 0 && data.Count >= headerEnd + 4 + length)
                            break;
                        var read = stream.Read(buffer, 0, buffer.Length);
                        if (read == 0)
                            return;
                        data.AddRange(buffer.Take(read));
                    }

                    var action = Regex.Match(Encoding.Latin1.GetString(data.ToArray(), 0, headerEnd),
                                             @"SOAPAction:\s*""?([^""\r\n]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                    string reply;
                    try { reply = Answer(action, Encoding.UTF8.GetString(data.ToArray(), headerEnd + 4, length)); }
                    catch (Exception ex) { Console.WriteLine("refused: " + ex.Message); reply = null; }
                    var body = Encoding.UTF8.GetBytes(reply ?? string.Empty);
                    var head = Encoding.ASCII.GetBytes((reply == null ? "HTTP/1.1 403 Forbidden" : "HTTP/1.1 200 OK") +
                                                       "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " +
                                                       body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head.Concat(body).ToArray());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("connection failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks the operation from the body's element and returns the reply envelope, in the
        /// namespace that the request declares, or null where the request is refused. A SOAPAction
        /// header that names another operation than the body is refused.
        /// </summary>
        private string Answer(string action, string request)
        {
            var operation = XDocument.Parse(request).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
            var ns = operation.Name.Namespace;
            var name = operation.Name.LocalName;
            if (action != name)
                throw new InvalidOperationException("SOAPAction " + action + " does not name the body's " + name);
            XElement Find(string localName) => operation.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
            string Value(string localName) => Find(localName)?.Value;
            string Attribute(string element, string attribute) => (string)Find(element)?.Attribute(attribute);
            XElement E(string localName, object content) => new XElement(ns + localName, content);

            Console.WriteLine("{0} {1}", name, string.Join(" ", operation.Descendants().Where(e => !e.HasElements).Select(
                e => e.Name.LocalName + "=" + e.Value + string.Concat(e.Attributes().Select(a => " " + a.Name + "=" + a.Value)))));

            lock (_lock)
            {
                object content;
                if (name == "RequestAccess")
                {
                    var clientId = Value("ClientId");
                    if (clientId == "?")
                        _clientIds.Add(clientId = "client-" + (_clientIds.Count + 1));
                    else if (!_clientIds.Contains(clientId))
                        return null;
                    var fcid = (++_lastFcid).ToString();
                    _pairings.Add(clientId + "/" + fcid);
                    content = new[] { E("fcid", fcid), E("ClientId", clientId) };
                }
                else if (!_pairings.Contains(Value("ClientId") + "/" + Value("fcid")))
                {
                    return null;
                }
                else
                {
                    content = Operate(name, Value, Attribute, E);
                    if (content == null)
                        return null;
                }

                XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";
                return new XElement(env + "Envelope",
                                    new XAttribute(XNamespace.Xmlns + "env", env),
                                    new XAttribute(XNamespace.Xmlns + "ltv", ns),
                                    new XElement(env + "Body", E(name + "Response", content))).ToString();
            }
        }

        /// <summary>
        /// Carries out one operation of a paired client on the TV's state and returns the reply's
        /// elements, or null for an operation that the TV does not know.
        /// </summary>
        private object Operate(string name, Func<string, string> value, Func<string, string, string> attribute, Func<string, object, XElement> e)
        {
            int Range(string bound) => (int)Math.Min(long.Parse(attribute("Range", bound)), int.MaxValue);

            switch (name)
            {
                case "GetDeviceData":
                    return new[] { e("SW-Version", _softwareVersion), e("MAC-Address", _macAddress) };
                case "SetMute":
                    Muted = value("Value") == "1";
                    goto case "GetMute";
                case "GetMute":
                    return e("Value", Muted ? "1" : "0");
                case "SetVolume":
                    Volume = int.Parse(value("Value")) / 10000;
                    goto case "GetVolume";
                case "GetVolume":
                    return e("Value", Volume * 10000);
                case "GetCurrentStatus":
                    return e("Power", Power);
                case "GetCurrentPlayback":
                    return new[] { e("Mode", Mode), e("Locator", Locator) };
                case "SetSetting":
                    if (value("Name") == "WolEnable")
                        WolEnable = value("Value") == "1";
                    if (value("Name") == "WolInteractive")
                        WolInteractive = value("Value") == "1";
                    goto case "GetSettings";
                case "GetSettings":
                    return new[] { e("WolEnable", WolEnable ? "1" : "0"), e("WolInteractive", WolInteractive ? "1" : "0") };
                case "GetListOfChannelLists":
                    return ChannelLists.Skip(Range("startIndex")).Take(Range("maxItems"))
                                       .Select(l => e("ResultItemChannelList", new[] { e("View", l.View), e("Name", l.Name) })).ToArray();
                case "GetChannelList":
                    var channels = ChannelLists.FirstOrDefault(l => l.View == value("ChannelListView")).Channels ?? new int[0];
                    return channels.Skip(Range("startIndex")).Take(Range("maxItems"))
                                   .Select(n => e("ResultItemReference", new XAttribute("mediaItemUuid", "mi-" + n))).ToArray();
                case "GetMediaItem":
                    var number = int.Parse(attribute("MediaItemReference", "mediaItemUuid").Substring(3));
                    return e("Locator", string.Format("channel://{0}:ch-{0}", number));
                case "ZapToMedia":
                    Mode = "tv";
                    Locator = value("Locator");
                    return string.Empty;
                case "InjectRCKey":
                    PressKey(attribute("RCKeyEvent", "value"));
                    return string.Empty;
                case "SetActionField":
                    OsdTexts.Add(value("InputText"));
                    return string.Empty;
                case "ParentalLock":
                    if (attribute("LockAgeRelated", "pin") != _pin)
                        return e("Result", "wrong pin");
                    ParentalLock = string.Format("lockAgeRelated={0} lockAge={1} lockAll={2}", attribute("LockAgeRelated", "lockAgeRelated"),
                                                 attribute("LockAgeRelated", "lockAge"), attribute("LockAll", "lockAll"));
                    return e("Result", "OK");
                case "ZapToApplication":
                    if (string.IsNullOrEmpty(value("ContentURI")))
                        return e("Result", "1");
                    Application = value("ContentURI");
                    Mode = "browser";
                    return e("Result", "0");
                default:
                    return null;
            }
        }

        private void PressKey(string key)
        {
            Keys.Add(key);
            int.TryParse(key, out var code);
            if (code == 22 || code == 25)
                Power = code == 22 ? "tv" : "standby";
            else if (code == 10)
                Pip = !Pip;
            else if (code == 24 || code == 23)
                ZapMode = code == 24;
            else if (SourceKeys.TryGetValue(code, out var source))
            {
                Mode = source == "RADIO" ? "radio" : "tv";
                Locator = "channel://0:" + source;
            }
        }

        /// <summary>
        /// A magic packet (6 x FF, then the MAC 16 times) for this TV's MAC switches it on.
        /// </summary>
        private void Wake(byte[] packet)
        {
            var mac = _macAddress.Split(':', '-').Select(m => byte.Parse(m, NumberStyles.HexNumber)).ToArray();
            var expected = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(m => m));
            if (!packet.SequenceEqual(expected))
                return;
            lock (_lock)
                Power = "tv";
            Console.WriteLine("Wake-on-LAN packet for {0}: power on", _macAddress);
        }
    }
}
