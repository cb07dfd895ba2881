/*
 * Toggles picture-in-picture by sending remote-control key "10" through the inherited InjectRCKey.
 */
using System.Net;

namespace TvClient.Controls
{
    public class PipControl : TvHttpClient
    {
        public PipControl(IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
        }

        public bool TogglePipMode()
        {
          return InjectRCKey("10");
        }
    }
}
