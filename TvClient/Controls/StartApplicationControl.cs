/*
 * Asks the TV to start an application at a URL through a ZapToApplication request, and reports
 * success when the reply's Result is "0".
 */
using System;
using System.Net.Http;
using System.Web;
using System.Xml;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class StartApplicationControl : TvHttpClient
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger("OsdControl");
       
        public StartApplicationControl(System.Net.IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
        }

         public bool StartApplication(string url)
         {
             try
             {
                 // The URL is HTML-encoded before it goes into the request body, so "a&b" is sent
                 // as "a&amp;b".
                 var safeUrl = HttpUtility.HtmlEncode(url);
                 var zapToApplication = this.ContentStringProvider.SetStartApplication(safeUrl);
                 var response = SendRequest(new StringContent(zapToApplication), "ZapToApplication", Ip);
                 var doc = new XmlDocument();
                 doc.XmlResolver = null;
                 doc.LoadXml(response);
                 var startApplicationResponse = new StartApplicationResponse(doc);
                 return startApplicationResponse.Result == "0";
             }
             catch (Exception exception)
             {
                 Logger.Error(exception.Message);
                 // Failures, including a reply with no Result element, come back as a new
                 // exception holding the original's full text.
                 throw new Exception(exception.ToString());
             }
         }
    }
}
