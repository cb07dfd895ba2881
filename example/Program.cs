// Example: does the KNX bridge's part, and no more, so the library can be seen driving a TV (the
// stand-in TV of stubs/TvStandIn here). Arguments: the TV's address (an IP address or a host name)
// and the TV number, 127.0.0.1 and 1 by default.
using System;
using System.Net;
using System.Threading;
using ErrorInformationHandler;
using TvClient;
using TvClient.Controls;

var address = args.Length > 0 ? args[0] : "127.0.0.1";
var tvNumber = args.Length > 1 ? uint.Parse(args[1]) : 1u;

ErrorPublisher.WriteErrorOnCoEventHandler += (sender, e) =>
    Console.WriteLine("Error {0} on TV{1}", ((InfoEventArg)e).ErrorCode, ((InfoEventArg)e).TvNumber);

var connector = IPAddress.TryParse(address, out var ip) ? new TvConnector(ip, tvNumber) : new TvConnector(address, tvNumber);
using var paired = new ManualResetEventSlim();
connector.InitConnectionEventHandler += (sender, e) => paired.Set();
Console.WriteLine("Pairing with TV{0} at {1} ...", tvNumber, address);
connector.TryConnectCyclically(null);
paired.Wait();
Console.WriteLine("Paired, client id {0}", connector.ClientId);

using (var control = new TvControl(connector))
{
    control.SwitchOnOff(true);
    Console.WriteLine("Switched on, GetCurrentStatus: {0}", control.GetCurrentStatus());
    Console.WriteLine("SetVolume(128) returned {0}", control.SetVolume(128));
    control.ZapToProgram(null, 2, null);
    Console.WriteLine("Zapped to channel 2 of the first favlist list, GetCurrentChannelNumber: {0}", control.GetCurrentChannelNumber());
    control.DisplayOsdText("Hello from the KNX bridge");
    // The OSD text goes out after 500 ms, together with any text given meanwhile.
    Thread.Sleep(1000);
    Console.WriteLine("Showed an OSD text");
    Console.WriteLine("GetCurrentSource: {0}", control.GetCurrentSource());
}
Console.WriteLine("Disposed the control");
