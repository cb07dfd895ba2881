/*
 * Reads and sets the TV's mute state through the inherited request plumbing. SetMute builds a
 * set-value body for SetMute, sends it to Ip and treats an empty reply as failure. IsMute sends a
 * GetMute body, parses the XML reply and lets MuteResponse decide. Both log the message of any
 * failure before passing it on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class MuteControl : TvHttpClient
    {

        private static readonly ILog Logger = log4net.LogManager.GetLogger("MuteControl");

        public MuteControl(IPAddress ip, TvConnector tvConnector) : base(ip, tvConnector) {}

        public void SetMute(bool value)
        {
            try
            {
                // true is sent as "1" and false as "0"; those are the only two values sent.
                var setMuteString = this.ContentStringProvider.SetValueContentString(value ? "1" : "0", RequestType.SetMute);
                var response = SendRequest(new StringContent(setMuteString), RequestType.SetMute.ToString(), Ip);
                if (string.IsNullOrEmpty(response))
                    throw new Exception("could not set mute");

            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                // The new exception carries the original's full text, stack trace included, but
                // not its type.
                throw new Exception(exception.ToString());
            }
        }

        public bool IsMute()
        {
            try
            {
            var getMuteString = this.ContentStringProvider.GetValueContentString(RequestType.GetMute);
            var response = SendRequest(new StringContent(getMuteString), RequestType.GetMute.ToString(), Ip);
            var doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources that the reply refers
            // to.
            doc.XmlResolver = null;
            doc.LoadXml(response);
            var muteResponse = new MuteResponse(doc);
            return muteResponse.IsMute;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw;
            }
        }
    }
}
