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
                // Only the message is kept here, so the original exception is not attached as an
                // inner exception.
                throw new Exception("SendHttpPOST did not function:" + exception.Message);
            }
        }

        /// <summary>
        /// Looks for a SocketException with TimedOut exactly three levels down the inner-exception
        /// chain. A timeout at any other depth returns false.
        /// </summary>
        public bool IsTimedOutException(Exception exception)
        {
            var innerException = exception.InnerException;
            if (innerException != null)
            {
                var innerInnerException = innerException.InnerException;
                if (innerInnerException != null)
                {
                    var socketException = innerInnerException.InnerException as SocketException;
                    if (socketException != null &&
                        socketException.SocketErrorCode == SocketError.TimedOut)
                    {
                        Logger.Error("Socket exception socket TimedOut error :" + exception.Message);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
