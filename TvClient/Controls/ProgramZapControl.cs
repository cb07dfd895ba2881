/*
 * Switches the TV's programme and reads the current one. ZapToProgram sends a ZapToMedia request
 * with the given locator, and Zapping injects one of two remote keys. GetCurrentProgramNumber
 * fetches the current playback through GetResponseResult and extracts the channel number. Failures
 * are logged and rethrown unchanged.
 */
using System;
using System.Net;
using System.Net.Http;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class ProgramZapControl : TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("ProgramZapControl");
        private readonly TvConnector _tvConnector;

        public ProgramZapControl(IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
            _tvConnector = tvConnector;
        }

        public void ZapToProgram(string locator)
        {
            try
            {
                var zapToProgram = this.ContentStringProvider.ZapToMedia(locator);
                var response = SendRequest(new StringContent(zapToProgram), "ZapToMedia", Ip);

                // Only an empty reply counts as failure here; the reply body is not parsed.
                if (String.IsNullOrEmpty(response))
                    throw new Exception("Could not zap to program!");
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                throw;
            }
        }

        public void Zapping(bool value)
        {
            // true sends key "24" and false sends key "23". InjectRCKey's result is not passed on,
            // but its exceptions still reach the caller.
            InjectRCKey(value ? "24" : "23");
        }

        public String GetCurrentProgramNumber()
        {
            try
            {
                Logger.Debug("GetCurrentProgramNumber is called for " + _tvConnector.TvNumber);
                var response = GetResponseResult(RequestType.GetCurrentPlayback, "GetCurrentPlayback");
                var playbackResponse = new CurrentPlaybackResponse();

                // Yields an empty string when the TV is not in "tv" mode or when the locator has
                // no part starting with "ch".
                var channelNumber = playbackResponse.GetChannelNumber(response);
                Logger.Debug(String.Format("GetCurrentProgramNumber is finished for {1}: Channel Number is {0}", channelNumber, _tvConnector.TvNumber));

                return channelNumber;
            }
            catch (Exception ex)
            {
                Logger.Error("GetCurrentProgramNumber: " + ex.Message);
                throw;
            }
        }
    }
}
