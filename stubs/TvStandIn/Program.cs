// Starts the stand-in TV (see StandInTv.cs): arguments are the address to listen on, the software
// version, the MAC address and the parental-lock pin, each optional in that order.
using System;
using System.Net;
using System.Threading;

namespace TvStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            var tv = new StandInTv(address,
                                   args.Length > 1 ? args[1] : "1.2.3",
                                   args.Length > 2 ? args[2] : "02:00:00:00:00:01",
                                   args.Length > 3 ? args[3] : "1234");
            tv.Start();
            Console.WriteLine("Stand-in TV listening on {0}:{1} (TCP) and {0}:9 (UDP)", address, StandInTv.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
