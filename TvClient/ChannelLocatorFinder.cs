/*
 * Turns a channel number on a chosen channel list into the TV's locator string by chaining SOAP
 * requests through the inherited SendRequest. The constructor fetches the list of channel lists
 * once and builds a map from view id to list name. ValidateAndUpdateChannelViewId uses that map to
 * pick a view id: first the configured list name, then the given id, then the first id starting
 * with "favlist". FindLocator asks that view for the single entry at position value - 1, reads its
 * mediaItemUuid, fetches that media item and returns the text of its first Locator element.
 * Request failures are logged and rethrown, and an empty channel list gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using log4net;
using TvClient.Controls;
using System.Net;
using System.Net.Http;
using System.Web;

namespace TvClient
{
    public class ChannelLocatorFinder : TvHttpClient
    {
        private static readonly ILog Logger = LogManager.GetLogger("ChannelLocatorFinder");
        /// <summary>
        /// Namespace URI passed to every GetElementsByTagName lookup on the replies, so elements in
        /// any other namespace are not matched.
        /// </summary>
        internal static readonly string Xmlns = "urn:loewe.de:RemoteTV:Tablet";

        private readonly string _channelListName;
        /// <summary>
        /// Channel number as counted from 1; requests use value - 1 as the zero-based start index,
        /// so channel 5 asks for index 4.
        /// </summary>
        private readonly uint _value;
        /// <summary>
        /// Keyed by the View text of each channel list, with its Name as the value; Add throws if
        /// the TV reports the same View twice.
        /// </summary>
        private readonly Dictionary<String, String> _uuidsToNameMap = new Dictionary<string, string>();
        private readonly XmlDocument _listOfChannelListResp;

        public ChannelLocatorFinder(string channelListName, uint value, TvConnector tvConnector, IPAddress ip) : base(ip, tvConnector)
        {
            _channelListName = channelListName;
            _value = value;
            // Must run before InitChannelUuidToChannelNameMap, which reads this reply; a failed
            // request rethrows out of the constructor, so no instance exists without the reply.
            _listOfChannelListResp = GetListOfChannelLists();
            InitChannelUuidToChannelNameMap();
        }

        /// <summary>
        /// The uuid is a channel list view id, not a channel id. Returns null when the list has no
        /// entry at the requested position or the entry has no mediaItemUuid attribute.
        /// </summary>
        public string FindLocator(string uuid)
        {
            var channelList = GetChannelList(uuid);
            var mediaItemUuid = GetMediaItemUuid(channelList);
            if (string.IsNullOrEmpty(mediaItemUuid))
            {
                return null;
            }

            var mediaItem = GetMediaItem(mediaItemUuid);
            return GetChannelLocator(mediaItem);
        }

        private XmlDocument GetListOfChannelLists()
        {
            try
            {
                var requestStr = ContentStringProvider.GetListOfChannelList();
                var resp = SendRequest(new StringContent(requestStr), "GetListOfChannelLists", Ip);
                var respDoc = new XmlDocument();
                respDoc.LoadXml(resp);
                return respDoc;
            }
            catch (Exception)
            {
                Logger.Error("Could not get List of channel lists!");
                throw;
            }
        }

        /// <summary>
        /// Example: with a configured name of "Sport" that matches a list, that list's id is
        /// returned and the uuid argument is ignored. Otherwise the uuid is kept if it is a known
        /// view id. Failing both, the first "favlist" id is returned, or null if there is none.
        /// </summary>
        public string ValidateAndUpdateChannelViewId(string uuid)
        {
            var uuidOfChannelListPerName = GetUuidOfChannelListPerName();
            if (!string.IsNullOrEmpty(uuidOfChannelListPerName))
            {
                return uuidOfChannelListPerName;
            }

            return IsUuidAvailableInChannelLists(uuid) ? uuid : GetFirstFavoritChannelListUuid();
        }

        private string GetFirstFavoritChannelListUuid()
        {
            // "First" means first in the dictionary's enumeration order.
            return _uuidsToNameMap.Keys.FirstOrDefault(k => k.StartsWith("favlist"));
        }

        private XmlDocument GetChannelList(string channelViewId)
        {
            try
            {
                // For value 1 this requests start index 0 with maxItems 1, as built by
                // ContentStringProvider.GetChannelList.
                var requestStr = ContentStringProvider.GetChannelList(channelViewId, _value - 1);
                var resp = SendRequest(new StringContent(requestStr), "GetChannelList", Ip);
                var respDoc = new XmlDocument();
                respDoc.LoadXml(resp);
                return respDoc;
            }
            catch (Exception e)
            {
                Logger.Error("GetChannelList channelViewId: " + channelViewId + "ExceptionMessage: " + e.Message);
                throw;
            }
        }

        // gets the UUID of the channel via its number on the channel list
        private string GetMediaItemUuid(XmlDocument xmlDoc)
        {
            var elementsByTagName = xmlDoc.DocumentElement.GetElementsByTagName("ResultItemReference", Xmlns);
            if (elementsByTagName.Count == 0)
            {
                Logger.Error("No channels found under the configured channel list!");
                return null;
            }

            // GetChannelList asked the TV for just the entry at index value - 1, so the reply's
            // first entry is the channel.
            var resultItemReference =
                elementsByTagName.Cast<XmlElement>()
                    .First();

            if (resultItemReference == null)
            {
                Logger.Error("No channel found with the given channel number!");
                return null;
            }
            
            // GetAttribute gives an empty string when the attribute is absent, and FindLocator
            // treats that the same as null.
            return resultItemReference.GetAttribute("mediaItemUuid");
        }

        //gets the detailed information about the channel
        private XmlDocument GetMediaItem(string uuid)
        {
            try
            {
                var requestStr = ContentStringProvider.GetMediaItem(uuid);
                var resp = SendRequest(new StringContent(requestStr), "GetMediaItem", Ip);
                var respDoc = new XmlDocument();
                respDoc.LoadXml(resp);
                return respDoc;
            }
            catch (Exception)
            {
                Logger.Error("Could not get media item!");
                throw;
            }
        }

        // gets the locator from the channel information a.k.a media item
        private string GetChannelLocator(XmlDocument xmlDoc)
        {
            var resultItemDetailsLocators = xmlDoc.DocumentElement.GetElementsByTagName("Locator", Xmlns);
            
            // Only the first Locator element in the media item reply is used.
            return resultItemDetailsLocators.Cast<XmlElement>().FirstOrDefault().InnerText;
        }

        private void InitChannelUuidToChannelNameMap()
        {
            var elementsByTagName = _listOfChannelListResp.DocumentElement.GetElementsByTagName("ResultItemChannelList", Xmlns);
            if (elementsByTagName.Count == 0)
            {
                Logger.Error("The list of channel lists is empty!");
                return;
            }

            var resultItemEnumerable =
                elementsByTagName.Cast<XmlElement>();

            // Each ResultItemChannelList is expected to carry a View and a Name child; the first
            // of each is taken.
            foreach (var resultItem in resultItemEnumerable)
            {
                var uuid = resultItem.GetElementsByTagName("View", Xmlns).Cast<XmlElement>().FirstOrDefault().InnerText;
                var channelListName = resultItem.GetElementsByTagName("Name", Xmlns).Cast<XmlElement>().FirstOrDefault().InnerText;
                _uuidsToNameMap.Add(uuid, channelListName);
            }
        }

        private string GetUuidOfChannelListPerName()
        {
            // Both names go through the same HtmlEncode, so the test amounts to an exact,
            // case-sensitive match of the plain names.
            var encodedChannelListName = HttpUtility.HtmlEncode(_channelListName);
            foreach (var value in _uuidsToNameMap.Values)
            {
                if (HttpUtility.HtmlEncode(value) == encodedChannelListName)
                {
                    // Finds the key for the matched name; if two lists share that name, the first
                    // in enumeration order wins.
                    var keyPair = _uuidsToNameMap.FirstOrDefault(u => u.Value == value);
                    return keyPair.Key;
                }
            }

            // Returns empty rather than null for no match; the caller tests with IsNullOrEmpty, so
            // both mean the same.
            return string.Empty;
        }

        private bool IsUuidAvailableInChannelLists(string uuid)
        {
            return _uuidsToNameMap.Keys.Any(k => k == uuid);
        }
    }
}
