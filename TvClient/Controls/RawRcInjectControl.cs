/*
 * Adds nothing beyond the constructor, giving access to the inherited InjectRCKey and
 * GetResponseResult for one TV.
 */
using System.Net;
using log4net;

namespace TvClient.Controls
{
    public class RawRcInjectControl : TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("RawRcInjectControl");

        public RawRcInjectControl(IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
        }
    }
}
