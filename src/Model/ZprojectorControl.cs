/*
 * Drives networked projectors over PJLink and fills the display fields of Zprojector objects from
 * their replies. Each public async operation runs on the thread pool and opens one command
 * connection per projector per phase. Set operations send to every projector, wait one configured
 * delay, then read the new state back. Errors inside these tasks reach OnExceptionOccurred, not
 * the awaiting caller. GetBasicInfosInternal is the shared reader that turns raw replies into
 * display strings through the lookup tables, with "-" standing for any unknown or failed value.
 * Discovery broadcasts a UDP search, collects new addresses for a set time, and queries each
 * responder on its own task before passing a SearchResult to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Threading;
using System.Threading.Tasks;

using WelmeTor.DataAccess;
using WelmeTor.Model.Repository;
using WelmeTor.ViewModel.Repository;
using System.Configuration;
using System.Windows;

namespace WelmeTor.Model
{
    ///
    /// プロジェクター制御クラス
    ///
    public static class ZprojectorControl
    {
        ///
        /// 定数
        ///

        ///
        /// 表示用文字列
        ///
        private static bool IsRemoteControlExist = IsExistRemoteControlApp();

        // Zコマンド未対応機種またはPJLink応答エラー
        private static string DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED = "-";
        private const string LOAD_FAILED_DETAIL_ERROR_STR = "-h-min / - / -times"; // ロード失敗時
        private const string DISPLAY_COMMA = ", ";
        /// <summary>
        /// These three labels are written per device by GetErrorDetail; Error and Warning also back
        /// the summary table, where "0" maps to an empty string instead.
        /// </summary>
        private const string DISPLAY_STR_NO_ERROR = "No Error";
        private const string DISPLAY_STR_ERROR = "Error";
        private const string DISPLAY_STR_WARNING = "Warning";
        /// <summary>
        /// Compared with the class reply in GetBasicInfosInternal, where a match marks every field
        /// as failed, and rejected as a model or serial value by IsValidResponse.
        /// </summary>
        private const string PJLINK_ACCESS_ERROR = "PJLINK ERRA";
        /// <summary>
        /// Company must equal this text exactly for Z-command support, the remote program and the
        /// web page; the model tests use StartsWith on the two prefixes below.
        /// </summary>
        private static string ZCMD_SUPPORT_COMPANY = "DRAVONOR";
        private static string ZCMD_SUPPORT_MODEL = "FP-Z";
        /// <summary>
        /// Every model starting with this prefix also starts with the shorter one above, so the
        /// checks that must tell them apart test this one first.
        /// </summary>
        private static string ZCMD_SUPPORT_MODEL_ZUH = "FP-ZUH";

        ///
        /// リモコンアプリケーションのパス
        ///
        private const string REMOTE_CONTROL_PATH = @"C:\Program Files (x86)\FUJIFILM\DRAVONOR PROJECTOR CONTROLLER\BELDELIX.exe";


        ///
        /// 辞書
        ///
        ///
        /// Searchのステータスメッセージ
        ///
        private static readonly Dictionary<SearchProjectorStatus, string> s_dicSearchProjectorStatusMessage = new Dictionary<SearchProjectorStatus, string>
        {
            { SearchProjectorStatus.NoGroups, "No groups are registered." },        // グループ未登録
            { SearchProjectorStatus.Ready, "Press \" Search\"." },          // Searchボタン押下待ち
            { SearchProjectorStatus.NotFound, "Not found." },      // プロジェクター探索結果が0件
            { SearchProjectorStatus.ResultsFound, "Press \" Check box\"." },  // プロジェクター探索結果が1件以上有り　(チェックボックス押下待ち)
            { SearchProjectorStatus.ReadyToEntry, "Press \" Entry\" , Adding to Selected group." },  // チェックボックスが1件以上チェックされた(Entry押下待ち)
            { SearchProjectorStatus.Clear, "" },
        };

        ///
        /// ステータスのプロジェクター変換用辞書
        ///
        private static readonly Dictionary<string, string> s_dicStatusStr = CreateStatusDic();
        ///
        /// ミュートのプロジェクター変換用辞書
        ///
        private static readonly Dictionary<string, string> s_dicMuteStr = CreateMuteDic();
        ///
        /// エラーのプロジェクター変換用辞書
        ///
        private static readonly Dictionary<string, string> s_dicErrorStr = CreateErrorDic();
        ///
        /// プロジェクター変換用辞書
        ///
        private static readonly Dictionary<char, string> s_dicInputStr = CreateGetInputDic();

        ///
        /// プロジェクターデータ
        ///
        private static readonly ProjectorData s_projectorData = null;
        ///
        /// エラーデータ
        ///
        private static readonly ErrorData s_errorData = null;

        // Set系コマンド送信後 responseを受け取りラベルへ反映するまでの待機ミリ秒数
        private static readonly int _pjLinkResponseWaitMilliseconds;

        // static constructor
        static ZprojectorControl()
        {
            // Both tables are loaded once for the process: GetInput reads the per-model input
            // table from the projector data, and ZCommandFpZCtrlImpl receives the error data.
            s_projectorData = ProjectorRepository.Load();
            s_errorData = ProjectorRepository.LoadError();

            // The key must match the configuration entry character for character, including its
            // final space; when it is absent the delay falls back to 2000 ms.
            string waitString = ConfigurationManager.AppSettings["Max Waiting Time For PjLink Cmd "];

            if (waitString != null) {
                // This number is the pause in milliseconds between the send phase and the
                // read-back phase of each set operation. A value int.Parse rejects throws here
                // inside the type initializer, so the first use of the class fails with a
                // TypeInitializationException.
                _pjLinkResponseWaitMilliseconds = int.Parse(waitString);
            } else {
                _pjLinkResponseWaitMilliseconds = 2000;
            }
        }

        /// <summary>
        /// Maps a search screen state to its prompt text; a state missing from the table yields an
        /// empty string, the same text Clear maps to.
        /// </summary>
        public static string GetSearchProjectorStatusMessage(SearchProjectorStatus status)
        {
            if (s_dicSearchProjectorStatusMessage.ContainsKey(status))
            {
                return s_dicSearchProjectorStatusMessage[status];
            }

            return string.Empty;
        }

        ///
        /// Zコマンド制御クラスのファクトリ
        ///
        private static IZCommandCtrlImpl CreateZCommandCtrlImpl(Zprojector pj)
        {
            // The longer prefix is tested first because a model starting with it also starts with
            // the shorter one and would otherwise get ZCommandFpZCtrlImpl. Only the model prefix
            // decides here, and pj.Model must be non-null.
            if (pj.Model.StartsWith(ZCMD_SUPPORT_MODEL_ZUH))
            {
                return new ZCommandFpZuhCtrlImpl(Timeout);
            }
            else if (pj.Model.StartsWith(ZCMD_SUPPORT_MODEL))
            {
                return new ZCommandFpZCtrlImpl(Timeout, s_errorData);
            }
            else
            {
                // Every caller treats null as no Z-command support and skips the detail step.
                return null; // 購入機種がFP-ZでもFP-ZUHでもない時
            }
        }

        ///
        /// タイムアウト
        ///
        public static int Timeout { get; set; }

        ///
        /// 例外発生時実行イベントハンドラ
        ///
        public static event EventHandler<Exception> OnExceptionOccurred;

        ///
        /// プロジェクターの情報取得（非同期）
        ///
        public static Task GetBasicInfosAsync(List<Zprojector> pjs, CancellationToken ct)
        {
            // Projectors are handled one after another on a thread pool thread, each with its own
            // connection that finally closes even when a reply throws.
            return Task.Run(() =>
            {
                foreach (var pj in pjs)
                {
                    // キャンセル要求
                    if (ct.IsCancellationRequested)
                    {
                        // Cancellation is checked only between projectors, so one already in
                        // progress finishes, and the task then completes normally rather than as
                        // canceled.
                        return;
                    }

                    ProjectorCommand cmd = null;
                    try
                    {
                        // Timeout is read at each construction, so a change made while the loop
                        // runs applies from the next projector on.
                        cmd = new PjlinkCommand(pj.IPAddress, pj.Password, ZprojectorControl.Timeout);
                        if (! cmd.Open())
                        {
                            // An unreachable projector has all its display fields set to the
                            // placeholder instead of stopping the loop.
                            AllError(pj);
                            continue;
                        }
                        GetBasicInfosInternal(pj, cmd);
                    }
                    finally
                    {
                        if (cmd != null)
                        {
                            cmd.Close();
                        }
                    }
                }
            }).ContinueWith(task =>
            {
                // The returned task is this continuation, so the exception reaches callers through
                // OnExceptionOccurred with a null sender, not by awaiting the task; only the first
                // inner exception is passed on.
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        ///
        /// プロジェクターの情報取得（非同期）
        ///
        public static async Task GetDetailInfosAsync(Zprojector pj)
        {
            // Awaiting the ContinueWith task means this method also completes without throwing for
            // errors raised inside the run.
            await Task.Run(() =>
            {
                PjlinkCommand pjLinkCtrl = new PjlinkCommand(pj.IPAddress, pj.Password, ZprojectorControl.Timeout);
                // The controller is chosen before the PJLink refresh, so it follows the Model
                // stored by the previous fetch, not the one about to be read.
                IZCommandCtrlImpl zCmdCtrl = CreateZCommandCtrlImpl(pj);
                try
                {
                    // When the connection fails the fields keep their previous values, unlike
                    // GetBasicInfosAsync, which calls AllError.
                    if (pjLinkCtrl.Open())
                    {
                        GetBasicInfosInternal(pj, pjLinkCtrl);
                    }
                }
                finally
                {
                    pjLinkCtrl.Close();
                }

                // The Z-command step runs only after the PJLink connection has been closed.
                if (zCmdCtrl != null)
                {
                    zCmdCtrl.GetDetailInfos(pj);
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        /// <summary>
        /// 情報取得可能プロジェクター一覧の取得（同期）
        /// </summary>
        /// <param name="pjs">プロジェクター一覧</param>
        /// <returns>情報取得可能プロジェクター一覧</returns>
        public static List<Zprojector> GetTraceProjector(List<Zprojector> pjs)
        {
            List<Zprojector> zCmdPj = new List<Zprojector>();
            foreach (Zprojector pj in pjs)
            {
                // Status holds the display text from the status table, so "ON" means the last
                // power reply was "1"; projectors with another status or without Z-command support
                // are left out. The result is a new list and the input list is not changed.
                if (pj.IsZcommandSupport && pj.Status == "ON")
                {
                    zCmdPj.Add(pj);
                }
            }
            return zCmdPj;
        }

        /// <summary>
        /// PowerOn（非同期）
        /// </summary>
        /// <returns>Task</returns>
        public static Task PowerOnAsync(List<Zprojector> zprojectors)
        {
            // The async lambda makes Task.Run return a task that also covers the delay and the
            // read-back phase.
            return Task.Run(async () =>
            {
                foreach (var zprojector in zprojectors)
                {
                    // Phase one sends the power command to every projector before any wait, so all
                    // projectors change state in parallel while one shared delay covers them.
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // The reply to the set command is not used; the shown state comes only
                            // from the read-back below.
                            cmd.Send(PjCommandMethod.Set, PjCommand.PowerOn, zprojector.Name, zprojector.IPAddress);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }

                // Gives the projectors time to act before their state is read; the length comes
                // from configuration, 2000 ms by default.
                await Task.Delay(_pjLinkResponseWaitMilliseconds);

                foreach (var zprojector in zprojectors)
                {
                    // A fresh connection is opened for each read-back; if it cannot open, Status
                    // keeps its previous value.
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // The power reply is mapped through the status table, e.g. "3" becomes
                            // "Warm Up"; any reply not in the table shows as the placeholder.
                            zprojector.Status = ConvertForDisplay(cmd.Send(PjCommandMethod.Get, PjCommand.Power, zprojector.Name, zprojector.IPAddress), s_dicStatusStr);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        /// <summary>
        /// PowerOff（非同期）
        /// </summary>
        /// <returns>Task</returns>
        public static Task PowerOffAsync(List<Zprojector> zprojectors)
        {
            return Task.Run(async () =>
            {
                foreach (var zprojector in zprojectors)
                {
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // Same two-phase pattern as PowerOnAsync, differing only in the
                            // command sent here.
                            cmd.Send(PjCommandMethod.Set, PjCommand.PowerOff, zprojector.Name, zprojector.IPAddress);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }

                await Task.Delay(_pjLinkResponseWaitMilliseconds);

                foreach (var zprojector in zprojectors)
                {
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // Mapped as in PowerOnAsync, e.g. "0" becomes "OFF" and "2" becomes
                            // "Cooling".
                            zprojector.Status = ConvertForDisplay(cmd.Send(PjCommandMethod.Get, PjCommand.Power, zprojector.Name, zprojector.IPAddress), s_dicStatusStr);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        /// <summary>
        /// Input切り替え（非同期）
        /// </summary>
        /// <param name="sourceNum">変更するInputに対応した数値</param>
        /// <returns>Task</returns>
        public static Task SetInputAsync(List<Zprojector> pjs, string sourceNum)
        {
            return Task.Run(async () =>
            {
                foreach (var pj in pjs)
                {
                    ProjectorCommand cmd = new PjlinkCommand(pj.IPAddress, pj.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // The class reply stored by the last info fetch picks the command
                            // form; a projector whose class is neither "1" nor "2", including the
                            // placeholder, gets no command but still takes part in the read-back.
                            switch (pj.Class)
                            {
                                case "1":
                                    // sourceNum is passed unchanged as the command argument.
                                    cmd.Send(PjCommandMethod.Set, PjCommand.InputChange1, pj.Name, pj.IPAddress, sourceNum);
                                    break;
                                case "2":
                                    cmd.Send(PjCommandMethod.Set, PjCommand.InputChange2, pj.Name, pj.IPAddress, sourceNum);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }

                }
                // One shared wait for all projectors, as in the power methods.
                await Task.Delay(_pjLinkResponseWaitMilliseconds);

                foreach (var pj in pjs)
                {
                    ProjectorCommand cmd = new PjlinkCommand(pj.IPAddress, pj.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // The read-back names the input through the SupportInputs list built
                            // by the last info fetch, not through the lookup tables.
                            GetInputNameFromSupporInputsList(pj, cmd);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        /// <summary>
        /// Reads the current input and replaces pj.Input with the matching SupportInputs name, or
        /// the placeholder when nothing matches. For a class other than "1" or "2" no command is
        /// sent and the empty string is matched instead.
        /// </summary>
        private static void GetInputNameFromSupporInputsList(Zprojector pj, ProjectorCommand cmd)
        {
            string response = string.Empty;

            switch (pj.Class)
            {
                case "1":
                    response = cmd.Send(PjCommandMethod.Get, PjCommand.Input1, pj.Name, pj.IPAddress);
                    break;
                case "2":
                    response = cmd.Send(PjCommandMethod.Get, PjCommand.Input2, pj.Name, pj.IPAddress);
                    break;
                default:
                    break;
            }
            // The list must already be filled by GetInput; an empty list always gives the
            // placeholder.
            if (pj.SupportInputs.Select(x => x.SourceNumber).Contains(response))
            {
                // There is no break, so if two entries share a source number the later entry's
                // name wins.
                foreach (var supportInput in pj.SupportInputs)
                {
                    if (supportInput.SourceNumber == response)
                    {
                        pj.Input = supportInput.Name;
                    }
                }
            }
            else // pj.SupportInput と getした値が不一致の場合,"-"を代入
            {
                pj.Input = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
        }

        ///
        /// Mute設定（非同期）
        ///
        ///
        /// 引数：muteType
        /// 　Av  Video+Audio
        /// 　A   Audio
        /// 　V   Video
        ///
        public static Task SetMuteAsync(List<Zprojector> zprojectors, MuteType muteType)
        {
            return Task.Run(async () =>
            {
                foreach (var zprojector in zprojectors)
                {
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // An unlisted MuteType value sends nothing but still gets the
                            // read-back below.
                            switch (muteType)
                            {
                                case MuteType.AudioVideo:
                                    cmd.Send(PjCommandMethod.Set, PjCommand.AudioAndVideoMute, zprojector.Name, zprojector.IPAddress);
                                    break;
                                case MuteType.Audio:
                                    cmd.Send(PjCommandMethod.Set, PjCommand.AudioMute, zprojector.Name, zprojector.IPAddress);
                                    break;
                                case MuteType.Video:
                                    cmd.Send(PjCommandMethod.Set, PjCommand.VideoMute, zprojector.Name, zprojector.IPAddress);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }

                await Task.Delay(_pjLinkResponseWaitMilliseconds);

                foreach (var zprojector in zprojectors)
                {
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // The mute reply is mapped through the mute table, e.g. "31" becomes
                            // "AV" and "30" becomes "OFF"; any other reply shows as the
                            // placeholder.
                            zprojector.Mute = ConvertForDisplay(cmd.Send(PjCommandMethod.Get, PjCommand.Mute, zprojector.Name, zprojector.IPAddress), s_dicMuteStr);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        ///
        /// MuteOff設定（非同期）
        ///
        ///
        /// 引数：muteType
        /// 　Av  Video+Audio
        /// 　A   Audio
        /// 　V   Video
        ///
        public static Task SetMuteOffAsync(List<Zprojector> zprojectors, MuteType muteType)
        {
            return Task.Run(async () =>
            {
                foreach (var zprojector in zprojectors)
                {
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // Mirrors SetMuteAsync, sending the matching off command for each
                            // MuteType.
                            switch (muteType)
                            {
                                case MuteType.AudioVideo:
                                    cmd.Send(PjCommandMethod.Set, PjCommand.AudioAndVideoMuteOff, zprojector.Name, zprojector.IPAddress);
                                    break;
                                case MuteType.Audio:
                                    cmd.Send(PjCommandMethod.Set, PjCommand.AudioMuteOff, zprojector.Name, zprojector.IPAddress);
                                    break;
                                case MuteType.Video:
                                    cmd.Send(PjCommandMethod.Set, PjCommand.VideoMuteOff, zprojector.Name, zprojector.IPAddress);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }

                await Task.Delay(_pjLinkResponseWaitMilliseconds);

                foreach (var zprojector in zprojectors)
                {
                    ProjectorCommand cmd = new PjlinkCommand(zprojector.IPAddress, zprojector.Password, ZprojectorControl.Timeout);
                    try
                    {
                        if (cmd.Open())
                        {
                            // Uses the same mute table, so a reply of "30" shows as "OFF".
                            zprojector.Mute = ConvertForDisplay(cmd.Send(PjCommandMethod.Get, PjCommand.Mute, zprojector.Name, zprojector.IPAddress), s_dicMuteStr);
                        }
                    }
                    finally
                    {
                        cmd.Close();
                    }
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        ///
        /// リモコン起動
        ///
        public static void RemoteControlExceute(Zprojector projector)
        {
            // The web page takes precedence: a projector flagged for both opens the browser, and
            // one flagged for neither does nothing. The flags are set by GetBasicInfosInternal and
            // cleared by AllError.
            if (projector.IsWebAppSupport)
            {
                string url = "http://" + projector.IPAddress + "/";
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = url, UseShellExecute = true });
            }
            else if (projector.IsRemoteControlSupport)
            {
                // Starts the remote control program directly, with the projector address as its
                // only argument.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = REMOTE_CONTROL_PATH, Arguments = projector.IPAddress.ToString() });
            }
        }

        /// <summary>
        /// プロジェクター情報取得
        /// </summary>
        /// <param name="pj">プロジェクター</param>
        /// <param name="cmd">プロジェクター制御クラス</param>
        private static void GetBasicInfosInternal(Zprojector pj, ProjectorCommand cmd)
        {
            // Queries run in a fixed order over the one open connection: Class first because
            // GetInput branches on it, then Model and Company, which GetInput and the support
            // flags below test.
            string response = string.Empty;

            // クラス情報取得
            pj.Class = cmd.Send(PjCommandMethod.Get, PjCommand.Class, pj.Name, pj.IPAddress);
            //メディア切り替えを行った際に、”pjClass”という変数に”ERRA” が溜まるのでPJリンク接続エラーの場合処理終了
            if (pj.Class == PJLINK_ACCESS_ERROR)
            {
                // AllError leaves Class holding the error text, so later switches on Class fall
                // into their default branch.
                AllError(pj);
                return;
            }

            // 機種名
            pj.Model = cmd.Send(PjCommandMethod.Get, PjCommand.Model, pj.Name, pj.IPAddress);
            // メーカー名
            pj.Company = cmd.Send(PjCommandMethod.Get, PjCommand.Company, pj.Name, pj.IPAddress);
            // ステータス
            response = cmd.Send(PjCommandMethod.Get, PjCommand.Power, pj.Name, pj.IPAddress);
            // e.g. "1" becomes "ON", the value GetTraceProjector filters on.
            pj.Status = ConvertForDisplay(response, s_dicStatusStr);

            // エラー情報
            response = cmd.Send(PjCommandMethod.Get, PjCommand.Error, pj.Name, pj.IPAddress);
            // Each character of the error reply is one device status, '0' none, '1' warning, '2'
            // error, in the order of GetErrorDetail's captions.
            char[] errors = response.ToCharArray();
            // The detail is built before the summary below, whose last branch may overwrite it
            // with the placeholder.
            pj.ErrorDetail = GetErrorDetail(errors, '1', '2');
            // 表示用エラーステータス
            if (errors.Contains('2'))
            {
                // The worst state present wins: for "001200" the summary is "Error" even though no
                // warning is lost from the detail.
                pj.Error = ConvertForDisplay('2'.ToString(), s_dicErrorStr);
            }
            else if (errors.Contains('1'))
            {
                pj.Error = ConvertForDisplay('1'.ToString(), s_dicErrorStr);
            }
            else if (errors.Contains('0'))
            {
                // With only zeros the table yields an empty string, so the summary column stays
                // blank.
                pj.Error = ConvertForDisplay('0'.ToString(), s_dicErrorStr);
            }
            else
            {
                // A reply with none of the digits 0 to 2, such as the PJLink access error text,
                // replaces both the summary and the detail with the placeholder.
                pj.Error = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
                pj.ErrorDetail = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }

            // 入力
            pj.SupportInputs = new List<SupportInput>();
            // SupportInputs was replaced by a new empty list just above, so repeated refreshes do
            // not pile up entries; GetInput only adds to it.
            GetInput(pj, cmd);

            // ミュート
            response = cmd.Send(PjCommandMethod.Get, PjCommand.Mute, pj.Name, pj.IPAddress);
            // Mapped through the mute table; unknown replies show as the placeholder.
            pj.Mute = ConvertForDisplay(response, s_dicMuteStr);

            // ランプ稼働時間
            response = cmd.Send(PjCommandMethod.Get, PjCommand.LampTime, pj.Name, pj.IPAddress);
            // The lamp reply keeps only its first space-separated number, e.g. "1520 1" becomes
            // "1520h".
            pj.LampTime = GetLampTimeStr(response);

            // シリアル
            pj.SerialNumber = cmd.Send(PjCommandMethod.Get, PjCommand.SerialNumber, pj.Name, pj.IPAddress);

            // その他情報（SRVVER）
            pj.OtherInformation = cmd.Send(PjCommandMethod.Get, PjCommand.Other, pj.Name, pj.IPAddress);

            // Zコマンドのサポート有無
            pj.IsZcommandSupport = IsZcommandSupport(pj);

            // リモコンアプリのサポートの有無
            pj.IsRemoteControlSupport = IsRemoteControlSupport(pj);

            //Web UIがあるかどうか
            pj.IsWebAppSupport = IsWebControlSupport(pj);

            // リモコンアプリまたはWeb UIのサポートの有無
            pj.IsRemoteOrWebAppSupport = (pj.IsRemoteControlSupport || pj.IsWebAppSupport);
        }

        ///
        /// 入力情報を取得
        ///
        private static void GetInput(Zprojector pj, ProjectorCommand cmd)
        {
            // Three paths: models found in the loaded input table with the supported maker name
            // take input names from that table; other class "1" projectors decode codes with
            // GetInputStr; other class "2" projectors ask the projector for each input's name.
            string response = string.Empty;
            if (s_projectorData.ZpjData.Input.ContainsKey(pj.Model) && pj.Company == ZCMD_SUPPORT_COMPANY && s_projectorData != null) // Zプロジェクター
            {
                // pjInput maps raw input codes to display names for this model.
                Dictionary<string, string> pjInput = s_projectorData.ZpjData.Input[pj.Model];

                string[] inputList = null;
                switch (pj.Class)
                {
                    case "1":
                        response = cmd.Send(PjCommandMethod.Get, PjCommand.Input1, pj.Name, pj.IPAddress);
                        // An input code missing from the model table shows as the placeholder.
                        pj.Input = GetInputName(response, pjInput);

                        // The list reply reuses response, which is split after the switch.
                        response = cmd.Send(PjCommandMethod.Get, PjCommand.InputList1, pj.Name, pj.IPAddress);
                        break;
                    case "2":
                        response = cmd.Send(PjCommandMethod.Get, PjCommand.Input2, pj.Name, pj.IPAddress);
                        pj.Input = GetInputName(response, pjInput);

                        response = cmd.Send(PjCommandMethod.Get, PjCommand.InputList2, pj.Name, pj.IPAddress);
                        break;
                    default:
                        // With an unknown class response stays empty, passes the check below and
                        // splits into one empty token, kept only if the model table has an empty
                        // key.
                        pj.Input = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
                        break;
                }

                // SupportInputsを持たないケースもあり（Power off時など）
                if (response != DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
                {
                    // A list reply such as "11 31 32" gives three codes; codes missing from the
                    // model table are dropped and the rest become SupportInput pairs of name and
                    // code.
                    inputList = response.Split(' ');
                    pj.SupportInputs.AddRange(inputList.Where(value => pjInput.ContainsKey(value)).Select(value => new SupportInput(pjInput[value], value)));
                }
            }
            else if (pj.Class == "1")// Zコマンド制御以外でInputのValue名中の位置が間違っているのを直すため、１、２で取得先を分岐
            {
                response = cmd.Send(PjCommandMethod.Get, PjCommand.Input1, pj.Name, pj.IPAddress);
                // GetInputStr turns a two-character code such as "31" into "DIGITAL1"; a code it
                // cannot decode gives an empty string.
                pj.Input = GetInputStr(response);

                response = cmd.Send(PjCommandMethod.Get, PjCommand.InputList1, pj.Name, pj.IPAddress);
                if (response != DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
                {
                    foreach (string portValue in response.Split(' '))
                    {
                        // Each listed code is decoded the same way; a code that does not decode is
                        // still added, with an empty name.
                        SupportInput supportInput = new SupportInput(GetInputStr(portValue), portValue);

                        pj.SupportInputs.Add(supportInput);
                    }
                }
            }
            else if (pj.Class == "2")
            {
                response = cmd.Send(PjCommandMethod.Get, PjCommand.Input2, pj.Name, pj.IPAddress);
                if (response != DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
                {
                    // The current code is sent back as the argument of a name query, so the shown
                    // input is the projector's own name for it.
                    pj.Input = cmd.Send(PjCommandMethod.Get, PjCommand.InputName, pj.Name, pj.IPAddress, response);
                }
                else
                {
                    pj.Input = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
                }

                response = cmd.Send(PjCommandMethod.Get, PjCommand.InputList2, pj.Name, pj.IPAddress);
                if (response != DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
                {
                    // The foreach walks the array Split already produced, so reusing response for
                    // each name reply does not disturb the loop; each listed input costs one extra
                    // query.
                    foreach (string portValue in response.Split(' '))
                    {
                        response = cmd.Send(PjCommandMethod.Get, PjCommand.InputName, pj.Name, pj.IPAddress, portValue);
                        SupportInput supportInput = new SupportInput(response, portValue);
                        pj.SupportInputs.Add(supportInput);
                    }
                }
            }
            else // クラス1、2以外
            {
                // Only the current input is set; SupportInputs stays empty.
                pj.Input = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
        }

        /// <summary>
        /// Looks up a raw input code in the model table and returns its name, or the placeholder
        /// for any code the table lacks.
        /// </summary>
        private static string GetInputName(string response, Dictionary<string, string> pjInput)
        {
            if (pjInput.ContainsKey(response))
            {
                return pjInput[response];
            }
            else
            {
                return DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
        }

        /// <summary>
        /// プロジェクターの情報を通信エラーに設定
        /// </summary>
        /// <param name="pj">更新するプロジェクター</param>
        private static void AllError(Zprojector pj)
        {
            // 全ての情報を設定
            pj.Model = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            // Class, SupportInputs, IsZcommandSupport and IsRemoteOrWebAppSupport are not touched,
            // so they keep whatever an earlier fetch stored.
            pj.Company = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.Status = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.Error = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.ErrorDetail = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.Input = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.Mute = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.LampTime = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.SerialNumber = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            pj.OtherInformation = DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            // Clearing both flags makes RemoteControlExceute do nothing for this projector.
            pj.IsWebAppSupport = false;
            pj.IsRemoteControlSupport = false;
        }

        ///
        /// エラー情報を文字列へ変換
        ///
        private static string GetErrorDetail(char[] errors, char warning, char error)
        {
            // Every caption after the first starts with a newline, giving one line per device. For
            // "010200" the result reads Fan No Error, Lamp Warning, Temp No Error, Cover Error,
            // Filter No Error, Other No Error.
            string[] devices = { "Fan: ", "\nLamp: ", "\nTemp: ", "\nCover: ", "\nFilter: ", "\nOther: " };

            StringBuilder detail = new StringBuilder();
            // A reply shorter than six characters yields only as many lines as it has characters;
            // an empty reply gives an empty string.
            for (int i = 0; i < errors.Length && i < devices.Length; i++)
            {
                // The caption list has six entries, one per device position; a longer reply's
                // further characters have no caption and are not shown.
                detail.Append(devices[i]);
                // The caller passes '1' as warning and '2' as error; any other character counts as
                // no error.
                if (errors[i] == error)
                {
                    detail.Append(DISPLAY_STR_ERROR);
                }
                else if (errors[i] == warning)
                {
                    detail.Append(DISPLAY_STR_WARNING);
                }
                else
                {
                    detail.Append(DISPLAY_STR_NO_ERROR);

                }
            }

            return detail.ToString();
        }

        /// <summary>
        /// Shared lookup for power, mute and error replies; a key missing from the table, such as
        /// the placeholder or an error text, yields the placeholder. A null response would make
        /// ContainsKey throw.
        /// </summary>
        private static string ConvertForDisplay(string response, Dictionary<string, string> convertDic)
        {
            if (convertDic.ContainsKey(response))
            {
                return convertDic[response];
            }
            else
            {
                return DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
        }

        /// <summary>
        /// Keeps the text before the first space and appends "h"; a reply without spaces is used
        /// whole, e.g. "800" becomes "800h".
        /// </summary>
        private static string GetLampTimeStr(string response)
        {
            if (response == DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
            {
                return DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
            return (response.Split(' ')[0] + "h");
        }

        private static string GetInputStr(string response)
        {
            if (response == DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
            {
                return DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED;
            }
            // Only two-character codes are decoded; the placeholder was handled above and any
            // other length gives an empty string.
            if (response.Length != 2)
            {
                return string.Empty;
            }

            char[] array = response.ToCharArray();
            // The first character must be '1' to '5', the keys of the type table; the second must
            // lie strictly between '0' and 'A' in character order, which covers '1' to '9' and
            // some punctuation.
            if (('0' < array[0]) && (array[0] < '6') && ('0' < array[1]) && (array[1] < 'A'))
            {
                // Adding a char to a string appends it, e.g. "25" becomes "VIDEO5".
                return s_dicInputStr[array[0]] + array[1];
            } else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Power reply codes to display text; GetTraceProjector filters on the "ON" value.
        /// </summary>
        private static Dictionary<string, string> CreateStatusDic()
        {
            return new Dictionary<string, string>
            {
                { "0", "OFF" },
                { "1", "ON" },
                { "2", "Cooling" },
                { "3", "Warm Up" },
            };
        }

        /// <summary>
        /// Only these four reply codes have text; any other reply, such as "10", shows as the
        /// placeholder.
        /// </summary>
        private static Dictionary<string, string> CreateMuteDic()
        {
            return new Dictionary<string, string>
            {
                { "11", "Video" },
                { "21", "Audio" },
                { "31", "AV" },
                { "30", "OFF" },
            };
        }

        /// <summary>
        /// Error summary text by severity digit; "0" maps to an empty string, so a projector
        /// without errors shows a blank summary.
        /// </summary>
        private static Dictionary<string, string> CreateErrorDic()
        {
            return new Dictionary<string, string>
            {
                { "2", DISPLAY_STR_ERROR },
                { "1", DISPLAY_STR_WARNING },
                { "0", string.Empty },
            };
        }

        /// <summary>
        /// Keys are the first character of a two-character input code; only '1' to '5' exist,
        /// matching the range check in GetInputStr.
        /// </summary>
        private static Dictionary<char, string> CreateGetInputDic()
        {
            return new Dictionary<char, string>
            {
                { '1', "RGB" },
                { '2', "VIDEO" },
                { '3', "DIGITAL" },
                { '4', "STORAGE" },
                { '5', "NETWORK" },
            };
        }

        //
        //   Zプロジェクター判断用 会社名、及び機種名判断関数
        //
        private static bool IsZcommandSupport(Zprojector pj)
        {
            // Both the exact maker name and one of the two model prefixes are required; Model must
            // be non-null once Company matches.
            if (pj.Company != ZCMD_SUPPORT_COMPANY)
            {
                return false;
            }
            else if (pj.Model.StartsWith(ZCMD_SUPPORT_MODEL_ZUH) || pj.Model.StartsWith(ZCMD_SUPPORT_MODEL))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs once, when IsRemoteControlExist is initialized with the type, so installing or
        /// removing the program later is seen only in a new process.
        /// </summary>
        private static bool IsExistRemoteControlApp()
        {
            if (System.IO.File.Exists(REMOTE_CONTROL_PATH))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only models with the shorter prefix, the supported maker and the program present
        /// qualify; the longer prefix is rejected first because it also matches the shorter one.
        /// Model must be non-null.
        /// </summary>
        private static bool IsRemoteControlSupport(Zprojector pj)
        {
            if (pj.Model.StartsWith(ZCMD_SUPPORT_MODEL_ZUH))
            {
                return false; // リモコンアプリは対応していない
            }
            else if (pj.Model.StartsWith(ZCMD_SUPPORT_MODEL) && pj.Company == ZCMD_SUPPORT_COMPANY)
            {
                if (IsRemoteControlExist)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        // プロジェクターがWeb UI対応機種かを判定
        private static bool IsWebControlSupport(Zprojector pj)
        {
            // Web page support is limited to the longer model prefix with the supported maker
            // name.
            if (pj.Model.StartsWith(ZCMD_SUPPORT_MODEL_ZUH) && pj.Company == ZCMD_SUPPORT_COMPANY)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the chosen trace for each projector in turn on the thread pool: DetailOnly uses
        /// only the Z-command controller, while All first refreshes the PJLink data. An unlisted
        /// kind does nothing, and errors reach OnExceptionOccurred as in the other async methods.
        /// </summary>
        public static Task TraceAsync(List<Zprojector> pjs, KindOfTrace kindOfTrace, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                foreach (var pj in pjs)
                {
                    // キャンセル要求
                    if (ct.IsCancellationRequested)
                    {
                        // Cancellation is checked only between projectors; the task then completes
                        // normally.
                        return;
                    }

                    switch (kindOfTrace)
                    {
                        case KindOfTrace.DetailOnly:
                            TraceOnlyDetail(pj);
                            break;
                        case KindOfTrace.All:
                            TraceAll(pj);
                            break;
                        default:
                            break;
                    }
                }
            }).ContinueWith(task =>
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    // スレッド内部で発生したエラー
                    OnExceptionOccurred?.Invoke(null, task.Exception.InnerException);
                }
                task.Dispose();
            });
        }

        /// <summary>
        /// Same sequence as GetDetailInfosAsync but calling the controller's TraceAll; a failed
        /// PJLink connection leaves the fields unchanged and the trace still runs.
        /// </summary>
        private static void TraceAll(Zprojector pj)
        {
            ProjectorCommand pjLinkCtrl = new PjlinkCommand(pj.IPAddress, pj.Password, ZprojectorControl.Timeout);
            IZCommandCtrlImpl zCmdCtrl = CreateZCommandCtrlImpl(pj);
            try
            {
                if (pjLinkCtrl.Open())
                {
                    GetBasicInfosInternal(pj, pjLinkCtrl);
                }
            }
            finally
            {
                pjLinkCtrl.Close();
            }

            if (zCmdCtrl != null)
            {
                zCmdCtrl.TraceAll(pj);
            }
        }


        /// <summary>
        /// Skips the PJLink refresh, so the controller is chosen from the Model already stored;
        /// projectors without a matching model are skipped without notice.
        /// </summary>
        private static void TraceOnlyDetail(Zprojector pj)
        {
            IZCommandCtrlImpl zCmdCtrl = CreateZCommandCtrlImpl(pj);
            if (zCmdCtrl != null)
            {
                zCmdCtrl.TraceOnlyDetail(pj);
            }
        }

        /// <summary>
        /// 検索パラメータの検証
        /// </summary>
        private static bool ValidateSearchParameters(string broadcastAddress, Action<SearchResult> resultCallback)
        {
            // A null callback, a blank address or text that IPAddress.TryParse rejects each stop
            // the search before any socket is opened.
            if (resultCallback == null)
                return false;
            if (string.IsNullOrWhiteSpace(broadcastAddress))
                return false;
            if (!System.Net.IPAddress.TryParse(broadcastAddress, out _))
                return false;
            return true;
        }

        /// <summary>
        /// プロジェクタの検索
        /// </summary>
        public static void SearchProjectors(
            string broadcastAddress,
            int searchTime,
            Action<SearchResult> resultCallback,
            IEnumerable<string> existingIPAddresses = null,
            Action<SearchProjectorStatus> statusCallback = null)
        {
            // Invalid input returns without raising any callback.
            if (!ValidateSearchParameters(broadcastAddress, resultCallback))
                return;

            var udpCmd = new PjlinkCommandUdp(broadcastAddress);
            var respondedIPs = new HashSet<string>();
            var lockObject = new object();

            // Seeding with already registered addresses makes their replies count as duplicates,
            // so only new projectors are reported.
            if (existingIPAddresses != null)
            {
                foreach (var ip in existingIPAddresses)
                    respondedIPs.Add(ip);
            }

            try
            {
                // Blocks the calling thread for the whole search time; detail queries started
                // during the search may still call resultCallback after this method returns and
                // the socket is closed.
                if (udpCmd.Open())
                {
                    udpCmd.Send(PjCommand.Search);
                    PerformUdpSearch(udpCmd, respondedIPs, lockObject, resultCallback, searchTime);
                }
            }
            finally
            {
                // Runs whether Open failed, the search ended or a receive threw.
                udpCmd.Close();
            }
        }

        /// <summary>
        /// UDP探索を実行
        /// </summary>
        private static void PerformUdpSearch(
            PjlinkCommandUdp udpCmd,
            HashSet<string> respondedIPs,
            object lockObject,
            Action<SearchResult> resultCallback,
            int searchTime)
        {
            // searchTime is in seconds: with 5 the loop keeps receiving until five seconds after
            // this point, however many replies arrive. Zero or a negative value ends it at once.
            DateTime start = DateTime.Now;
            TimeSpan searchTimeout = TimeSpan.FromSeconds(searchTime);

            while (DateTime.Now - start < searchTimeout)
            {
                // Each receive gets only the time left, so the last wait ends at the deadline.
                TimeSpan remainingTime = searchTimeout - (DateTime.Now - start);
                // Covers the clock passing the deadline between the loop test and this line.
                if (remainingTime.TotalMilliseconds <= 0)
                    break;

                // Replies from which no MAC address can be extracted are ignored.
                if (TryReceiveUdpResponse(udpCmd, remainingTime, out string ip, out string mac))
                {
                    ProcessUdpResponse(ip, mac, respondedIPs, lockObject, resultCallback);
                }
            }
        }

        /// <summary>
        /// UDPレスポンスを受信
        /// </summary>
        private static bool TryReceiveUdpResponse(PjlinkCommandUdp udpCmd, TimeSpan remainingTime, out string ipAddress, out string macAddress)
        {
            ipAddress = null;
            macAddress = null;

            var receiveTask = udpCmd.ReceiveAsync();
            // The remaining time is truncated to whole milliseconds; when the wait runs out the
            // method returns false without reading a result.
            if (!receiveTask.Wait((int)remainingTime.TotalMilliseconds))
                return false;

            var result = receiveTask.Result;
            ipAddress = result.RemoteEndPoint.Address.ToString();
            // The datagram is read as ASCII and handed to ExtractMacAddress; the sender's address
            // comes from the endpoint, not the payload.
            string response = Encoding.ASCII.GetString(result.Buffer);
            macAddress = PjlinkCommandUdp.ExtractMacAddress(response);

            // An empty or null MAC makes the reply count as not received.
            return !string.IsNullOrEmpty(macAddress);
        }

        /// <summary>
        /// UDPレスポンスを処理
        /// </summary>
        private static void ProcessUdpResponse(string ipAddress, string macAddress, HashSet<string> respondedIPs, object lockObject, Action<SearchResult> resultCallback)
        {
            bool isNewIP = false;
            // Test and insert happen under one lock, so each address is claimed once and started
            // on a single detail query.
            lock (lockObject)
            {
                if (!respondedIPs.Contains(ipAddress))
                {
                    respondedIPs.Add(ipAddress);
                    isNewIP = true;
                }
            }

            if (isNewIP)
            {
                // Details are fetched on a separate, unawaited thread pool task so slow TCP
                // queries do not delay receiving further replies.
                Task.Run(() => RetrieveProjectorDetailsAndCallback(ipAddress, macAddress, resultCallback));
            }
        }

        /// <summary>
        /// プロジェクタの詳細情報を取得してコールバック
        /// </summary>
        private static void RetrieveProjectorDetailsAndCallback(string ipAddress, string macAddress, Action<SearchResult> resultCallback)
        {
            string modelName = "";
            string serialNumber = "";

            // Queried with an empty password and name; if the connection fails both values stay
            // empty and the display name falls back to the address form.
            var pjLinkCmd = new PjlinkCommand(ipAddress, "", ZprojectorControl.Timeout);
            try
            {
                if (pjLinkCmd.Open())
                {
                    modelName = pjLinkCmd.Send(PjCommandMethod.Get, PjCommand.Model, "", ipAddress);
                    serialNumber = pjLinkCmd.Send(PjCommandMethod.Get, PjCommand.SerialNumber, "", ipAddress);
                }
            }
            finally
            {
                pjLinkCmd.Close();
            }

            string displayName = GenerateDisplayName(modelName, serialNumber, ipAddress);
            var projector = new SearchResult
            {
                IsSelected = false,
                Name = displayName,
                IPAddress = ipAddress,
                Model = modelName,
                SerialNumber = serialNumber,
                MACAddress = macAddress,
            };

            // Called from a thread pool thread, possibly at the same time as other results.
            resultCallback(projector);
        }

        /// <summary>
        /// PJLinkレスポンスが有効値かどうかを判定
        /// </summary>
        private static bool IsValidResponse(string value)
        {
            // Empty text, the PJLink access error reply and the placeholder all count as no value.
            if (string.IsNullOrEmpty(value))
                return false;
            if (value == PJLINK_ACCESS_ERROR)
                return false;
            if (value == DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED)
                return false;
            return true;
        }

        /// <summary>
        /// 表示名を生成
        /// </summary>
        private static string GenerateDisplayName(string modelName, string serialNumber, string ipAddress)
        {
            bool hasModel = IsValidResponse(modelName);
            bool hasSerial = IsValidResponse(serialNumber);

            string modelPart;
            if (hasModel)
            {
                modelPart = modelName;
            }
            else
            {
                string ipLastOctet = ipAddress.Split('.')[3].PadLeft(3, '0');
                modelPart = "PJ" + ipLastOctet;
            }

            // With no model and no serial the name is "PJ005_0000"; model M1 and serial 12345 give
            // "M1_12345".
            string serialPart = hasSerial ? serialNumber : "0000";

            return modelPart + "_" + serialPart;
        }
    }
}
