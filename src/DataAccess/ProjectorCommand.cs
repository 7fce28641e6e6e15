/*
 * TCP clients that send text commands to projectors and turn the replies into display values.
 * ProjectorCommand owns the connection. Open connects with a timeout and retries; Send encodes a
 * command through the virtual Encrypt, writes it, reads a CR-terminated reply, reconnects on
 * socket or I/O errors and passes the reply to the virtual GetValue. ZCommand swaps the static
 * tables for a per-instance, Get-only table that each subclass fills from the base constructor.
 * ZCommandFpZ sends "GET=..." lines on port 23, while ZCommandFpZuh sends bracketed commands on
 * port 3023 with its own Send that reads until a closing bracket.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace WelmeTor.DataAccess
{
    /// <summary>
    /// Open must succeed before Send, since Send uses _stream and _tcpClient directly. A
    /// NullReferenceException from an unopened instance is not a socket or I/O error, so it is
    /// rethrown.
    /// </summary>
    public class ProjectorCommand
    {
        /// <summary>
        /// Milliseconds: the whole connect wait, and a third of it for each send and receive, so
        /// 3000 gives socket timeouts of 1000 ms.
        /// </summary>
        private int _comTimeout;

        protected int _port;
        protected TcpClient _tcpClient;
        protected NetworkStream _stream;
        protected string _hostName = string.Empty;

        /// <summary>
        /// Static, so one table serves every instance of every subclass; PjlinkCommand fills them
        /// once.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<PjCommand, string> s_dicGetCommands;
        protected static System.Collections.Generic.Dictionary<PjCommand, string> s_dicSetCommands;

        protected ProjectorCommand(string hostName, int port, int timeout)
        {
            _hostName = hostName;
            _port = port;
            _comTimeout = timeout;
        }

        public virtual bool Open()
        {
            if (_tcpClient != null && _tcpClient.Connected)
            {
                return true;
            }

            // A broadcast address (last part 255) is refused; hosts such as 10.0.255.1 are not.
            if (String.IsNullOrEmpty(_hostName) || _hostName.EndsWith(".255"))
            {
                return false;
            }

            // Drops any stale, unconnected client and stream before a new one is made.
            Close();

            int retryCount = 0;

            while (true)
            {
                try
                {
                    _tcpClient = new TcpClient();
                    // A timeout is not retried: Wait returns false, the client is discarded and
                    // Open fails at once. A connect that faults instead throws, wrapped by Wait in
                    // an AggregateException, and takes the retry path.
                    if (_tcpClient.ConnectAsync(_hostName, _port).Wait(_comTimeout) == false)
                    {
                        _tcpClient.Close();
                        _tcpClient = null;
                        Log.ZLogger.Trace($", {_hostName}, , ERROR: Connection");
                        return false;
                    }
                    _tcpClient.SendTimeout = _comTimeout / 3;
                    _tcpClient.ReceiveTimeout = _comTimeout / 3;
                    _stream = _tcpClient.GetStream();
                    break;
                }
                catch (Exception e)
                {
                    Log.ZLogger.Warn($"Exception on TcpClient.ConnectAsync: {e.GetType().FullName} - {e.Message}");
                    Log.ZLogger.Warn($"Stack Trace: {e.StackTrace}");
                    // The failed client is closed before the next try makes a new one.
                    Close();

                    // Counts 0, 1 and 2 allow another try and count 3 stops, so up to four connect
                    // attempts are made before Open returns false.
                    if (IsRetryOver(e, retryCount++, 3) == true)
                    {
                        return false;
                    }

                    continue;
                }
            }

            return true;
        }

        public string Send(PjCommandMethod type, PjCommand pjCmd, string projector, string hostname, string value = "")
        {
            int retryCount = 0;
            // Returned unchanged when the exchange cannot be completed, so callers see "-" for a
            // failed send.
            string result = "-";

            string command = GetCommand(type, pjCmd, value);

            // The CR is added before Encrypt, so a subclass prefix goes in front of the command
            // text. The trace below logs the command without that prefix.
            string encCommand = Encrypt(command + "\r");
            byte[] data = Encoding.ASCII.GetBytes(encCommand);

            Log.ZLogger.Trace(projector + ", " + hostname + ", snd, " + command);

            byte[] response = null;
            Int32 bytes = 0;

            while (true)
            {
                try
                {
                    _stream.Write(data, 0, data.Length);
                    // A new buffer on each try; ReadReply returns once a CR arrives or the peer
                    // closes.
                    response = new byte[_tcpClient.ReceiveBufferSize];
                    bytes = ReadReply(response);
                }
                catch (Exception e)
                {
                    // Only SocketException and IOException lead to a reconnect; IOException
                    // includes a NetworkStream receive timeout. Any other exception reaches the
                    // caller.
                    if (IsRetry(e) == false)
                    {
                        throw;
                    }

                    Close();

                    // Reopens through the virtual Open, so a subclass handshake such as the PJLink
                    // greeting runs again on the new connection.
                    if (Open())
                    {
                        // Retries are counted only when the reconnect works, and four failed
                        // exchanges in all end in "-". A failed reconnect returns "-" at once.
                        if (IsRetryOver(e, retryCount++, 3) == true)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        return result;
                    }

                    continue;
                }

                break;
            }

            // Trim removes the closing CR, and the Replace drops any CR-NUL pair left inside the
            // text.
            result = Encoding.ASCII.GetString(response, 0, bytes).Trim().Replace("\r\0", "");

            Log.ZLogger.Trace(projector + ", " + hostname + ", rev, " + result);

            // GetValue receives the trimmed reply and the same value that went into the command,
            // so a subclass can rebuild the echoed header.
            return GetValue(type, pjCmd, value, result);
        }

        /// <summary>
        /// Reads one reply up to its closing carriage return, as it may come in several TCP
        /// segments, and returns the number of bytes read.
        /// </summary>
        protected int ReadReply(byte[] response)
        {
            int bytes = 0;
            int read;
            do
            {
                read = _stream.Read(response, bytes, response.Length - bytes);
                bytes += read;
            } while (read > 0 && Array.IndexOf(response, (byte)'\r', 0, bytes) < 0);

            return bytes;
        }

        private bool IsRetryOver(Exception e, int currentRetryCount, double retryFrequency)
        {
            // With a limit of 3, counts 0 to 2 log a warning and allow a retry. From count 3 the
            // failure is logged as an error and the loop ends.
            if (currentRetryCount < retryFrequency)
            {
                Log.ZLogger.Warn(e.StackTrace);
                Log.ZLogger.Trace($" , {_hostName}, rev, ERROR:{e.Message}");

                return false;
            }
            else
            {
                Log.ZLogger.Error(e.StackTrace);
                Log.ZLogger.Trace($" , {_hostName}, rev, ERROR:{e.Message}");

                return true;
            }
        }

        private bool IsRetry(Exception e)
        {
            if ((e is SocketException || e is System.IO.IOException) == true)
            {
                return true;
            }

            return false;
        }

        public virtual void Close()
        {
            try
            {
                // The client is closed before its stream and both fields are set to null, so
                // Open's connected check and a later Close see no old connection.
                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                }
                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }
            }
            catch (Exception e)
            {
                Log.ZLogger.Warn($"Exception on TcpClient.ConnectAsync: {e.GetType().FullName} - {e.Message}");
                Log.ZLogger.Warn($"Stack Trace: {e.StackTrace}");
            }
        }

        protected virtual string Encrypt(string cmd)
        {
            return cmd;
        }

        protected virtual string GetCommand(PjCommandMethod method, PjCommand cmd, string value)
        {
            if (method == PjCommandMethod.Get)
            {
                // A command missing from the table throws KeyNotFoundException. Methods other than
                // Get and Set give an empty command.
                return s_dicGetCommands[cmd] + value;
            }
            else if (method == PjCommandMethod.Set)
            {
                return s_dicSetCommands[cmd] + value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the reply unchanged; the shown subclasses strip the echoed header and map error
        /// replies.
        /// </summary>
        protected virtual string GetValue(PjCommandMethod method, PjCommand cmd, string value, string response)
        {
            return response;
        }

        protected virtual string GetCommandType()
        {
            return string.Empty;
        }
    }

    public abstract class ZCommand : ProjectorCommand
    {
        /// <summary>
        /// An instance field, so every instance builds its own table in the constructor.
        /// </summary>
        protected System.Collections.Generic.Dictionary<PjCommand, string> _dicGetZCommands;

        protected const string DISPLAY_STR_FOR_ERROR_RESPONSE = "-";

        protected abstract void CreateGetZCommandsDic();

        protected abstract override string GetValue(PjCommandMethod method, PjCommand cmd, string value, string response);

        protected abstract bool IsErrorResponse(string response);

        protected ZCommand(string hostName, int portNumber, int timeout)
            : base(hostName, portNumber, timeout)
        {
            // This runs from the base constructor, before the subclass constructor body, so the
            // override must not rely on state set there.
            CreateGetZCommandsDic();
        }

        protected override string GetCommand(PjCommandMethod method, PjCommand cmd, string value)
        {
            if (method == PjCommandMethod.Get)
            {
                // Only Get is supported; Set and any other method give an empty command.
                return _dicGetZCommands[cmd] + value;
            }

            return string.Empty;
        }

        protected override string GetCommandType()
        {
            return "Z";
        }
    }

    public class ZCommandFpZ : ZCommand
    {
        private static string ZCMD_BLOCK_ITEM = "Block item";
        private static string ZCMD_ILLEGAL_FORMAT = "Illegal format";
        private static string UNSUPPORTED_CMD_RESPONSE = "Unsupported item";

        private const int PORT_NUMBER = 23;

        public ZCommandFpZ(string hostName, int timeout)
            : base(hostName, PORT_NUMBER, timeout)
        {
        }

        protected override void CreateGetZCommandsDic()
        {
            if (_dicGetZCommands != null)
            {
                return;
            }

            // Each command text is "GET=" plus an item name, and GetValue relies on that single
            // '='.
            _dicGetZCommands = new System.Collections.Generic.Dictionary<PjCommand, string>()
            {
                { PjCommand.FirmwareDDP, "GET=VER_DDP" },
                { PjCommand.FirmwareLAN, "GET=VER_LAN" },
                { PjCommand.TempT1, "GET=TEMP1" },
                { PjCommand.TempT2, "GET=TEMP2" },
                { PjCommand.FanTargetSpeed, "GET=FANTG" },
                { PjCommand.FanCurrentSpeed, "GET=FANSPD" },
                { PjCommand.Error, "GET=ERRLOG" },
                { PjCommand.Led, "GET=LEDIND" },
            };
        }


        protected override string GetValue(PjCommandMethod method, PjCommand cmd, string value, string response)
        {
            // The reply header is the item name plus "=": "GET=TEMP1" gives "TEMP1=", so a reply
            // "TEMP1=45" becomes "45".
            string command = GetCommand(method, cmd, value).Split('=')[1] + "=";
            string result = response.Replace(command, string.Empty);
            if (IsErrorResponse(result))
            {
                result = DISPLAY_STR_FOR_ERROR_RESPONSE;
            }

            return result;
        }

        protected override bool IsErrorResponse(string response)
        {
            // Exact matches only, checked after the header is removed.
            if (response == ZCMD_BLOCK_ITEM || response == ZCMD_ILLEGAL_FORMAT || response == UNSUPPORTED_CMD_RESPONSE)
            {
                return true;
            }

            return false;
        }
    }

    public class ZCommandFpZuh : ZCommand
    {
        private const int PORT_NUMBER = 3023;

        public ZCommandFpZuh(string hostName, int timeout)
            : base(hostName, PORT_NUMBER, timeout)
        {
        }

        /// <summary>
        /// Declared with new rather than override, so this reader runs only when the call goes
        /// through a ZCommandFpZuh reference. Through a ProjectorCommand or ZCommand reference, the
        /// base Send runs instead and waits for a CR.
        /// </summary>
        public new string Send(PjCommandMethod type, PjCommand pjCmd, string projector, string hostname, string value = "")
        {
            int retryCount = 0;
            string result = "-";
            string command = GetCommand(type, pjCmd, value);
            string encCommand = Encrypt(command + "\r");
            byte[] data = Encoding.ASCII.GetBytes(encCommand);

            Log.ZLogger.Trace(projector + ", " + hostname + ", snd, " + command);

            while (true)
            {
                try
                {
                    _stream.Write(data, 0, data.Length);

                    using (var ms = new System.IO.MemoryStream())
                    {
                        byte[] buffer = new byte[256];
                        int n;
                        do
                        {
                            n = _stream.Read(buffer, 0, buffer.Length);
                            if (n == 0)
                                break;
                            ms.Write(buffer, 0, n);
                        } while (_stream.DataAvailable || buffer[n - 1] != ']');

                        // GetBuffer may be longer than the data, so only ms.Length bytes are
                        // decoded.
                        result = Encoding.ASCII.GetString(ms.GetBuffer(), 0, (int)ms.Length).Trim().Replace("\r\0", "");
                    }

                    Log.ZLogger.Trace(projector + ", " + hostname + ", rev, " + result);

                    return GetValue(type, pjCmd, value, result);
                }
                catch (Exception e)
                {
                    if (IsRetry(e) == false)
                    {
                        throw;
                    }

                    // Same reconnect rules as the base Send. These private copies of IsRetry and
                    // IsRetryOver exist because the base versions are private.
                    Close();

                    if (Open())
                    {
                        if (IsRetryOver(e, retryCount++, 3) == true)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        return result;
                    }

                    continue;
                }
            }
        }

        private bool IsRetryOver(Exception e, int currentRetryCount, double retryFrequency)
        {
            if (currentRetryCount < retryFrequency)
            {
                Log.ZLogger.Warn(e.StackTrace);
                Log.ZLogger.Trace($" , {_hostName}, rev, ERROR:{e.Message}");

                return false;
            }
            else
            {
                Log.ZLogger.Error(e.StackTrace);
                Log.ZLogger.Trace($" , {_hostName}, rev, ERROR:{e.Message}");

                return true;
            }
        }

        private bool IsRetry(Exception e)
        {
            return ((e is SocketException || e is System.IO.IOException));
        }

        protected override string GetCommand(PjCommandMethod method, PjCommand cmd, string value)
        {
            if (method == PjCommandMethod.Get)
            {
                var command = _dicGetZCommands[cmd];
                // These two templates hold a {0} slot filled with value: "[FANG+FA{0}?]" with "2"
                // gives "[FANG+FA2?]". Other templates have value appended at the end.
                if (cmd == PjCommand.FanInfo || cmd == PjCommand.TempBLD)
                {
                    return string.Format(command, value); 
                }
                else
                {
                    return command + value;
                }
            }

            return string.Empty;
        }

        protected override void CreateGetZCommandsDic()
        {
            if (_dicGetZCommands != null)
            {
                return;
            }

            _dicGetZCommands = new System.Collections.Generic.Dictionary<PjCommand, string>()
            {
                { PjCommand.FirmwareMain, "[FWVR?]" },
                { PjCommand.FirmwareF_MCU, "[FWMF?]" },
                { PjCommand.FirmwareA_MCU, "[FWMA?]" },
                { PjCommand.FirmwareScaler, "[FWIS?]" },
                { PjCommand.FirmwareLAN, "[FWLA?]" },
                { PjCommand.FirmwareFormatter, "[FWFM?]" },
                { PjCommand.FirmwareHDBaseT,  "[FWHD?]" },

                { PjCommand.TempSystem, "[SSTP?]" },
                { PjCommand.TempDMDBoard, "[HUTP?]" },
                { PjCommand.TempEnvironment, "[ATTP?]" },
                { PjCommand.TempPW, "[PWTP?]" },
                { PjCommand.TempBLD, "[LDIG+TP{0}?]" },
                  
                { PjCommand.FanInfo, "[FANG+FA{0}?]" },
            
                { PjCommand.ErrorLog, "[SYSG+ELOG?]" },
            };
        }

        protected override string GetValue(PjCommandMethod method, PjCommand cmd, string value, string response)
        {
            // Replies that are empty or lack '!' are shown as "-" before any header work.
            if (IsErrorResponse(response))
            {
                return DISPLAY_STR_FOR_ERROR_RESPONSE;
            }
            var cmdBase = GetCommand(method, cmd, value);
            // Takes the text between '[' and '?': "[SSTP?]" gives "SSTP" and the expected reply
            // header "[SSTP!".
            var cmdHead = cmdBase.Substring(1, cmdBase.IndexOf('?') - 1);
            var headerChk = "[" + cmdHead + "!";
            while (true)
            {
                if (response.StartsWith(headerChk) && response.EndsWith("]"))
                {
                    // Cuts off the header and the closing ']', so "[SSTP!45]" becomes "45". For
                    // FanInfo with value "2", the header is "[FANG+FA2!".
                    response = response.Substring(headerChk.Length, response.Length - headerChk.Length - 1);
                }
                else
                {
                    // A reply that has a '!' but is not in the expected bracket form only has the
                    // command text removed.
                    response = response.Replace(cmdBase, string.Empty);
                }

                // The loop body runs exactly once.
                break;
            }

            return response;
        }

        protected override bool IsErrorResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return true;
            }

            if (response.Contains("!") == false)
            {
                return true;
            }

            return false;
        }
    }
}
