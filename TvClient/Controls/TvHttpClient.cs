/*
 * Base for the TV controls. It holds the TV's address, a ContentStringProvider built from the
 * connector's ids, and the TV number used in error reports. Subclasses build a request body with
 * ContentStringProvider, send it with the inherited SendRequest and parse the reply. InjectRCKey
 * and GetResponseResult are the two shared request shapes: a remote-key press judged only by a
 * non-empty reply, and a value query returned as a parsed XmlDocument.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using ErrorInformationHandler;
using log4net;

namespace TvClient.Controls
{
    public class TvHttpClient : TvHttpClientBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("TvHttpClient");
        /// <summary>
        /// Copied from the connector so TvComm errors can be tagged with this TV.
        /// </summary>
        private uint _tvNumber;

        public IPAddress Ip { get; private set; }
        public ContentStringProvider ContentStringProvider { get; private set; }
        
        public TvHttpClient(IPAddress tvIp, TvConnector tvConnector)
        {
            // Cfid and ClientId are read once here. A control created before the connector has
            // paired keeps whatever values the connector held at that moment.
            ContentStringProvider = new ContentStringProvider(tvConnector.Cfid, tvConnector.ClientId);
            // The address is also fixed here, so a later change to the connector's TvIp does not
            // reach this control.
            Ip = tvIp;
            _tvNumber = tvConnector.TvNumber;
        }

        /// <summary>
        /// An empty reply returns false. A socket timeout also raises TvComm, and every
        /// exception is rethrown wrapped.
        /// </summary>
        public bool InjectRCKey(string rcKeyValue)
        {
            try
            {
                var getContentString = this.ContentStringProvider.GetRcKeyContentString(rcKeyValue);
                // Timeouts are detected in the catch through the inner exception that SendRequest
                // keeps.
                string response = SendRequest(new StringContent(getContentString), "InjectRCKey", Ip);
                if (string.IsNullOrEmpty(response))
                {
                    return false;
                }
                else
                    return true;
            }
            catch (Exception exception)
            {
                if (IsTimedOutException(exception))
                {
                    ErrorPublisher.Raise(this, ErrorCodes.TvComm, _tvNumber);
                }
                Logger.Error("InjectRCKey rcKeyValue=" + rcKeyValue + " IP: " + Ip + exception.Message);
                throw new Exception("InjectRCKey " + exception.ToString());
            }
        }

        /// <summary>
        /// Any failure, including XML that does not parse, raises TvComm before the
        /// exception is rethrown unchanged.
        /// </summary>
        public XmlDocument GetResponseResult(RequestType requestType, string soapAction)
        {
            // Starts empty, so the error log shows the raw reply when parsing fails and shows
            // nothing when the send itself failed.
            string response = string.Empty;

            try
            {
                var getContentString = this.ContentStringProvider.GetValueContentString(requestType);
                response = SendRequest(new StringContent(getContentString), soapAction, Ip);
                var xmlDocResponse = new XmlDocument();
                xmlDocResponse.XmlResolver = null;
                xmlDocResponse.LoadXml(response);
                return xmlDocResponse;
            }
            catch (Exception e)
            {
                Logger.Info("Raise error is called");
                ErrorPublisher.Raise(this, ErrorCodes.TvComm, _tvNumber);  
                Logger.Error(string.Format("GetResponseResult Response: {0} exception: {1}", response, e.Message));
                throw;
            }
        }
    }
}
