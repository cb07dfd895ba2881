/*
 * Reads the fcid and ClientId elements of a pairing reply. Both must exist, or GetElement throws
 * before TvConnector checks them for emptiness.
 */
using System.Xml;

namespace TvClient.Response
{
    class RequestAccessResponse : ResponseBase
    {
        public string Fcid { get; protected set; }
        public string ClientId { get; protected set; }

        public RequestAccessResponse(XmlDocument xmlDocument)
        {
            Fcid = GetElement("fcid", xmlDocument);
            ClientId = GetElement("ClientId", xmlDocument);
        }
    }
}
