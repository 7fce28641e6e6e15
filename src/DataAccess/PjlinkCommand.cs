/*
 * Talks PJLink to a projector over TCP port 4352, using the base class's connect, send and retry
 * loop. Open reads the greeting the projector sends on connect. A greeting containing "PJLINK 0"
 * turns authentication off, while "PJLINK 1 " followed by a key stores that key. The base Send
 * passes each command through Encrypt, which puts the MD5 hex digest of key plus password in front
 * of it. It then hands the trimmed reply to GetValue, which strips the echoed header and shows
 * replies starting with ERR as "-".
 */
using System.Net.Sockets;
using System.Text;
using System;
using WelmeTor.Log;

namespace WelmeTor.DataAccess
{
    public class PjlinkCommand : ProjectorCommand
    {
        protected string _password = string.Empty;
        /// <summary>
        /// Key from the last "PJLINK 1" greeting. While it is empty, Encrypt sends commands with no
        /// prefix.
        /// </summary>
        protected string _pjKey = string.Empty;
        protected bool _useAuth = true;
        private const int PORT_NUMBER = 4352;
        private const string ERROR_RESPONSE = "ERR";
        private static string DISPLAY_STR_FOR_ERROR_RESPONSE = "-";

        public PjlinkCommand(string hostName, string password, int timeout)
            : base(hostName, PORT_NUMBER, timeout)
        {
            // The tables are built on the first construction only; later instances find them
            // non-null and reuse them.
            CreateGetCommandsDic();
            CreateSetCommandsDic();
            _password = password;
        }

        public override bool Open()
        {
            var result = base.Open();
            if (_tcpClient != null && result == true)
            {
                try
                {
                    // The greeting is read with the same CR-terminated reader that Send uses, so a
                    // receive timeout here raises an IOException that lands in the catch below.
                    byte[] response = new byte[_tcpClient.ReceiveBufferSize];
                    int bytes = ReadReply(response);
                    string recv = Encoding.ASCII.GetString(response, 0, bytes);
                    recv = recv.Trim();
                    if (recv.IndexOf("PJLINK 0") >= 0)
                    {
                        _useAuth = false;
                    }
                    else if (recv.IndexOf("PJLINK 1 ") >= 0)
                    {
                        // Leaves only the key: a trimmed greeting "PJLINK 1 498e4a67" gives
                        // "498e4a67".
                        _pjKey = recv.Replace("PJLINK 1 ", "");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    // A failed greeting read drops the new connection, so the caller gets the same
                    // false as for a failed connect.
                    Close();
                    ZLogger.Warn(e.StackTrace);
                    ZLogger.Trace($" , {_hostName}, rev, ERROR:{e.Message}");
                    return false;
                }
            }
            return false;
        }

        protected override string Encrypt(string cmd)
        {
            string retCmd = cmd;
            // Commands arrive here with their trailing CR already added, so the digest goes in
            // front of the "%1..." text and the CR stays last.
            if (_useAuth && _pjKey != "")
            {
                retCmd = GetMD5Hash(_pjKey + _password) + cmd;
            }

            return retCmd;
        }

        private string GetMD5Hash(string input)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher =
                new System.Security.Cryptography.MD5CryptoServiceProvider();

            byte[] data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(input));

            string datastr = "";
            foreach (byte b in data)
            {
                // Each byte becomes two lowercase hex digits, so the 16-byte MD5 yields a
                // 32-character string.
                datastr += b.ToString("x2");
            }

            return datastr;
        }

        protected override string GetValue(PjCommandMethod method, PjCommand cmd, string value, string response)
        {
            // Builds the reply header from the command with an empty value. "%1POWR ?" splits at
            // the space to "%1POWR", giving "%1POWR=", so a reply "%1POWR=1" becomes "1".
            string command = GetCommand(method, cmd, string.Empty).Split(' ')[0] + "=";
            string result = response.Replace(command, string.Empty);
            // Checked after the header is removed, so "%1POWR=ERR3" becomes "ERR3" and is shown as
            // "-".
            if (IsErrorResponse(result))
            {
                result = DISPLAY_STR_FOR_ERROR_RESPONSE;
            }

            return result;
        }

        private static void CreateGetCommandsDic()
        {
            if (s_dicGetCommands != null)
            {
                return;
            }

            s_dicGetCommands = new System.Collections.Generic.Dictionary<PjCommand, string>()
            {
                { PjCommand.Class, "%1CLSS ?"},
                { PjCommand.Error, "%1ERST ?"},
                { PjCommand.Power, "%1POWR ?" },
                { PjCommand.Mute, "%1AVMT ?" },
                { PjCommand.SerialNumber, "%2SNUM ?" },
                { PjCommand.Version, "%2SVER ?" },
                { PjCommand.LampTime, "%1LAMP ?" },
                { PjCommand.Other, "%1INFO ?"},
                { PjCommand.Model, "%1INF2 ?"},
                { PjCommand.Company, "%1INF1 ?"},
                { PjCommand.Input1, "%1INPT ?" },
                { PjCommand.Input2, "%2INPT ?" },
                { PjCommand.InputName, "%2INNM ?" },
                { PjCommand.InputList1, "%1INST ?" },
                { PjCommand.InputList2, "%2INST ?" },
            };
        }

        private static void CreateSetCommandsDic()
        {
            if (s_dicSetCommands != null)
            {
                return;
            }

            // Entries ending in a space take the value appended by GetCommand: "%1INPT " with "31"
            // gives "%1INPT 31".
            s_dicSetCommands = new System.Collections.Generic.Dictionary<PjCommand, string>()
            {
                { PjCommand.PowerOn, "%1POWR 1" },
                { PjCommand.PowerOff, "%1POWR 0" },
                { PjCommand.AudioAndVideoMute, "%1AVMT 31" },
                { PjCommand.AudioAndVideoMuteOff, "%1AVMT 30" },
                { PjCommand.AudioMute, "%1AVMT 21" },
                { PjCommand.AudioMuteOff, "%1AVMT 20" },
                { PjCommand.VideoMute, "%1AVMT 11" },
                { PjCommand.VideoMuteOff, "%1AVMT 10" },
                { PjCommand.InputChange1, "%1INPT " },
                { PjCommand.InputChange2, "%2INPT " },
            };
        }

        protected override string GetCommandType()
        {
            return "PJLink";
        }

        private static bool IsErrorResponse(string response)
        {
            if (response.StartsWith(ERROR_RESPONSE))
            {
                return true;
            }

            return false;
        }
    }
}
