/*
 * Extracts the mode, the source and the channel number from a current-playback XML reply.
 */
using System;
using System.Linq;
using System.Xml;
using log4net;

namespace TvClient.Response
{
    class CurrentPlaybackResponse : ResponseBase
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(CurrentPlaybackResponse));
        public string ChannelNumber { get; protected set; }
        public string CurrentSource { get; protected set; }

        public string GetMode(XmlDocument xmlDocument)
        {
            // Same lookup as ResponseBase.GetElement, but for Mode and public, so callers can
            // check the mode before asking for more.
            var node = xmlDocument.GetElementsByTagName("Mode", ChannelLocatorFinder.Xmlns);
            if (node.Count < 1)
            {
                var exceptionMsg = string.Format("Unable to parse xml: Could not get the element {0} form the TV response {1}", "Source or Mode" , xmlDocument.InnerText);
                Logger.Error(exceptionMsg);
                throw new ArgumentException(exceptionMsg);
            }
            return node.Cast<XmlElement>().FirstOrDefault().InnerText;
        }

        public string GetCurrentSource(XmlDocument doc)
        {
            if (GetMode(doc) == "browser")
                return "browser";

            var locator = GetElement("Locator", doc);
            var source = locator.Replace("channel://", "").Split(':').ElementAt(1);
            
            if (source.Contains("-"))
                return "TV";
            else
                return source;
        }

        public string GetChannelNumber(XmlDocument doc)
        {
            if (GetMode(doc) != "tv")
                return String.Empty;

            var locator = GetElement("Locator", doc);
            var program = locator.Replace("channel://", "").Split(':');

            if (program.Length > 1 && program[1].StartsWith("ch"))
                return program[0];

            return String.Empty;
        }
    }
}
