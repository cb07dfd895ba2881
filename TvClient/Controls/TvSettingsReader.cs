/*
 * Reads the TV's Wol settings and can switch WolInteractive off. ReadSetting sends GetSettings,
 * parses the reply into a SettingsResponse and copies its two flags into properties.
 * DeactivateWolInteractive sends SetSetting with WolInteractive set to 0 and checks that flag in
 * the reply.
 */
using System;
using System.Net;
using System.Net.Http;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class TvSettingsReader : TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("TvSettingsReader");

        public bool IsWolEnabled { get; private set; }
        public bool IsWolInteractiveEnabled { get; private set; }

        public TvSettingsReader(IPAddress tvIp, TvConnector tvConnector)
            : base(tvIp, tvConnector)
        {
        }

        public void ReadSetting()
        {
            // If Read throws, both properties keep their earlier values.
            var response = Read();

            IsWolEnabled = response.IsWolEnabled;
            IsWolInteractiveEnabled = response.IsWolInteractiveEnabled;
        }

        private SettingsResponse Read()
        {
            try
            {
                var getSettings = this.ContentStringProvider.GetValueContentString(RequestType.GetSettings);
                var response = SendRequest(new StringContent(getSettings), RequestType.GetSettings.ToString(), Ip);

                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response);
                // SettingsResponse needs both WolEnable and WolInteractive in the reply. If either
                // is missing it throws ArgumentException, which is logged here and rethrown.
                return new SettingsResponse(xmlDoc);
            }
            catch (Exception)
            {
                Logger.Error("Could not read tv setting!");
                throw;
            }
        }

        public bool DeactivateWolInteractive()
        {
            try
            {
                var deactivateWolInteractive = this.ContentStringProvider.SetSettingString("WolInteractive", 0);
                var response = SendRequest(new StringContent(deactivateWolInteractive), "SetSetting", Ip);

                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response);
                var responseObj = new SettingsResponse(xmlDoc);

                // Success means the reply no longer reports WolInteractive as "1".
                // IsWolInteractiveEnabled on this object is not updated; ReadSetting refreshes it.
                return responseObj.IsWolInteractiveEnabled == false;
            }
            catch (Exception)
            {
                Logger.Error("Could not deactivate WolInteractive");
                throw;
            }
        }
    }
}
