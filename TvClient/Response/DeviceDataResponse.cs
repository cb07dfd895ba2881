/*
 * Reads the SW-Version and MAC-Address elements of a device-data reply as raw text. A missing
 * element throws ArgumentException from GetElement.
 */
using System.Xml;

namespace TvClient.Response
{
    public class DeviceDataResponse : ResponseBase
    {
        public string SoftwareVersion { get; private set; }
        public string MacAddress { get; private set; }

        public DeviceDataResponse(XmlDocument doc)
        {
            SoftwareVersion = GetElement("SW-Version", doc);
            MacAddress = GetElement("MAC-Address", doc);
        }
    }
}
