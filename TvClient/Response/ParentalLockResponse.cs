/*
 * Holds the raw text of the Result element from a parental-lock reply.
 */
using System.Xml;

namespace TvClient.Response
{
    public class ParentalLockResponse : ResponseBase
    {
        public string Result { get; private set; }

        public ParentalLockResponse(XmlDocument doc)
        {
            Result = GetElement("Result", doc);
        }
    }
}
