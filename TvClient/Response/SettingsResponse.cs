/*
 * Parses the WolEnable and WolInteractive elements into flags, each true only when its text is
 * exactly "1". Both elements must be present.
 */
using System.Xml;
using log4net;

namespace TvClient.Response
{
    public class SettingsResponse : ResponseBase
    {
        public bool IsWolEnabled { get; private set; }
        public bool IsWolInteractiveEnabled { get; private set; }

        public SettingsResponse(XmlDocument xmlDocument)
        {
            IsWolEnabled = GetElement("WolEnable", xmlDocument) == "1" ? true : false;
            IsWolInteractiveEnabled = GetElement("WolInteractive", xmlDocument) == "1" ? true : false;
        }
    }
}
