/*
 * Queries one projector over a LAN command connection and writes its DDP and LAN firmware
 * versions, T1 and T2 temperatures, ten pairs of fan speeds, a twenty-line error report and the
 * LED indicator into its Zprojector object. Each public method opens its own ZCommandFpZ
 * connection, sends Get commands one after another and closes the connection in a finally block.
 * GetDetailInfos and TraceAll first read the DDP firmware version and continue only if it starts
 * with digits, a dot and digits. They store that result in IsDetailCommandSupport, and
 * TraceOnlyDetail checks the flag before sending anything. Error codes and LED values are turned
 * into readable text through the lookup tables held in ErrorData.
 */
namespace WelmeTor.Model
{
    using System.Text;
    using System.Text.RegularExpressions;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using WelmeTor.DataAccess;
    using WelmeTor.Model.Repository;

    public class ZCommandFpZCtrlImpl : IZCommandCtrlImpl
    {
        /// <summary>
        /// Passed to every ZCommandFpZ connection and also used, as milliseconds, as the match
        /// timeout for the firmware version regex.
        /// </summary>
        private readonly int _timeout;
        /// <summary>
        /// Lookup tables for error and LED codes; GetDetailErrorDisplayStr reads ZpjErrorData.Error
        /// and GetLedIndicator reads ZpjErrorData.Led.
        /// </summary>
        private readonly ErrorData _errorData;

        public ZCommandFpZCtrlImpl(int timeout, ErrorData errorData)
        {
            this._timeout = timeout;
            this._errorData = errorData;
        }

