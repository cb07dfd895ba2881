/*
 * Selects the TV's input source by remote key and reports the current source from a
 * GetCurrentPlayback reply.
 */
using System;
using System.Net;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class SourceControl: TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("SourceControl");

        public SourceControl(IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
        }

        public bool SetTvSource(byte sourceNumber)
        {
            try
            {
                // The byte is sent in decimal as the key value, so source 3 becomes key "3".
                return InjectRCKey(sourceNumber.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error("Could not set source! " + ex.Message);
                throw;
            }
        }

        public string GetCurrentSource()
        {
            var sourceInfoProvider = new SourceInfoProvider();
            try
            {
                var playbackResponse = new CurrentPlaybackResponse();

                // Only one request is made; GetMode and GetCurrentSource both read this same
                // document.
                var doc = GetResponseResult(RequestType.GetCurrentPlayback, "GetCurrentPlayback");

                var mode = playbackResponse.GetMode(doc);
                
                // Modes that SourceInfoProvider does not recognise are reported as "undefined"
                // instead of being parsed further.
                if (!sourceInfoProvider.IsDefinedMode(mode))
                    return "undefined";

                // The result is upper-cased, so "browser" comes back as "BROWSER" while "TV" is
                // unchanged.
                return playbackResponse.GetCurrentSource(doc).ToUpper();
            }
            catch (Exception ex)
            {
                Logger.Error("could not GetCurrentSource: " + ex.Message);
                throw;
            }
        }
    }
}
