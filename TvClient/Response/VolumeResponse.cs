/*
 * Holds the raw text of the Value element from a volume reply, unparsed.
 */
using System.Xml;

namespace TvClient.Response
{
    public class VolumeResponse : ResponseBase
    {
        public string VolumeState { get; protected set; }

        public VolumeResponse(XmlDocument xmlDocument)
        {
            VolumeState = GetElement("Value", xmlDocument);
        }
    }
}