        /// <summary>
        /// <see cref="Zprojector"/>オブジェクト詳細情報を取得します。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        public void GetDetailInfos(Zprojector pj)
        {
            var zCmd = new ZCommandFpZ(pj.IPAddress, _timeout);
            try
            {
                // When the connection can't be opened, every display property is overwritten with
                // the not-supported text so stale values from an earlier read are not shown;
                // IsDetailCommandSupport is left as it was.
                if (!zCmd.Open())
                {
                    this.SetAllPropertiesForNotSupport(pj);
                    return;
                }

                // 初回起動時は、残りの機能を確認

                // DDPバージョン
                pj.FirmwareDDP = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareDDP, pj.Name, pj.IPAddress);

                // バージョンチェック「9.99」の形式
                var re = @"^\d+[.]\d+";
                // The pattern has no end anchor, so a reply such as "1.23 build" passes while an
                // empty reply fails; if matching runs past the timeout, Regex throws
                // RegexMatchTimeoutException and the finally block still closes the connection.
                if (Regex.IsMatch(pj.FirmwareDDP, re, RegexOptions.None, TimeSpan.FromMilliseconds(_timeout)))
                {
                    // Set before the detail reads so that later TraceOnlyDetail calls will query
                    // this projector.
                    pj.IsDetailCommandSupport = true;

                    // LANバージョン
                    pj.FirmwareLAN = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareLAN, pj.Name, pj.IPAddress);

                    // 温度
                    GetTemperature(pj, zCmd);

                    // ファンスピード
                    this.GetFanSpeed(pj, zCmd);

                    // エラー
                    this.GetError(pj, zCmd);

                    // 消灯要因
                    this.GetLedIndicator(pj, zCmd);
                }
                else
                {
                    // 通信ができないので、FirmwareDDPは非対応に変更する
                    pj.FirmwareDDP = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

                    pj.IsDetailCommandSupport = false;

                    SetAllPropertiesForNotSupport(pj);
                }
            }
            finally
            {
                // Runs on the early return after a failed Open as well as when any Send throws.
                zCmd.Close();
            }
        }

        /// <summary>
        /// 状態監視で使用するメソッドです。
        /// <see cref="Zprojector"/>オブジェクト詳細情報を取得します。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        public void TraceAll(Zprojector pj)
        {
            var zCmd = new ZCommandFpZ(pj.IPAddress, _timeout);
            try
            {
                // Unlike GetDetailInfos, a failed Open here returns without resetting anything, so
                // the values from the last successful read stay in pj.
                if (!zCmd.Open())
                {
                    return;
                }

                pj.FirmwareDDP = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareDDP, pj.Name, pj.IPAddress);

                // バージョンチェック「9.99」の形式
                var re = @"^\d+[.]\d+";
                if (Regex.IsMatch(pj.FirmwareDDP, re, RegexOptions.None, TimeSpan.FromMilliseconds(_timeout)))
                {
                    pj.IsDetailCommandSupport = true;

                    // LANバージョン
                    pj.FirmwareLAN = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareLAN, pj.Name, pj.IPAddress);

                    // T1,T2温度
                    pj.TempT1 = zCmd.Send(PjCommandMethod.Get, PjCommand.TempT1, pj.Name, pj.IPAddress);
                    pj.TempT2 = zCmd.Send(PjCommandMethod.Get, PjCommand.TempT2, pj.Name, pj.IPAddress);

                    // ファンスピード
                    this.GetFanSpeed(pj, zCmd);

                    // エラー
                    this.GetError(pj, zCmd);

                    // 消灯要因
                    this.GetLedIndicator(pj, zCmd);
                }
                else
                {
                    // Only the flag is cleared; earlier values stay visible, and TraceOnlyDetail
                    // sends nothing until a later call sets the flag again.
                    pj.IsDetailCommandSupport = false;
                }
            }
            finally
            {
                zCmd.Close();
            }
        }

        /// <summary>
        /// Detail情報のみを取得する状態監視で使用するメソッドです。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        public void TraceOnlyDetail(Zprojector pj)
        {
            // The flag comes from GetDetailInfos or TraceAll; while it is false, no connection is
            // opened at all.
            if (!pj.IsDetailCommandSupport)
            {
                return;
            }

            var zCmd = new ZCommandFpZ(pj.IPAddress, _timeout);
            try
            {
                // Firmware versions are not read again here; only temperatures, fans, errors and
                // the LED are refreshed.
                if (!zCmd.Open())
                {
                    return;
                }

                // T1,T2温度
                pj.TempT1 = zCmd.Send(PjCommandMethod.Get, PjCommand.TempT1, pj.Name, pj.IPAddress);
                pj.TempT2 = zCmd.Send(PjCommandMethod.Get, PjCommand.TempT2, pj.Name, pj.IPAddress);

                // ファンスピード
                this.GetFanSpeed(pj, zCmd);

                // エラー
                this.GetError(pj, zCmd);

                // 消灯要因
                this.GetLedIndicator(pj, zCmd);
            }
            finally
            {
                zCmd.Close();
            }
        }

        /////////// private method ///////////

        /// <summary>
        /// FP-ZのLANコマンド用温度出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZ"/>オブジェクト</param>
        private static void GetTemperature(Zprojector pj, ZCommandFpZ zCmd)
        {
            // T1温度
            pj.TempT1 = zCmd.Send(PjCommandMethod.Get, PjCommand.TempT1, pj.Name, pj.IPAddress);

            // T2温度
            pj.TempT2 = zCmd.Send(PjCommandMethod.Get, PjCommand.TempT2, pj.Name, pj.IPAddress);
        }

        /// <summary>
        /// FP-ZのLANコマンド用ファンスピード出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZ"/>オブジェクト</param>
        private void GetFanSpeed(Zprojector pj, ZCommandFpZ zCmd)
        {
            // Both lists are filled in the same index order, so element i of each belongs to fan
            // index i+1.
            var targetSpeeds = new List<string>();
            var currentSpeeds = new List<string>();

            // trg1とcur1で1から10まで（LANコマンドASCII_PowerReference_20160804_1.36版では￥FSP0?1の範囲が不明だがPDF版のコマンドから1から10とする）
            for (var idx = 1; idx <= 10; idx++)
            {
                // The fan index is sent as plain decimal text, 1 to 10, without padding.
                var targetSpeed = zCmd.Send(
                    PjCommandMethod.Get,
                    PjCommand.FanTargetSpeed,
                    pj.Name,
                    pj.IPAddress,
                    idx.ToString());
                var currentSpeed = zCmd.Send(
                    PjCommandMethod.Get,
                    PjCommand.FanCurrentSpeed,
                    pj.Name,
                    pj.IPAddress,
                    idx.ToString());
                targetSpeeds.Add(targetSpeed);
                currentSpeeds.Add(currentSpeed);
            }

            // The lists are assigned only after all twenty replies arrive; if a Send throws
            // mid-loop, pj keeps its previous lists.
            pj.FanTargetSpeeds = targetSpeeds;
            pj.FanCurrentSpeeds = currentSpeeds;
        }

        /// <summary>
        /// FP-ZのLANコマンド用エラー状態出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZ"/>オブジェクト</param>
        private void GetError(Zprojector pj, ZCommandFpZ zCmd)
        {
            const string divideSymbol = ", ";
            var errorList = new List<string>();

            // 1から20まで繰り返し(LANコマンドASCII_PowerReference_20160804_1.36版では￥ERSの範囲が不明だがPDF版のコマンドで1から20とする。)
            for (var count = 1; count <= 20; count++)
            {
                var response = zCmd.Send(
                    PjCommandMethod.Get,
                    PjCommand.Error,
                    pj.Name,
                    pj.IPAddress,
                    count.ToString());

                // Each line is built as "<index>, <response>, <decoded text>"; the index is
                // right-aligned to width 2, so 1 becomes " 1" and 20 stays "20".
                var errorBuilder = new StringBuilder();

                // 行数を先頭に挿入
                errorBuilder.Append($"{count,2:d}");
                errorBuilder.Append(divideSymbol);

                // レスポンスを挿入
                errorBuilder.Append(response);
                errorBuilder.Append(divideSymbol);

                // レスポンスに合わせて異常箇所を挿入
                if (response == ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED || string.IsNullOrEmpty(response))
                {
                    // The not-supported text, or no reply at all, shows the placeholder with that
                    // text in the middle.
                    errorBuilder.Append("-h-min / " + ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED + " / -times");
                }
                else if (response == "0x0000_0x0000_0x0000")
                {
                    // This exact reply is shown as the no-error text instead of being decoded.
                    errorBuilder.Append(ZCommandConstants.DISPLAY_STR_NO_ERROR);
                }
                else
                {
                    // Any other response is decoded; one that does not split into three parts
                    // becomes the dash placeholder in GetDetailErrorDisplayStr.
                    errorBuilder.Append(this.GetDetailErrorDisplayStr(response));
                }

                errorList.Add(errorBuilder.ToString());
            }

            // The loop always adds twenty lines, so Aggregate never receives an empty list; lines
            // are joined with "\n" rather than Environment.NewLine.
            pj.DetailError = errorList.Aggregate((x, y) => x + "\n" + y);
        }

        /// <summary>
        /// 消灯要因からエラーにした詳細文字列を取得します。
        /// </summary>
        /// <param name="response">消灯要因からのエラー</param>
        /// <returns>エラー詳細の文字列</returns>
        private string GetDetailErrorDisplayStr(string response)
        {
            // Units are used by index: the first two parts get "h" and "min/", and the third part
            // puts "/" between the looked-up text and its count, followed by "times".
            string[] unitName = { "h", "min/", "/", "times" };

            var val = new StringBuilder();
            var responses = response.Split('_');

            if (responses.Length != 3)
            {
                return ZCommandConstants.LOAD_FAILED_DETAIL_ERROR_STR;
            }

            // Worked example for "1_1E_00120003": "1" is hex 1, giving "1h"; "1E" is hex 30,
            // giving "30min/"; "00120003" splits into "0012" and "0003", adding the table text for
            // "0012" (if present) and then "/3times". The result is "1h30min/<text>/3times".
            for (var idx = 0; idx < responses.Length; idx++)
            {
                // 0_0000_A005 の形式ですが最後は2つに分ける
                if (idx < responses.Length - 1)
                {
                    // Convert.ToInt32 with base 16 reads the part as hexadecimal, so "1E" becomes
                    // 30.
                    val.Append(Convert.ToInt32(responses[idx], 16) + unitName[idx]);
                }
                else
                {
                    var splitWords = SplitbyWordCount(responses[idx], 4);

                    // The first four-character chunk is the key into the error table; an unknown
                    // key adds nothing, so the output reads "...min//3times".
                    if (this._errorData.ZpjErrorData.Error.ContainsKey(splitWords.ToList()[0]))
                    {
                        val.Append(this._errorData.ZpjErrorData.Error[splitWords.ToList()[0]]);
                    }

                    // The second chunk is also read as hex, so "0003" becomes 3.
                    val.Append(unitName[idx] + Convert.ToInt32(splitWords.ToList()[1], 16) + unitName[idx + 1]);
                }
            }

            return val.ToString();
        }

        /// <summary>
        /// 指定した文字数で分割して返します。
        /// </summary>
        /// <param name="word">分割対象文字列</param>
        /// <param name="maxLength">最大文字数</param>
        /// <returns>分割した新しい文字列</returns>
        private static IEnumerable<string> SplitbyWordCount(string word, int maxLength)
        {
            // Counts and cuts by text elements rather than chars, so a surrogate pair or a
            // combining sequence is never split across chunks.
            var info = new StringInfo(word);
            var len = info.LengthInTextElements;

            // Every chunk is maxLength long except the last, which holds the remainder: "12345"
            // with 4 gives "1234" and "5", and an empty string yields nothing.
            for (int startIdx = 0, endIdx = maxLength; startIdx < len; startIdx = endIdx, endIdx += maxLength)
            {
                if (endIdx > len)
                {
                    endIdx = len;
                }

                yield return info.SubstringByTextElements(startIdx, endIdx - startIdx);
            }
        }

        /// <summary>
        /// FP-ZのLANコマンド用LED点灯状態出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZ"/>オブジェクト</param>
        private void GetLedIndicator(Zprojector pj, ZCommandFpZ zCmd)
        {
            // LED消灯要因を表示
            var ledIndicator = zCmd.Send(
                PjCommandMethod.Get,
                PjCommand.Led,
                pj.Name,
                pj.IPAddress);

            // A known code gets its table text appended after DISPLAY_COMMA; an unknown code is
            // stored as the raw reply.
            if (this._errorData.ZpjErrorData.Led.ContainsKey(ledIndicator))
            {
                ledIndicator += ZCommandConstants.DISPLAY_COMMA + this._errorData.ZpjErrorData.Led[ledIndicator];
            }

            pj.LedIndicator = ledIndicator;
        }

        /// <summary>
        /// コマンドが非対応時にリセットするプロパティ値を設定します。
        /// </summary>
        /// <param name="pj">Zプロジェクターオブジェクト</param>
        private void SetAllPropertiesForNotSupport(Zprojector pj)
        {
            // DDPバージョン
            pj.FirmwareDDP = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

            // LANバージョン
            pj.FirmwareLAN = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

            // 温度
            pj.TempT1 = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.TempT2 = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

            // ファンスピードをリセット
            var targetSpeeds = new List<string>();
            var currentSpeeds = new List<string>();
            // Ten entries, the same count GetFanSpeed produces, so the fan lists keep one length
            // whether or not the read succeeded.
            for (var idx = 1; idx <= 10; idx++)
            {
                targetSpeeds.Add(ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED);
                currentSpeeds.Add(ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED);
            }

            // IsDetailCommandSupport is not changed here; callers set it where needed.
            pj.FanTargetSpeeds = targetSpeeds;
            pj.FanCurrentSpeeds = currentSpeeds;

            // エラー情報クリア
            pj.DetailError = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

            // LED消灯要因クリア
            pj.LedIndicator = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
        }
    }
}
