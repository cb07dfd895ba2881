/*
 * Base for the reply parsers, giving them one lookup of a named element in the TV's namespace.
 */
using System;
using System.Linq;
using System.Xml;
using log4net;

namespace TvClient.Response
{
    public class ResponseBase
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(ResponseBase));

        protected ResponseBase() { }

        protected string GetElement(string elementName, XmlDocument xmlDocument)
        {
            // Matches elements at any depth by local name in the ChannelLocatorFinder.Xmlns
            // namespace and uses the first match. If none is found, it logs the document's text
            // and throws ArgumentException.
            var node = xmlDocument.GetElementsByTagName(elementName, ChannelLocatorFinder.Xmlns);
            if (node.Count < 1)
            {
                var exceptionMsg = string.Format("Unable to parse xml: Could not get the element {0} form the TV response {1}", elementName, xmlDocument.InnerText);
                Logger.Error(exceptionMsg);
                throw new ArgumentException(exceptionMsg);
            }
            return node.Cast<XmlElement>().FirstOrDefault().InnerText;
        }
    }
}
