/*
 * Broadcasts text commands over UDP and listens for replies on a local port, with subclasses
 * supplying the command text and the target endpoint. Open must run before Send or ReceiveAsync:
 * it creates one broadcast-enabled client for sending and a second client bound to the port for
 * receiving. Send turns a command into a CR-terminated ASCII datagram, and Close or Dispose
 * releases both clients.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WelmeTor.Log;

namespace WelmeTor.DataAccess
{
    public abstract class UdpCommandRecevier : IDisposable
    {
        protected int _port;
        protected UdpClient _udpClient;
        protected UdpClient _udpReceiveClient;

        protected abstract string GetCommandString(PjCommand command);

        protected abstract IPEndPoint GetBroadcastEndPoint();

        protected UdpCommandRecevier(int port)
        {
            _port = port;
        }

        public virtual bool Open()
        {
            try
            {
                // Any earlier clients are closed first, so calling Open again does not leave a
                // stale socket holding the port.
                if (_udpClient != null)
                {
                    _udpClient.Close();
                }

                if (_udpReceiveClient != null)
                {
                    _udpReceiveClient.Close();
                }

                // UDP client for sending
                _udpClient = new UdpClient();
                _udpClient.EnableBroadcast = true;

                // UDP client for receiving - must bind to the local port
                _udpReceiveClient = new UdpClient();
                // ReuseAddress must be set before Bind, because it has no effect on a socket that
                // is already bound.
                _udpReceiveClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _udpReceiveClient.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
                _udpReceiveClient.Client.ReceiveTimeout = 100;

                ZLogger.Info($"UDP client bound to port {_port} for receiving responses");
                return true;
            }
            catch (Exception e)
            {
                ZLogger.Warn("UDP Open failed: " + e.Message);
                ZLogger.Warn(e.StackTrace);
                // Failures such as the port already being in use come back as false rather than as
                // an exception.
                return false;
            }
        }

        public virtual void Close()
        {
            try
            {
                if (_udpClient != null)
                {
                    _udpClient.Close();
                    // Setting the fields to null makes a repeated Close, including one through
                    // Dispose, do nothing.
                    _udpClient = null;
                }

                if (_udpReceiveClient != null)
                {
                    _udpReceiveClient.Close();
                    _udpReceiveClient = null;
                }
            }
            catch (Exception e)
            {
                ZLogger.Warn("UDP Close Error: " + e.Message);
                ZLogger.Warn(e.StackTrace);
            }
        }

        public void Send(PjCommand command)
        {
            try
            {
                string commandStr = GetCommandString(command);

                // Add CR terminator
                commandStr += "\r";

                // Encoding.ASCII replaces non-ASCII characters with '?', so command text must be
                // plain ASCII.
                byte[] sendData = Encoding.ASCII.GetBytes(commandStr);

                // Use endpoint supplied by the subclass for UDP broadcast
                IPEndPoint endPoint = GetBroadcastEndPoint();
                // If Open has not run, _udpClient is null, and the catch below logs the resulting
                // exception instead of letting it reach the caller.
                _udpClient.Send(sendData, sendData.Length, endPoint);

                ZLogger.Trace("UDP Broadcast sent: " + commandStr);
            }
            catch (Exception e)
            {
                ZLogger.Warn("UDP Send failed: " + e.Message);
                ZLogger.Warn(e.StackTrace);
            }
        }

        public async Task<UdpReceiveResult> ReceiveAsync()
        {
            // Unlike Send, this method lets errors reach the caller, including when the receive
            // client has been closed or never opened.
            return await _udpReceiveClient.ReceiveAsync();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
    }
}
