/*
 * Sets and reads the TV's absolute volume through SOAP requests built by ContentStringProvider. It
 * converts between the 0..99 scale used by callers and the wire format, which carries the level
 * multiplied by 10000. Failures are logged and propagated as exceptions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    /// <summary>
    /// Controlling the volume of the tv.
    /// </summary>
    internal class VolumeControl : TvHttpClient
    {
        private static readonly ILog Logger = LogManager.GetLogger("TvClient");
        
        public VolumeControl(IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
        }

        /// <summary>
        /// Sets the volume of the tv to the given absolute value.
        /// </summary>
        /// <param name="value">Between 0 .. 99.</param>
        public void SetVolumeAbsolute(byte value)
        {
            // This check sits outside the try, so the ArgumentOutOfRangeException reaches the
            // caller unwrapped.
            if (value > 99)
            {
                throw new ArgumentOutOfRangeException("value", value, string.Format("only values between 0 .. 99 are allowed"));
            }
            try
            {
                // Appending four zeros multiplies by 10000, e.g. 42 becomes "420000".
                var contentString = ContentStringProvider.SetValueContentString(string.Format("{0}0000", value),
                                                                                RequestType.SetVolume);
                var returnValue = SendRequest(new StringContent(contentString), "SetVolume", Ip);

                if (string.IsNullOrEmpty(returnValue))
                {
                    throw new Exception("Could not set volume absolute!");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure, including an empty reply, is logged and rethrown as a plain
                // Exception whose message is the full text of the original.
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Gets the current volume state
        /// </summary>
        /// <returns></returns>
        public byte GetVolume()
        {
            try
            {
                var contentString = ContentStringProvider.GetValueContentString(RequestType.GetVolume);
                var returnValue = SendRequest(new StringContent(contentString), "GetVolume", Ip);
                var responseDocument = new XmlDocument();
                responseDocument.LoadXml(returnValue);
                var volumeResponse = new VolumeResponse(responseDocument);
                // Integer division reverses the scaling, e.g. "420000" gives 42.
                return (byte)(Convert.ToInt32(volumeResponse.VolumeState) / 10000);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw;
            }
        }
    }
}
