/*
 * Parses a mute reply: IsMute is true only when the Value element is exactly "1".
 */
using System.Xml;

namespace TvClient.Response
{
    class MuteResponse : ResponseBase
    {
        public bool IsMute { get; protected set; }

        public MuteResponse(XmlDocument xmlDocument)
        {
            IsMute = (GetElement("Value", xmlDocument) == "1") ? true : false;
        }
    }
}
