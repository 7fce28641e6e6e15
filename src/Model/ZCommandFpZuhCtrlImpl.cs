/*
 * Queries one projector over a LAN command connection through ZCommandFpZuh and fills its
 * Zprojector object with sub-firmware versions, four fixed temperatures, six indexed temperatures,
 * sixteen fan readings and an error log. Each public method opens its own connection, sends Get
 * commands in sequence and closes the connection in a finally block. GetDetailInfos and TraceAll
 * first read the main firmware version and continue only if it starts with "V", digits, a dot and
 * digits. They store that outcome in IsDetailCommandSupport, and TraceOnlyDetail reads the flag
 * and then refreshes only temperatures, fans and the error log. On failure, GetDetailInfos
 * overwrites every property with the not-supported text, while TraceAll keeps the earlier values.
 */
namespace WelmeTor.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using WelmeTor.DataAccess;

    public class ZCommandFpZuhCtrlImpl : IZCommandCtrlImpl
    {
        /// <summary>
        /// Number of fan indexes queried; GetFanInfos and SetAllPropertiesForNotSupport both loop
        /// up to it, so successful and failed reads produce lists of the same length.
        /// </summary>
        private const int MAX_FAN_COUNT = 16;
        /// <summary>
        /// Number of indexed temperatures queried; it is used the same way by GetTemperature and
        /// SetAllPropertiesForNotSupport.
        /// </summary>
        private const int MAX_BLD_TEMP_COUNT = 6;
        /// <summary>
        /// Used as the connection timeout and, in milliseconds, as the regex match timeout.
        /// </summary>
        private readonly int _timeout;

        public ZCommandFpZuhCtrlImpl(int timeout)
        {
            this._timeout = timeout;
        }

        /// <summary>
        /// <see cref="Zprojector"/>オブジェクトの詳細情報を取得します。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        public void GetDetailInfos(Zprojector pj)
        {
            var zCmd = new ZCommandFpZuh(pj.IPAddress, _timeout);
            try
            {
                // A failed Open resets every property to the not-supported text but leaves
                // IsDetailCommandSupport as it was.
                if (!zCmd.Open())
                {
                    this.SetAllPropertiesForNotSupport(pj);
                    return;
                }

                // 初回起動時は、残りの機能を確認

                // メインバージョン
                pj.FirmwareMain = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareMain, pj.Name, pj.IPAddress);

                // バージョンチェック「V9.99」の形式
                var re = @"^V\d+[.]\d+";
                // There is no end anchor, so "V1.02a" passes, while a reply without the leading
                // capital V, such as "1.02", does not; exceeding the timeout throws
                // RegexMatchTimeoutException, and the finally block still closes the connection.
                if (Regex.IsMatch(pj.FirmwareMain, re, RegexOptions.None, TimeSpan.FromMilliseconds(_timeout)))
                {
                    // Set before the detail reads so that TraceOnlyDetail keeps querying this
                    // projector.
                    pj.IsDetailCommandSupport = true;

                    // F-MCUバージョン
                    // A-MCUバージョン
                    // Scalerバージョン
                    // LANバージョン
                    // Formatterバージョン
                    // HDBaseTバージョン
                    this.GetFirmwareInfos(pj, zCmd);

                    // システム系の温度
                    // DMDボードの温度
                    // チューナーモジュールの温度
                    // PU#1〜PU#6の温度
                    this.GetTemperature(pj, zCmd);

                    // ファン 01~16
                    this.GetFanInfos(pj, zCmd);

                    // エラーログ
                    this.GetErrorLog(pj, zCmd);
                }
                else
                {
                    // 通信ができないので、FirmwareMainは非対応に変更する
                    pj.FirmwareMain = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

                    pj.IsDetailCommandSupport = false;

                    this.SetAllPropertiesForNotSupport(pj);
                }
            }
            finally
            {
                // Runs on the early return after a failed Open and when any Send throws.
                zCmd.Close();
            }
        }

        /// <summary>
        /// 状態監視で使用するメソッドです。
        /// <see cref="Zprojector"/>オブジェクトの詳細情報を取得します。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        public void TraceAll(Zprojector pj)
        {
            var zCmd = new ZCommandFpZuh(pj.IPAddress, _timeout);
            try
            {
                // Unlike GetDetailInfos, a failed Open leaves every earlier value in pj unchanged.
                if (!zCmd.Open())
                {
                    return;
                }

                pj.FirmwareMain = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareMain, pj.Name, pj.IPAddress);

                // バージョンチェック「V9.99」の形式
                var re = @"^V\d+[.]\d+";
                if (Regex.IsMatch(pj.FirmwareMain, re, RegexOptions.None, TimeSpan.FromMilliseconds(_timeout)))
                {
                    pj.IsDetailCommandSupport = true;

                    // F-MCUバージョン
                    // A-MCUバージョン
                    // Scalerバージョン
                    // LANバージョン
                    // Formatterバージョン
                    // HDBaseTバージョン
                    this.GetFirmwareInfos(pj, zCmd);

                    // システム系の温度
                    // DMDボードの温度
                    // チューナーモジュールの温度
                    // PU#1〜PU#6の温度
                    this.GetTemperature(pj, zCmd);

                    // ファン 01~16
                    this.GetFanInfos(pj, zCmd);

                    // エラーログ
                    this.GetErrorLog(pj, zCmd);
                }
                else
                {
                    // Only the flag is cleared; values from the last good read stay visible, and
                    // TraceOnlyDetail stops sending until a later call sets the flag again.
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
            // While the flag is false, no connection is opened; firmware versions are never read
            // again in this method.
            if (!pj.IsDetailCommandSupport)
            {
                return;
            }

            var zCmd = new ZCommandFpZuh(pj.IPAddress, _timeout);
            try
            {
                if (!zCmd.Open())
                {
                    return;
                }

                // システム系の温度
                // DMDボードの温度
                // チューナーモジュールの温度
                // PU#1〜PU#6の温度
                this.GetTemperature(pj, zCmd);

                // ファン 01~16
                this.GetFanInfos(pj, zCmd);

                // エラーログ
                this.GetErrorLog(pj, zCmd);
            }
            finally
            {
                zCmd.Close();
            }
        }

        /////////// private method ///////////

        /// <summary>
        /// FP-Z用ファームウェアのバージョンの取得を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZuh"/>オブジェクト</param>
        private void GetFirmwareInfos(Zprojector pj, ZCommandFpZuh zCmd)
        {
            // F-MCUバージョン
            pj.FirmwareF_MCU = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareF_MCU, pj.Name, pj.IPAddress);

            // A-MCUバージョン
            pj.FirmwareA_MCU = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareA_MCU, pj.Name, pj.IPAddress);

            // Scalerバージョン
            pj.FirmwareScaler = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareScaler, pj.Name, pj.IPAddress);

            // LANバージョン
            pj.FirmwareLAN = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareLAN, pj.Name, pj.IPAddress);

            // Formatterバージョン
            pj.FirmwareFormatter = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareFormatter, pj.Name, pj.IPAddress);

            // HDBaseTバージョン
            pj.FirmwareHDBaseT = zCmd.Send(PjCommandMethod.Get, PjCommand.FirmwareHDBaseT, pj.Name, pj.IPAddress);
        }

        /// <summary>
        /// FP-ZのLANコマンド用温度出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZuh"/>オブジェクト</param>
        private void GetTemperature(Zprojector pj, ZCommandFpZuh zCmd)
        {
            // システム系の温度
            pj.TempSystem = zCmd.Send(PjCommandMethod.Get, PjCommand.TempSystem, pj.Name, pj.IPAddress);

            // DMDボードの温度
            pj.TempDMDBoard = zCmd.Send(PjCommandMethod.Get, PjCommand.TempDMDBoard, pj.Name, pj.IPAddress);

            // チューナーモジュールの温度
            pj.TempEnvironment = zCmd.Send(PjCommandMethod.Get, PjCommand.TempEnvironment, pj.Name, pj.IPAddress);

            // 第1偏光板(F面側)の温度
            pj.TempPW = zCmd.Send(PjCommandMethod.Get, PjCommand.TempPW, pj.Name, pj.IPAddress);

            // PU#1〜PU#6の温度
            var list = new List<string>();
            for (var idx = 1; idx <= MAX_BLD_TEMP_COUNT; idx++)
            {
                // The index is zero-padded to two digits, so 1 is sent as "01" and 6 as "06".
                list.Add(zCmd.Send(PjCommandMethod.Get, PjCommand.TempBLD, pj.Name, pj.IPAddress, idx.ToString("D2")));
            }

            // The list is assigned only after all six replies arrive; if a Send throws, TempBLDs
            // keeps its previous list.
            pj.TempBLDs = list;
        }

        /// <summary>
        /// FP-ZのLANコマンド用ファンスピード出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZuh"/>オブジェクト</param>
        private void GetFanInfos(Zprojector pj, ZCommandFpZuh zCmd)
        {
            // ファン情報
            var fanList = new List<string>();
            for (var idx = 1; idx <= MAX_FAN_COUNT; idx++)
            {
                // Indexes are sent as "01" through "16".
                fanList.Add(zCmd.Send(PjCommandMethod.Get, PjCommand.FanInfo, pj.Name, pj.IPAddress, idx.ToString("D2")));
            }

            pj.FanInfos = fanList;
        }

        /// <summary>
        /// FP-ZのLANコマンド用エラーログ出力を行います。
        /// </summary>
        /// <param name="pj"><see cref="Zprojector"/>オブジェクト</param>
        /// <param name="zCmd"><see cref="ZCommandFpZuh"/>オブジェクト</param>
        private void GetErrorLog(Zprojector pj, ZCommandFpZuh zCmd)
        {
            var errorLog = zCmd.Send(PjCommandMethod.Get, PjCommand.ErrorLog, pj.Name, pj.IPAddress);
            // A null or empty reply is treated as not supported.
            if (!string.IsNullOrEmpty(errorLog))
            {
                // Splits on CRLF or LF and drops the last element, which is the text after the
                // final line break. For example, "E1\r\nE2\r\n" gives "E1", "E2", "" and keeps
                // "E1" and "E2", joined with Environment.NewLine.
                var array = errorLog.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (array.Length > 1)
                {
                    pj.DetailError = string.Join(Environment.NewLine, array.Take(array.Length - 1));
                }
                else
                {
                    // A reply with no line break has a single element, so nothing is kept and the
                    // error text becomes empty.
                    pj.DetailError = string.Empty;
                }
            }
            else
            {
                pj.DetailError = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
        }

        /// <summary>
        /// コマンドが非対応時にリセットするプロパティ値を設定します。
        /// </summary>
        /// <param name="pj">Zプロジェクターオブジェクト</param>
        private void SetAllPropertiesForNotSupport(Zprojector pj)
        {
            // IsDetailCommandSupport is not touched here.
            pj.FirmwareMain = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.FirmwareF_MCU = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.FirmwareA_MCU = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.FirmwareScaler = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.FirmwareLAN = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.FirmwareFormatter = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.FirmwareHDBaseT = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.TempSystem = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.TempDMDBoard = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.TempEnvironment = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.TempPW = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;

            // Placeholder lists are built with the same lengths as a successful read, six and
            // sixteen, so consumers see one shape either way.
            var tempList = new List<string>();
            for (var idx = 1; idx <= MAX_BLD_TEMP_COUNT; idx++)
            {
                tempList.Add(ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED);
            }

            pj.TempBLDs = tempList;

            var fanList = new List<string>();
            for (var idx = 1; idx <= MAX_FAN_COUNT; idx++)
            {
                fanList.Add(ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED);
            }

            pj.FanInfos = fanList;

            pj.DetailError = ZCommandConstants.DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
        }
    }
}
