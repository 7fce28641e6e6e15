/*
 * Window that records trace data from projectors chosen in a grid into a log file picked by the
 * user. Start sets the log path, locks the inputs, runs one full trace at once and then a
 * detail-only trace every TraceInterval minutes on the UI thread, skipping a tick while the
 * previous trace is still running. Stop cancels the shared token, ends the timer, clears the log
 * path and restores the inputs. While the progress circle is shown, a window-message hook blocks
 * moving and closing the window.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using ReactiveUI;
using WelmeTor.Log;
using WelmeTor.Model;
using WelmeTor.ViewComponents.Windows;
using WelmeTor.ViewModel;
using WelmeTor.View;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive;
using System.Linq;
using System.Threading.Tasks;
using WelmeTor.Util;
using System.Threading;
using WelmeTor.View.Util;

namespace WelmeTor
{
    /// <summary>TraceWindowのビュー基底クラスです。</summary>
    /// <remarks>
    /// 【引用】https://github.com/reactiveui/ReactiveUI/issues/1499
    /// </remarks>
    public class TraceWindowViewBase : ReactiveWindow<TraceWindowViewModel>
    {
    }

    /// <summary>
    /// TraceWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TraceWindow : TraceWindowViewBase
    {
        #region Prevention of transition operation during progress display
        private WaitCircle _wait;

        /// <summary>ウィンドウメッセージを処理するコールバック関数</summary>
        /// <remarks>プロセッシングサークル表示中になると[移動][x]の入力を無効にします。</remarks>
        /// <param name="hwnd">メッセージを受け取るウィンドウのハンドル</param>
        /// <param name="msg">メッセージの識別番号</param>
        /// <param name="wParam">メッセージの付加情報。内容はメッセージ ID に依存します</param>
        /// <param name="lParam">メッセージの付加情報。内容はメッセージ ID に依存します</param>
        /// <param name="handled">メッセージ ハンドラーによってメッセージが処理されたかどうかを判別</param>
        /// <returns>メッセージ ハンドラーの戻り値</returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 移動を無効
            if (msg == 0xA1 && wParam.ToInt32() == 2 && this._wait != null)
            {
                // Marking the message handled keeps it from default processing, so the window
                // cannot be dragged while _wait exists, that is, between Start and Stop.
                handled = true;
            }
            // ウィンドウの閉じる・移動を無効
            if (msg == 0x112)
            {
                // System-menu close and move commands, including Alt+F4 and the title-bar close
                // button, are ignored while a trace runs. The low four bits are used by the system
                // and masked off.
                if ((wParam.ToInt32() & 0xFFF0) == 0xF060 || (wParam.ToInt32() & 0xFFF0) == 0xF010)
                {
                    if (this._wait != null)
                    {
                        handled = true;
                    }
                }
            }
            // Zero is returned for every message. Messages that are not blocked leave handled
            // false and are processed normally.
            return IntPtr.Zero;
        }
        #endregion

        #region Trace関連
        /// <summary>
        /// Filled with the current date as yyyyMMdd, giving Z-PJM_Trace_ followed by eight digits
        /// and .log as the suggested name.
        /// </summary>
        private const string TRACE_DEFAULT_FILENAME = "Z-PJM_Trace_{0}.log";
        private const string TRACE_DEFAULT_EXT = ".log";
        private const string TRACE_FILTER = "Trace data|*.log";
        private IDisposable _traceTimer;
        private Task _currentTask;
        /// <summary>
        /// One token source covers every trace started between a Start and the next Stop. Stop
        /// cancels and replaces it, so a new run never gets an already cancelled token.
        /// </summary>
        private CancellationTokenSource _cs = new CancellationTokenSource();

        private void TraceInformation()
        {
            // A new detail trace starts only when no trace has run yet or the last one has ended,
            // so a slow trace is never overlapped by the next tick.
            if (_currentTask == null || _currentTask.Status == TaskStatus.Faulted || _currentTask.Status == TaskStatus.Canceled ||_currentTask.Status == TaskStatus.RanToCompletion) {
                _currentTask = ViewModel.Trace(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), KindOfTrace.DetailOnly, _cs.Token);
            }
        }

        private void StartTraceTimer()
        {
            // Stopping first ensures at most one timer is alive if Start runs again.
            StopTraceTimer();
            // Observable.Interval fires first after one full interval, for example 5 minutes for a
            // TraceInterval of 5, which is why Start also calls Trace directly. ObserveOn moves
            // ticks to the UI thread because TraceInformation reads the grid selection.
            _traceTimer = Observable.Interval(TimeSpan.FromMinutes(ViewModel.TraceInterval)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                this.TraceInformation();
            });
        }

        private void StopTraceTimer()
        {
            if (_traceTimer != null)
            {
                _traceTimer.Dispose();
                _traceTimer = null;
            }
        }

        /// <summary>
        /// ファイル保存ダイアログを表示して、ファイルパスを取得します。
        /// </summary>
        /// 
        /// <returns>保存ファイルのファイルパス</returns>
        private string ShowSaveFileDialg()
        {
            return CommonDiaglogUtil.ShowSaveFileDialg(GetDefaultTraceFileName(),
                                                       TRACE_DEFAULT_EXT,
                                                       TRACE_FILTER);
        }

        /// <summary>
        /// デフォルトのファイル名を取得します。
        /// </summary>
        /// 
        /// <returns>デフォルトのファイル名</returns>
        private string GetDefaultTraceFileName()
        {
            return string.Format(TRACE_DEFAULT_FILENAME, DateTime.Now.ToString("yyyyMMdd"));
        }
        #endregion

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public TraceWindow(List<Zprojector> projectors)
        {
            this.InitializeComponent();
            this.ViewModel = new TraceWindowViewModel(projectors);

            // EnsureHandle creates the native window before it is shown, so the message hook is in
            // place from the start.
            new WindowInteropHelper(this).EnsureHandle();
            // ウィンドウメッセージ取得
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));

            this.WhenActivated(this.Initialize);
        }

        /// <summary>
        /// 画面を初期化します。
        /// </summary>
        /// 
        /// <param name="disposable">オブジェクトが破棄されるときに実行する処理</param>
        private void Initialize(CompositeDisposable disposable)
        {
            // プロジェクター
            this.OneWayBind(this.ViewModel, viewModel => viewModel.Projectors, view => view._dgProjector.ItemsSource)
                .DisposeWith(disposable);

            // ボタン
            this.Bind(this.ViewModel, vm => vm.IsItemSelected, v => v._btnTraceStart.IsEnabled)
                .DisposeWith(disposable);

            this.Bind(this.ViewModel, vm => vm.TraceInterval, v => v._sdInterval.Value)
                .DisposeWith(disposable);
            // The label shows the same TraceInterval that the slider edits.
            this.Bind(this.ViewModel, vm => vm.TraceInterval, v => v._lbInterval.Content)
                .DisposeWith(disposable);

            _btnTraceStart.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Trace REC", "");
                ZLogger.Info($"Interval: {ViewModel.TraceInterval} min");

                var path = this.ShowSaveFileDialg();
                if(string.IsNullOrEmpty(path))
                {
                    // An empty path means the save dialog was cancelled. Nothing has been changed
                    // yet, so no state needs undoing.
                    return;
                }
                ZLogger.SetTraceLogFilePath(path);
                _dgProjector.IsEnabled = false;
                _sdInterval.IsEnabled = false;
                _lbIntervalTitle.IsEnabled = false;
                _lbInterval.IsEnabled = false;
                _btnTraceStop.Visibility = Visibility.Visible;
                _btnTraceStart.Visibility = Visibility.Hidden;

                StartTraceTimer();

                // The first trace collects everything, while later timer ticks request only
                // details.
                _currentTask = ViewModel.Trace(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), KindOfTrace.All, _cs.Token);

                _wait = new WaitCircle
                {
                    Owner = this
                };
                // Show rather than ShowDialog leaves this window usable, so the Stop button can
                // still be clicked while the circle is up.
                _wait.Show();
            }).DisposeWith(disposable);

            _btnTraceStop.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Trace Stop", "");
                // Cancelling before the token source is disposed below lets the running trace
                // observe the cancellation.
                _cs.Cancel();
                StopTraceTimer();
                ZLogger.SetTraceLogFilePath(string.Empty);
                _dgProjector.IsEnabled = true;
                _sdInterval.IsEnabled = true;
                _lbIntervalTitle.IsEnabled = true;
                _lbInterval.IsEnabled = true;
                _btnTraceStart.Visibility = Visibility.Visible;
                _btnTraceStop.Visibility = Visibility.Hidden;
                _wait.Close();
                // Clearing _wait lifts the move and close blocking in WndProc.
                _wait = null;
                _cs.Dispose();
                _cs = new CancellationTokenSource();
            }).DisposeWith(disposable);

            _dgProjector.Events().SelectionChanged.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Datagrid, ActionLog.Click, "Projector", "");
                // This flag drives the Start button's enabled state through the binding above.
                ViewModel.IsItemSelected = _dgProjector.SelectedItems.Count > 0;
            }).DisposeWith(disposable);


        }
    }
}
