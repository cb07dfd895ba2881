/*
 * Holds the raw Result text of a start-application reply; StartApplicationControl treats "0" as
 * success.
 */
using System.Xml;

namespace TvClient.Response
{
    public class StartApplicationResponse : ResponseBase
    {
        public string Result { get; private set; }

        public StartApplicationResponse(XmlDocument doc)
        {
            Result = GetElement("Result", doc);
        }
    }
}
