/*
 * Sends a SOAP POST over a raw TCP connection to port 905 of the given address and returns the
 * reply body. The request is built by hand and written in one call. The reply is read in two
 * phases: first into a 512-byte buffer until the blank line ending the headers arrives, then into
 * a buffer sized from Content-Length. A non-200 reply, or a connection closed before the headers
 * end, yields an empty string.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using log4net;

namespace TvClient.Controls
{
    public class OurHttpClient
    {
        private static readonly ILog Logger = LogManager.GetLogger("OurHttpClient");
        /// <summary>
        /// Shared by all instances: it is set once a slow connect is logged and cleared only by a
        /// successful Connect, so a run of slow failing connects logs a single error.
        /// </summary>
        private static bool errorLogged = false;

        public string SendHttpPOST(IPAddress ip, string soapAction, string body)
        {
            var bodyByte = Encoding.UTF8.GetBytes(body);
            var headerEnd = "\r\n\r\n";
            // Content-Length counts the UTF-8 bytes of the body rather than its characters, so it
            // is taken from bodyByte.
            var header = "POST /loewe_tablet_0001  HTTP/1.1\r\nSOAPAction: " + soapAction +
                         "\r\nHost: " + ip +
                         "\r\nConnection: Keep-Alive\r\nAccept-Encoding: gzip,deflate\r\nContent-Type: text/xml;charset=UTF-8\r\nContent-Length: " +
                         bodyByte.Length + headerEnd;
            using (var tcpClient = new TcpClient())
            {
                tcpClient.SendTimeout = 2000;
                tcpClient.ReceiveTimeout = 2000;

                var stopWatch = Stopwatch.StartNew();
                try
                {
                    tcpClient.Connect(ip, 905);
                    errorLogged = false;
                }
                finally
                {
                    stopWatch.Stop();

                    if (stopWatch.ElapsedMilliseconds > 1000 && !errorLogged)
                    {
                        Logger.ErrorFormat("connect to Tv {0} took {1}ms", ip, stopWatch.ElapsedMilliseconds);
                        errorLogged = true;
                    }
                }
                using (var tcpStream = tcpClient.GetStream())
                {
                    tcpStream.ReadTimeout = 2000;
                    tcpStream.WriteTimeout = 2000;

                    bodyByte = Encoding.UTF8.GetBytes(header + body);
                    //http Post with body + header
                    tcpStream.Write(bodyByte, 0, bodyByte.Length);
                    tcpStream.Flush();

                    //Getting Answer
                    bodyByte = new byte[512];
                    var content = string.Empty;
                    var totalBytes = 0;
                    int bytes;
                    do
                    {
                        // Each read appends after the bytes already held; a zero-byte read means
                        // the peer closed before the headers ended.
                        bytes = tcpStream.Read(bodyByte, totalBytes, bodyByte.Length - totalBytes);
                        if (bytes == 0)
                        {
                            return string.Empty;
                        }
                        totalBytes += bytes;
                        content = Encoding.UTF8.GetString(bodyByte, 0, totalBytes);
                    } while (!content.Contains(headerEnd));

                    if (content.Contains("200 OK"))
                    {
                        var contentLength = "Content-Length:";
                        // LastIndexOf picks the final Content-Length header, and the value runs to
                        // the next CRLF and is trimmed, e.g. "Content-Length: 345" gives 345.
                        var index = content.LastIndexOf(contentLength) + contentLength.Length;
                        var lengthString = content.Substring(index, content.IndexOf("\r\n", index) - index).Trim();
                        var contentLen = Convert.ToInt16(lengthString);

                        var responseBody = new byte[contentLen];

                        // Body bytes that arrived together with the headers are moved to the start
                        // of responseBody; e.g. 300 bytes read with the headers ending at 200
                        // copies 100, and reading then continues at offset 100.
                        if (content.IndexOf(headerEnd) + headerEnd.Length != content.Length)
                        {
                            var bodyStart = content.IndexOf(headerEnd) + headerEnd.Length;
                            Array.Copy(bodyByte, bodyStart, responseBody, 0, totalBytes - bodyStart);
                            totalBytes -= bodyStart;
                        }
                        else
                        {
                            totalBytes = 0;
                        }
                        do
                        {
                            // Stops once the declared length is reached or the stream ends, and
                            // the decoded result holds only the bytes actually received.
                            bytes = tcpStream.Read(responseBody, totalBytes, contentLen - totalBytes);
                            totalBytes += bytes;
                        } while ((bytes != 0) && (totalBytes < contentLen));
                        tcpStream.Close();

                        return Encoding.UTF8.GetString(responseBody, 0, totalBytes);
                    }
                    return string.Empty;
                }
            }
        }
    }
}
