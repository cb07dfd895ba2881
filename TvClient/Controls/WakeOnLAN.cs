using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

namespace TvClient.Controls
{
    public static class WakeOnLAN
    {
        /// <summary>
        /// The address that the packet goes to; by default the UDP broadcast, hence there is no
        /// need to know the remote machine's IP.
        /// </summary>
        public static IPAddress TargetAddress { get; set; } = IPAddress.Broadcast;

        /// <summary>
        /// WOL packet is sent to TargetAddress on UDP port 9.
        /// </summary>
        public static void SendMagicPacket(byte[] macAddress)
        {
            using (var client = new UdpClient())
            {
                // Connect on UDP only sets the default target for Send; nothing is exchanged with
                // the network.
                client.Connect(TargetAddress, 9);
                //magic packet has a 102 Byte length sequence
                var packet = new byte[102];
                //starts with FF FF FF FF FF FF
                for (var i = 0; i < 6; i++)
                {
                    packet[i] = 0xFF;
                }
                //then with 16 repetitions of the mac address
                for (var i = 1; i <= 16; i++)
                {
                    // Bytes 6..101 hold the MAC 16 times; macAddress needs at least 6 bytes, or
                    // this throws.
                    for (var j = 0; j < 6; j++)
                        packet[i*6 + j] = macAddress[j];
                }
                client.Send(packet, packet.Length);
            }
        }

        public static void SendMagicPacket(string macAddress)
        {
            // Accepts ':' or '-' separators, e.g. "00-11-22-33-44-55"; each part is parsed as hex
            // and throws if it is not.
            SendMagicPacket(macAddress.Split(':', '-').Select(m => Byte.Parse(m, NumberStyles.AllowHexSpecifier)).ToArray());
        }
    }
}
