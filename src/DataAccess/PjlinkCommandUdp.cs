using System;
using System.Net;
using System.Net.Sockets;

namespace WelmeTor.DataAccess
{
    public class PjlinkCommandUdp : UdpCommandRecevier
    {
        private const int UDP_PORT_NUMBER = 4352;
        public const string DEFAULT_BROADCAST_ADDRESS = "255.255.255.255";

        private readonly string _broadcastAddress;

        public PjlinkCommandUdp(string broadcastAddress = null) : base(UDP_PORT_NUMBER)
        {
            _broadcastAddress = broadcastAddress ?? DEFAULT_BROADCAST_ADDRESS;
        }

        protected override IPEndPoint GetBroadcastEndPoint()
        {
            // The address is parsed on each call, so an invalid one raises a FormatException here
            // rather than in the constructor.
            return new IPEndPoint(
                IPAddress.Parse(_broadcastAddress), 
                _port
            );
        }

        protected override string GetCommandString(PjCommand command)
        {
            if (command == PjCommand.Search)
            {
                return "%2SRCH";
            }

            return string.Empty;
        }

        public static string ExtractMacAddress(string response)
        {
            try
            {
                // %2ACKN=MAC address format is used
                if (response.StartsWith("%2ACKN="))
                {
                    // Everything after the "%2ACKN=" prefix is returned, trimmed. A null response
                    // throws inside the try and also yields an empty string.
                    return response.Substring("%2ACKN=".Length).Trim();
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Log.ZLogger.Warn($"MAC address extraction failed: {ex.Message}");
                return string.Empty;
            }
        }
    }
}
