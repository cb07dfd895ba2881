/*
 * Shows on-screen text on the TV and merges texts that arrive close together into one request.
 * DisplayAllOsdText appends to a shared buffer under _lock and, if no send is pending, starts a
 * task that waits 500 ms and then calls DisplayOsdText. That method swaps the buffer out and
 * clears _task under the same lock, then HTML-encodes the text and sends it as SetActionField.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using ErrorInformationHandler;
using log4net;
using TvClient.Response;

namespace TvClient.Controls
{
    public class OsdControl : TvHttpClient
    {
        private readonly TvConnector _tvConnector;
        private Task _task;
        private static readonly ILog Logger = log4net.LogManager.GetLogger("OsdControl");
        /// <summary>
        /// Guards _text and _task, which are always read and changed together.
        /// </summary>
        private object _lock = new object();
        private string _text = string.Empty;

        public OsdControl(System.Net.IPAddress tvIp, TvConnector tvConnector) : base(tvIp, tvConnector)
        {
            _tvConnector = tvConnector;
        }

        /// <summary>
        /// Text appended after the pending send has taken the buffer starts the next batch.
        /// </summary>
        public void DisplayAllOsdText(string text)
        {
            lock (_lock)
            {
               _text += text;
               // Example: "A" at 0 ms starts a task, and "B" at 200 ms only appends, so about 500
               // ms after the first call one request carries "AB".
               if(_task == null)
                   _task = Task.Factory.StartNew(() =>
                   {
                       System.Threading.Thread.Sleep(500);
                       DisplayOsdText();
                   });
            }
        }
        private void DisplayOsdText()
        {
            var textToShow = string.Empty;
            lock(_lock)
            {
                textToShow = _text;
                _text = string.Empty;
                _task = null;
            }

           
            try
            {
                     var safeText = HttpUtility.HtmlEncode(textToShow);
                     var requestString = this.ContentStringProvider.SetOSDMessage(safeText);
                     var response = SendRequest(new StringContent(requestString), "SetActionField", Ip);

                     if(string.IsNullOrEmpty(response))
                         throw new Exception(string.Format("Could not display OSD text! Response is empty (SendRequest of sending the text {0})", textToShow));
            }
            catch (Exception exception)
            {
                // Errors stop here: they are logged and published as ExecuteCmd for this TV, not
                // rethrown, because this runs on the task after the caller has already returned.
                Logger.Error(exception.Message);
                ErrorInformationHandler.ErrorPublisher.Raise(this, ErrorCodes.ExecuteCmd, _tvConnector.TvNumber);
            }
        }
    }
}
