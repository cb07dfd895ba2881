/*
 * Turns the TV on or off by injecting a remote-control key, and queries its power state through a
 * SOAP request, using the request helpers inherited from TvHttpClient. GetCurrentStatus also
 * stores the reported state string in TvPowerState, which keeps its last value until the next
 * successful query.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Xml;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    internal class SwitchOnOffControl : TvHttpClient
    {
        private static readonly ILog Logger = LogManager.GetLogger("TvClient");
        
        public SwitchOnOffControl(IPAddress tvIp, TvConnector tvConnector)
            : base(tvIp, tvConnector)
        {
        }

        public string TvPowerState { get; private set; }

        /// <summary>
        /// Send Key to be toggled.
        /// </summary>
        public bool Switch(bool on)
        {
            // On sends key code "22" and off sends "25"; the return value is whatever InjectRCKey
            // reports.
            return InjectRCKey(on ? "22" : "25"); //ON OFF
        }

        /// <summary>
        /// Checks the current status / power mode of the TV.
        /// </summary>
        /// <returns>True if tv is in power mode "on", false else.</returns>
        public bool GetCurrentStatus()
        {
            var response = string.Empty;
            try
            {
                var contentString = ContentStringProvider.GetValueContentString(RequestType.GetCurrentStatus);
                response = SendRequest(new StringContent(contentString), "GetCurrentStatus", Ip);
                var responseDocument = new XmlDocument();
                responseDocument.LoadXml(response);
                var currentStateResponse = new CurrentStateResponse(responseDocument);
                TvPowerState = currentStateResponse.TvPowerState;
                return currentStateResponse.IsOn;
            }
            catch (System.Exception ex)
            {
                // The raw response is logged even when parsing fails, so a malformed reply shows
                // up in the log before the exception is rethrown.
                Logger.Error(string.Format("Could not get current state! Response: {0}, exception: {1}", response, ex.Message));
                throw;
            }
        }
    }
}
