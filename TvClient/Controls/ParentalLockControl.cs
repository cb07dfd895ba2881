/*
 * Sends a parental-lock request with the PIN, an age-related flag, an age and a lock-all value,
 * and reports whether the TV replied with Result "OK".
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class ParentalLockControl : TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("OsdControl");

        public ParentalLockControl(System.Net.IPAddress tvIp, TvConnector tvConnector)
            : base(tvIp, tvConnector)
        {
        }

        public bool SetParentalLockAgeRelated(string pin, bool lockAgeRelated, uint lockAge, uint lockAll)
        {
            try
            {
                // The flag goes out as 1 or 0; lockAge and lockAll are passed through as given.
                var submitString = this.ContentStringProvider.SetParentalLockAgeRelated(pin, lockAgeRelated ? 1 : 0, lockAge,
                                                                   lockAll);
                var response = SendRequest(new StringContent(submitString), "ParentalLock", Ip);
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                var parentalLockResponse = new ParentalLockResponse(doc);
                // Any Result text other than exactly "OK" gives false. A reply with no Result
                // element throws instead, and the catch rewraps that exception.
                return parentalLockResponse.Result == "OK";
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                throw new Exception(exception.ToString());
            }
        }
    }
}
