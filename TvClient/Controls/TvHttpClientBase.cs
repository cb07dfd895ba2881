using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using log4net;

namespace TvClient.Controls
{
    /// <summary>
    /// Every call creates a new HTTP client and posts the body with the given SOAP action.
    /// </summary>
    public class TvHttpClientBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("TvHttpClientBase");
        
        public string SendRequest(StringContent content, string soapAction, IPAddress tvAddr)
        {
            try
            {
                var httpClient = new OurHttpClient();
                // Blocks until the content string is read.
                return httpClient.SendHttpPOST(tvAddr, soapAction, content.ReadAsStringAsync().Result);
            }
            catch (Exception exception)
            {
                // The original exception is kept as the inner exception, so IsTimedOutException can
                // find a timeout.
                throw new Exception("SendHttpPOST did not function:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Looks for a SocketException with TimedOut at the bottom of the inner-exception chain.
        /// </summary>
        public bool IsTimedOutException(Exception exception)
        {
            var socketException = exception.GetBaseException() as SocketException;
            if (socketException != null &&
                socketException.SocketErrorCode == SocketError.TimedOut)
            {
                Logger.Error("Socket exception socket TimedOut error :" + exception.Message);
                return true;
            }
            return false;
        }
    }
}
