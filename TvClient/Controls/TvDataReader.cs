/*
 * Reads the TV's software version and MAC address with one GetDeviceData request. ReadData calls
 * ReadDeviceData, which sends the request, parses the XML and builds a DeviceDataResponse. The two
 * properties are set only after that succeeds, so a failed read leaves their earlier values in
 * place.
 */
using System;
using System.Net;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class TvDataReader : TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("TvDataReader");

        private readonly uint _tvNumber;
        public string MacAddress { get;private set; }
        public string SoftwareVersion { get;private set; }

        public TvDataReader(IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
            // Used only to name the TV in log and error messages.
            _tvNumber = tvConnector.TvNumber;
        }

        public void ReadData()
        {
            Logger.InfoFormat("Reading TV{0} Data", _tvNumber);
            var deviceDataResponse = ReadDeviceData();

            SoftwareVersion = deviceDataResponse.SoftwareVersion;
            MacAddress = deviceDataResponse.MacAddress;
        }

        private DeviceDataResponse ReadDeviceData()
        {
            try
            {
                var getDeviceData = this.ContentStringProvider.GetValueContentString(RequestType.GetDeviceData);
                var response = SendRequest(new System.Net.Http.StringContent(getDeviceData),
                                           RequestType.GetDeviceData.ToString(),
                                           Ip);

                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response);
                // DeviceDataResponse throws if either SW-Version or MAC-Address is missing, and
                // that exception lands in the catch below.
                return new DeviceDataResponse(xmlDoc);
            }
            catch (Exception ex)
            {
                // The rethrown exception adds the TV number but keeps only the original's message,
                // not the original exception itself.
                var strEx = string.Format("Could not read device (TV{0}) data!", _tvNumber);
                Logger.Error(strEx);
                throw new Exception(strEx + " " + ex.Message);
            }
        }
    }
}
