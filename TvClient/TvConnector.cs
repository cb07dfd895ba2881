/*
 * Pairs with one TV and keeps the ids and address that the controls read when they are built.
 * Connect, or the timer set up by TryConnectCyclically, starts a single background task. The task
 * resolves the host name if one was given, sends a RequestAccess pairing request and, when the
 * reply holds both a ClientId and an fcid, stores them, sets IsConnected and raises
 * InitConnectionEventHandler. The connector also reads device data for the MAC address and for a
 * software-version check.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml;
using ErrorInformationHandler;
using log4net;
using TvClient.Controls;
using TvClient.Response;
using System.Net.NetworkInformation;
using System.Timers;
using System.Threading.Tasks;

namespace TvClient
{
    public class TvConnector : TvHttpClientBase
    {
        /// <summary>
        /// Starts with an empty delegate so it can be raised without a null check.
        /// </summary>
        public event EventHandler InitConnectionEventHandler = delegate { };
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(TvConnector));

        private Timer _timer;
        /// <summary>
        /// Non-null while a pairing task is in flight. ReidentifyClientId returns early in that
        /// case, so overlapping attempts send no second request.
        /// </summary>
        private Task _identifyTask;

        public TvConnector(IPAddress tvIp, uint tvNumber)
        {
            TvNumber = tvNumber;
            TvIp = tvIp;
            TvHostname = null;
            _timer = new Timer();
            // The first attempt comes after 500 ms; the Elapsed handler spaces later attempts 5000
            // ms apart.
            _timer.Interval = 500;
        }

        public TvConnector(string tvHostname, uint tvNumber)
        {
            TvNumber = tvNumber;
            // TvIp stays IPAddress.Any until the pairing task resolves the host name.
            TvIp = IPAddress.Any;
            TvHostname = tvHostname;
            _timer = new Timer();
            _timer.Interval = 500;

            // Only logs DNS servers; it changes no state.
            GetDnsAddresses();
        }

        public IPAddress TvIp { get; private set; }
        public String TvHostname { get; private set; }
        public uint TvNumber { get; private set; }

        /// <summary>
        /// Set by the pairing task on success and cleared there on failure. The timer skips Connect
        /// while it is true.
        /// </summary>
        public bool IsConnected { get; set; }

        public String ClientId { get; private set; }
        public String Cfid { get; private set; }

        public void TryConnectCyclically(string clientId)
        {
            // AutoReset is false, so each tick fires once. The finally block re-arms the timer
            // even if Connect throws, which keeps the retry loop alive.
            _timer.Elapsed += (timersender, args) =>
            {
                try
                {
                    if (!IsConnected)
                        Connect(clientId);
                }
                finally
                {
                    _timer.Enabled = true;
                    _timer.Interval = 5000;
                }
            };

            _timer.AutoReset = false;
            _timer.Enabled = true;
        }
        
        /// <summary>
        /// A null or empty id is sent as "?" through RequestClientId; any other id is sent as is.
        /// </summary>
        public void Connect(string clientId)
        {
            if (String.IsNullOrEmpty(clientId))
                RequestClientId();
            else
                ReidentifyClientId(clientId);
        }

        private void RequestClientId()
        {
            ReidentifyClientId("?");
        }

        private void ReidentifyClientId(string clientId)
        {
            if (_identifyTask != null)
                return;

            var contentStringProvider = new ContentStringProvider(clientId, String.Empty);
            var content = contentStringProvider.GetPairingContentString(
                clientId, 
                "KNX Controller", 
                "Home Bridge KNX TV", 
                "tbd", 
                "Example Systems GmbH");

            var response = String.Empty;

            // The task runs on the thread pool and writes TvIp, ClientId, Cfid and IsConnected
            // from there.
            _identifyTask = new Task(() =>
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(TvHostname))
                            TvIp = Dns.Resolve(TvHostname).AddressList.FirstOrDefault();

                        Logger.DebugFormat("SendRequest to connect to TV{0}", TvNumber);
                        response = SendRequest(new StringContent(content),
                                               "RequestAccess",
                                               TvIp);

                        var xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.LoadXml(response);
                        var requestAccessResponse = new RequestAccessResponse(xmlDoc);

                        var id = requestAccessResponse.ClientId;
                        var cfid = requestAccessResponse.Fcid;
                        // A reply with an empty id or fcid leaves the connector unchanged and
                        // raises no event; a cyclic retry sends the request again.
                        if (!String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(cfid))
                        {
                            ClientId = id;
                            Cfid = cfid;
                            IsConnected = true;
                            GetDnsAddresses();
                            Logger.InfoFormat("NotifyInitialisation connection established with TV{0}, Cfid={1}, ClientId={2}, IP={3}, TV host name={4}",
                                              TvNumber, Cfid, ClientId, TvIp.ToString(), TvHostname);
                            NotifyInitialisation(this, TvNumber);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors are reported only when the connector was connected. A lost
                        // connection therefore raises TvComm once, and repeated failures while
                        // disconnected are neither logged nor published.
                        if (IsConnected)
                        {
                            IsConnected = false;
                            Logger.Error(string.Format("Could not connect to TV {0}, Response: {1},  exception: {2}", TvNumber, response, ex));
                            ErrorPublisher.Raise(this, ErrorCodes.TvComm, TvNumber);
                        }
                    }
                });
            _identifyTask.Start();
            // Clears the in-flight marker when the task ends, on success or failure, so the next
            // attempt can run.
            _identifyTask.ContinueWith(task => _identifyTask = null);
        }

        public void NotifyInitialisation(object sender, uint tvnumber)
        {
            // The event argument carries this connector's TvNumber.
            InitConnectionEventHandler(sender, new InfoEventArg { TvNumber = TvNumber });
        }

        public string ReadTvMacAddress()
        {
            // Each call builds a fresh TvDataReader from this connector's current TvIp, Cfid and
            // ClientId and sends one GetDeviceData request.
            var tvDataReader = new TvDataReader(TvIp, this);
            tvDataReader.ReadData();
            return tvDataReader.MacAddress;
        }

        public bool IsTvSwVersionUpToDate(String minVersion)
        {
            var tvDataReader = new TvDataReader(TvIp, this);
            tvDataReader.ReadData();
            // Both versions are split on '.' and each part is parsed as an integer; a non-numeric
            // part throws FormatException.
            var expectedSwMinVersion = minVersion.Split('.').Select(v => Convert.ToInt32(v));
            var tvSwVersion = tvDataReader.SoftwareVersion.Split('.').Select(v => Convert.ToInt32(v));
            // Compares the major part, then the minor part, then the third part. Example: TV 2.5.0
            // against 2.4.9 returns true at the minor step; 2.5.0 against 2.5.1 reaches the third
            // part and returns false; equal versions return true. If a part that is needed is
            // missing, ArgumentOutOfRangeException is thrown.
            if (tvSwVersion.ElementAt(0) < expectedSwMinVersion.ElementAt(0))
                return false;
            if (tvSwVersion.ElementAt(0) > expectedSwMinVersion.ElementAt(0))
                return true;
            if (tvSwVersion.ElementAt(1) > expectedSwMinVersion.ElementAt(1))
                return true;
            if (tvSwVersion.ElementAt(1) < expectedSwMinVersion.ElementAt(1))
                return false;
            if (tvSwVersion.ElementAt(2) >= expectedSwMinVersion.ElementAt(2))
                return true;

            return false;
        }

        /// <summary>
        /// Logs the DNS servers of the first adapter that does not support IPv6. Adapters with IPv6
        /// are skipped, and the loop stops at that first adapter whether or not it has any DNS
        /// servers.
        /// </summary>
        private void GetDnsAddresses()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface item in adapters)
            {
                if (item.Supports(NetworkInterfaceComponent.IPv6))
                    continue;
                IPAddressCollection dnsServers = item.GetIPProperties().DnsAddresses;
                if (dnsServers.Count <= 0)
                    break;
                Console.WriteLine(item.Description);
                foreach (IPAddress dns in dnsServers)
                    Logger.InfoFormat("DNS IP: {0}", dns);
                break;
            }
        }
    }
}
