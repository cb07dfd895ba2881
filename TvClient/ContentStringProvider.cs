/*
 * Builds the SOAP 1.1 request bodies sent to the TV, one method per operation. Each method fills a
 * fixed envelope template with string.Format, inserting the fcid and client id given to the
 * constructor plus the call's own arguments. GetPairingContentString is the one exception: it uses
 * a literal fcid and takes the client id as a parameter. Arguments are inserted as they are,
 * without XML escaping, so callers must supply text that is already valid inside an element or a
 * quoted attribute. The class only formats strings and sends nothing itself.
 */
namespace TvClient
{
    public class ContentStringProvider
    {
        private readonly string _clientId;
        private readonly string _cfid;

        public ContentStringProvider(string cfid, string clientId)
        {
            _clientId = clientId;
            _cfid = cfid;
        }

        /// <summary>
        /// Placeholders follow argument order, not element order. deviceType is {0}, deviceName
        /// {1}, deviceUuid {2}, requesterName {3}, and the id parameter is {4}. ClientId comes from
        /// the id parameter rather than the stored _clientId, and fcid is a literal written into
        /// the template instead of _cfid.
        /// </summary>
        public string GetPairingContentString(string id, string deviceType, string deviceName, string deviceUuid,
            string requesterName)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:RequestAccess>" +
                                 "<ltv:fcid>123456789</ltv:fcid>" +
                                 "<ltv:ClientId>{4}</ltv:ClientId>" +
                                 "<ltv:DeviceType>{0}</ltv:DeviceType>" +
                                 "<ltv:DeviceName>{1}</ltv:DeviceName>" +
                                 "<ltv:DeviceUUID>{2}</ltv:DeviceUUID>" +
                                 "<ltv:RequesterName>{3}</ltv:RequesterName>" +
                                 "</ltv:RequestAccess>" +
                                 "</env:Body>" +
                                 "</env:Envelope>", deviceType, deviceName, deviceUuid, requesterName,
                id);
        }

        /// <summary>
        /// Sends one input sequence holding a press and then a release of the same key; {2} appears
        /// twice, so both events carry the same rcKeyValue.
        /// </summary>
        public string GetRcKeyContentString(string rcKeyValue)
        {
            return
                string.Format(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                    "<env:Body>" +
                    "<ltv:InjectRCKey>" +
                    "<fcid >{0}</fcid>" +
                    "<ClientId>{1}</ClientId>" +
                    "<InputEventSequence>" +
                    "<RCKeyEvent alphabet=\"l2700\" value=\"{2}\" mode=\"press\"/>" +
                    "<RCKeyEvent alphabet=\"l2700\" value=\"{2}\" mode=\"release\"/>" +
                    "</InputEventSequence>" +
                    "</ltv:InjectRCKey>" +
                    "</env:Body> </env:Envelope>", _cfid, _clientId, rcKeyValue);
        }

        /// <summary>
        /// The operation element is named by requestType: string.Format calls the enum's ToString,
        /// so for an enum value the element becomes its member name. Those member names must
        /// therefore match the TV's operation names exactly. The given value goes into the Value
        /// element unchanged.
        /// </summary>
        public string SetValueContentString(string value, RequestType requestType)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:{3}>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<Value>{2}</Value>" +
                                 "</ltv:{3}>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId, value,
                requestType);
        }

        /// <summary>
        /// Same template as SetValueContentString without a Value element. Placeholder {2} is the
        /// operation name, taken from requestType's name.
        /// </summary>
        public string GetValueContentString(RequestType requestType)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:{2}>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "</ltv:{2}>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId, requestType);
        }

        /// <summary>
        /// Asks for at most 10 channel lists starting at index 0. ChannelLocatorFinder builds its
        /// name map from this reply, so any lists past the tenth never reach that map.
        /// </summary>
        public string GetListOfChannelList()
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:GetListOfChannelLists>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<QueryParameters>" +
                                 "<Range startIndex=\"0\" maxItems=\"10\"/>" +
                                 "</QueryParameters>" +
                                 "</ltv:GetListOfChannelLists>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId);
        }

        /// <summary>
        /// maxItems is fixed at 1, so the reply holds at most the one channel at startIndex.
        /// ChannelLocatorFinder relies on this and takes the first ResultItemReference as the
        /// wanted channel.
        /// </summary>
        public string GetChannelList(string channelListViewId, uint startIndex)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:GetChannelList>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<ChannelListView>{2}</ChannelListView>" +
                                 "<QueryParameters>" +
                                 "<Range startIndex=\"{3}\" maxItems=\"1\"/>" +
                                 "</QueryParameters>" +
                                 "</ltv:GetChannelList>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId, channelListViewId, startIndex);
        }

        /// <summary>
        /// The uuid is placed inside a double-quoted attribute, so it must not itself contain a
        /// double quote.
        /// </summary>
        public string GetMediaItem(string mediaItemUuid)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:GetMediaItem>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<MediaItemReference mediaItemUuid=\"{2}\" />" +
                                 "</ltv:GetMediaItem>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId, mediaItemUuid);
        }

        /// <summary>
        /// Player is fixed to "tv". The locator is the string that ChannelLocatorFinder.FindLocator
        /// reads from a media item.
        /// </summary>
        public string ZapToMedia(string locator)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:ZapToMedia>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<Player>tv</Player>" +
                                 "<Locator>{2}</Locator>" +
                                 "</ltv:ZapToMedia>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId,
                locator);
        }

        /// <summary>
        /// Player is fixed to 0 here, unlike the "tv" used in ZapToMedia.
        /// </summary>
        public string GetNextEvent()
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:GetNextEvent>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<Player>0</Player>" +
                                 "</ltv:GetNextEvent>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId);
        }

        /// <summary>
        /// The message text goes into the namespaced InputText element of a SetActionField request.
        /// </summary>
        public string SetOSDMessage(string osdMessage)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:SetActionField>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<ltv:InputText>{2}</ltv:InputText>" +
                                 "</ltv:SetActionField></env:Body></env:Envelope>", _cfid, _clientId, osdMessage);
        }

        /// <summary>
        /// The same pin is written into both the LockAgeRelated and LockAll elements. lockAll fills
        /// both the lockAll and lockAllDaily attributes through placeholder {5}. lockAllDailyStart
        /// and lockAllDailyEnd are always 0. Example: a pin of 1234 with lockAgeRelated 1, lockAge
        /// 12 and lockAll 0 gives lockAge="12" and lockAll="0" lockAllDaily="0".
        /// </summary>
        public string SetParentalLockAgeRelated(string pin, int lockAgeRelated, uint lockAge, uint lockAll)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:ParentalLock>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<ltv:LockParameters>" +
                                 "<LockAgeRelated pin=\"{2}\" lockAgeRelated=\"{3}\" lockAge=\"{4}\"/>" +
                                 "<LockAll pin=\"{2}\" lockAll=\"{5}\" lockAllDaily=\"{5}\" lockAllDailyStart=\"0\" lockAllDailyEnd=\"0\"/>" +
                                 "</ltv:LockParameters>" +
                                 "</ltv:ParentalLock>" +
                                 "</env:Body> </env:Envelope>", _cfid, _clientId, pin, lockAgeRelated, lockAge,
                lockAll);
        }

        /// <summary>
        /// The int value is formatted with the current culture's default integer formatting.
        /// </summary>
        public string SetSettingString(string propertyName, int value)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:SetSetting>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<Name>{2}</Name>" +
                                 "<Value>{3}</Value>" +
                                 "</ltv:SetSetting></env:Body> </env:Envelope>", _cfid, _clientId, propertyName, value);
        }

        /// <summary>
        /// Application is fixed to "browser", and the url becomes the ContentURI.
        /// </summary>
        public string SetStartApplication(string url)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ltv=\"urn:loewe.de:RemoteTV:Tablet\">" +
                                 "<env:Body>" +
                                 "<ltv:ZapToApplication>" +
                                 "<fcid>{0}</fcid>" +
                                 "<ClientId>{1}</ClientId>" +
                                 "<Application>browser</Application>" +
                                 "<ContentURI>{2}</ContentURI>" +
                                 "</ltv:ZapToApplication></env:Body> </env:Envelope>", _cfid, _clientId, url);
        }
    }
}
