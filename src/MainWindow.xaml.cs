/*
 * Code-behind for the main window: it binds WPF controls to MainWindowViewModel through ReactiveUI
 * and sends power, input and mute commands to the projectors selected in the grid. Each user
 * action is written to both ZLogger and UserOperationLog. The window tracks one status fetch
 * (_currentTask, driven by _cs) and one periodic refresh timer. Most actions that open a dialog or
 * change the listed projectors first call Cancel, which stops both, and then start a fresh fetch
 * and restart the timer. Bindings are built on activation and disposed with the activation scope,
 * and the grid height is recomputed whenever the window or its expanders change size.
 */
using log4net.Config;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelmeTor.Log;
using WelmeTor.Model;
using WelmeTor.Util;
using WelmeTor.View.Util;
using WelmeTor.ViewComponents.Windows;
using WelmeTor.ViewModel;

namespace WelmeTor
{
    /// <summary>
    /// メイン画面のクラス
    /// </summary>
    public partial class MainWindow : MainWindowViewBase
    {
        /// <summary>
        /// The {0} placeholder receives an eight-digit yyyyMMdd stamp from
        /// GetDefaultExportFileName, so each day proposes a different default export name.
        /// </summary>
        private const string EXPORT_DEFAULT_FILENAME = "Z-PJM_Config_{0}.dat";
        private const string IMPORT_DEFAULT_FILENAME = "";
        private const string IMPORT_EXPORT_DEFAULT_EXT = ".dat";
        private const string IMPORT_EXPORT_FILTER = "Import/Export data|*.dat";
        /// <summary>
        /// Looked up in the directory of the executing assembly by OpenManual, not in the working
        /// directory.
        /// </summary>
        private const string MANUAL_FILE_NAME = "Z-PJM_Manual.pdf";
        //ヘッダー高さ
        private const int DATAGRID_HEADER_HEIGHT = 32;

        /// <summary>
        /// Every GetProjectorStatus call receives this source's token. Cancel cancels it and then
        /// swaps in a new source, so fetches started afterwards do not get a token that is already
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _cs = new CancellationTokenSource();
        /// <summary>
        /// The single status fetch this window tracks. A value of null, or a task that is faulted,
        /// canceled or ran to completion, means a new fetch may start. RefreshBasicInformation
        /// relies on this so timer ticks never stack fetches.
        /// </summary>
        private Task _currentTask = null;

        /// <summary>
        /// Subscription to the interval timer, or null while stopped.
        /// StartRefreshBasicInformationTimer always disposes the old one first, so at most one
        /// timer is live.
        /// </summary>
        private IDisposable _refreshTimer = null;
        /// <summary>
        /// True only while RestoreSelectedProjectorGroup runs. It makes the group combo's
        /// SelectionChanged handler return early, so a selection set by the restore does not start
        /// a second Cancel and UpdateProjectors cycle.
        /// </summary>
        private bool _isRestoreConfig = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The view model must exist before InitializeZLogger, because the start-up log entries
            // read ViewModel.Config values.
            ViewModel = new MainWindowViewModel();
            ViewModel.Initialize();
            InitializeZLogger();
            // Exceptions reported by ZprojectorControl go to OnExceptionOccurred, which moves the
            // handling onto the UI thread through the Dispatcher.
            ZprojectorControl.OnExceptionOccurred += OnExceptionOccurred;
            PrepareApplicationSettings();
            // These initializers run on every activation. Each subscription is added to the
            // activation's CompositeDisposable, so nothing stays subscribed after deactivation.
            // InitializeProjector starts the first status fetch and the refresh timer.
            this.WhenActivated(disposable =>
            {
                InitializeCommon(disposable);
                InitializeProjector(disposable);
                InitializeCommand(disposable);
                InitializeLog(disposable);
                InitializeContextMenu(disposable);
            });
        }

        #region 初期化
        /// <summary>
        /// Commandの初期化
        /// </summary>
        /// <param name="disposable"></param>
        private void InitializeCommand(CompositeDisposable disposable)
        {
            //Input Source List
            this
                .OneWayBind(ViewModel, viewModel => viewModel.Inputs, view => view._cmbInput.ItemsSource)
                .DisposeWith(disposable);

            //Power On
            _btnPowerOn
                .Events().Click.Subscribe(x =>
                {
                    // Each toolbar command writes two entries, a ZLogger operation line and a
                    // UserOperationLog record, and then passes every selected row to the view
                    // model.
                    ZLogger.Operation(", , cmd, PowerON", nameof(InitializeCommand));
                    UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Power On", "");
                    // SelectedItems is copied into a list of Zprojector, the item type bound from
                    // ViewModel.Projectors. A later change of grid selection therefore does not
                    // alter the set being commanded.
                    ViewModel.PowerOn(_dgProjector.SelectedItems.Cast<Zprojector>().ToList());
                })
                .DisposeWith(disposable);
            //Power Off
            _btnPowerOff
                .Events().Click.Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, PowerOFF", nameof(InitializeCommand));
                    UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Power Off", "");
                    ViewModel.PowerOff(_dgProjector.SelectedItems.Cast<Zprojector>().ToList());
                })
                .DisposeWith(disposable);
            //Input Change
            _btnInput
                .Events().Click
                .Subscribe(x =>
                {
                    // An index of -1 means no input source is chosen, and the click is then
                    // ignored without any log entry.
                    if (_cmbInput.SelectedIndex != -1)
                    {
                        List<Zprojector> pjs = _dgProjector.SelectedItems.Cast<Zprojector>().ToList();
                        // Items in _cmbInput are SupportInput objects bound from ViewModel.Inputs.
                        // SourceNumber is what gets sent, and Name is only used for the user log.
                        string sourceNumber = (_cmbInput.SelectedItem as SupportInput).SourceNumber;
                        string name = (_cmbInput.SelectedItem as SupportInput).Name;
                        ZLogger.Operation(", , cmd, Input" + sourceNumber, nameof(InitializeCommand));
                        UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Input", name);
                        ViewModel.InputChange(pjs, sourceNumber);
                    }
                })
                .DisposeWith(disposable);
            //Mute
            _btnMute
                .Events().Click.Subscribe(x =>
                {
                    // The combo index is cast directly to MuteType, so the combo's item order must
                    // match the enum values. An index outside the three cases writes no log entry
                    // but is still passed to Mute.
                    MuteType muteType = (MuteType)_cmbMute.SelectedIndex;
                    switch(muteType)
                    {
                        case MuteType.AudioVideo:
                            ZLogger.Operation(", , cmd, Audio & Video Mute", nameof(InitializeCommand));
                            UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Mute Audio & Video On", "");
                            break;
                        case MuteType.Audio:
                            ZLogger.Operation(", , cmd, Audio Mute", nameof(InitializeCommand));
                            UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Mute Audio On", "");
                            break;
                        case MuteType.Video:
                            ZLogger.Operation(", , cmd, Video Mute", nameof(InitializeCommand));
                            UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Mute Video On", "");
                            break;
                    }
                    // Mute is called after the switch in every case, including when no case
                    // matched.
                    ViewModel.Mute(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), muteType);
                })
                .DisposeWith(disposable);
            _btnMuteOff
                .Events().Click.Subscribe(x =>
                {
                    // Same index-to-MuteType mapping as the Mute button, here used to turn the
                    // chosen mute kind off.
                    MuteType muteType = (MuteType)_cmbMute.SelectedIndex;
                    switch (muteType)
                    {
                        case MuteType.AudioVideo:
                            ZLogger.Operation(", , cmd, Audio & Video Mute OFF", nameof(InitializeCommand));
                            UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Mute Audio & Video Off", "");
                            break;
                        case MuteType.Audio:
                            ZLogger.Operation(", , cmd, Audio Mute OFF", nameof(InitializeCommand));
                            UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Mute Audio Off", "");
                            break;
                        case MuteType.Video:
                            ZLogger.Operation(", , cmd, Video Mute OFF", nameof(InitializeCommand));
                            UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Mute Video Off", "");
                            break;
                    }
                    ViewModel.MuteOff(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), muteType);
                })
                .DisposeWith(disposable);
        }

        private void InitializeLog(CompositeDisposable disposable)
        {
            // Two-way binding, so the view model's OperationLog and the text box stay in step in
            // both directions.
            this
                .Bind(ViewModel, viewModel => viewModel.OperationLog, view => view._tbLog.Text)
                .DisposeWith(disposable);
            _btnLogClear
                .Events().Click.Subscribe(async _ =>
                {
                    UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Log Clear", "");
                    // Asks for confirmation, and the operation log is cleared only on Yes.
                    var result = await MessageUtil.ShowMessageBox(MessageId.MSG03010007);
                    if (result == MessageBoxResult.Yes)
                    {
                        ViewModel.ClearOperationLog();
                    }
                })
                .DisposeWith(disposable);
            _tbLog
                .Events().TextChanged.Subscribe(_ =>
                {
                    // Scrolling on every text change keeps the newest log lines in view as entries
                    // are added.
                    _tbLog.ScrollToEnd();
                })
                .DisposeWith(disposable);
        }

        /// <summary>
        /// 全体の初期化
        /// </summary>
        /// <param name="disposable"></param>
        private void InitializeCommon(CompositeDisposable disposable)
        {
            //Title
            this
                .Bind(ViewModel, viewModel => viewModel.ProductName, view => view.Title)
                .DisposeWith(disposable);

            //画面サイズの変更した時のイベント
            this
                .Events().SizeChanged.Subscribe(x =>
                {
                    // The grid height depends on the window height, so every resize recomputes it.
                    AdujstLayout();
                })
                .DisposeWith(disposable);

            //Projector領域を展開
            _expPj
                .Events().Expanded.Subscribe(x =>
                {
                    // Expanding a section changes the height left for the projector grid, so the
                    // layout is recomputed after logging.
                    UserOperationLog.Write(ControlLog.Expandar, ActionLog.Click, "Projector", "");
                    AdujstLayout();
                })
                .DisposeWith(disposable);

            //Command領域を展開
            _expCmd
                .Events().Expanded.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.Expandar, ActionLog.Click, "Command", "");
                    AdujstLayout();
                })
                .DisposeWith(disposable);

            //Log領域を展開
            _expLog
                .Events().Expanded.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.Expandar, ActionLog.Click, "Log", "");
                    AdujstLayout();
                })
                .DisposeWith(disposable);

            // Closing stops the refresh timer and cancels any running fetch before the window goes
            // away.
            this
                .Events().Closing.Subscribe(x =>
                {
                    Cancel();
                })
                .DisposeWith(disposable);
        }

        /// <summary>
        /// メニューの初期化
        /// </summary>
        /// <param name="disposable"></param>
        private void InitializeContextMenu(CompositeDisposable disposable)
        {
            //Export Config
            _menuExportCfg
                .Events().Click
                .Subscribe(async x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Export Config", "");
                    // An empty or null path means the save dialog was dismissed, and nothing is
                    // exported.
                    string exportPath = ShowSaveFileDialg();
                    if (string.IsNullOrEmpty(exportPath))
                    {
                        return;
                    }
                    // The Yes/No answer is passed to ExportConfig as its boolean second argument;
                    // ExportConfig decides what that flag selects.
                    var result = await MessageUtil.ShowMessageBox(MessageId.MSG03010001);
                    try
                    {
                        // Any exception from ExportConfig ends in the failure message. The
                        // exception itself is not logged here.
                        ViewModel.ExportConfig(exportPath, result == MessageBoxResult.Yes);
                    }
                    catch
                    {
                        await MessageUtil.ShowMessageBox(MessageId.MSG03010012);
                    }
                })
                .DisposeWith(disposable);

            //Import Config
            _menuImportCfg
                .Events().Click
                .Subscribe(async x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Import Config", "");
                    string importPath = ShowOpenFileDialg();
                    if (string.IsNullOrEmpty(importPath))
                    {
                        return;
                    }
                    // The running fetch and the timer are stopped first, so the restore below
                    // starts the only fetch; the timer is started again afterwards.
                    Cancel();
                    try
                    {
                        // Order matters here: the imported config first rebuilds the group list,
                        // and only then is the selected group restored and a fetch started by
                        // RestoreSelectedProjectorGroup.
                        ViewModel.ImportConfig(importPath);
                        ViewModel.UpdateGroups();

                        RestoreSelectedProjectorGroup();
                    }
                    catch (Exception ex)
                    {
                        // On failure the user is told, the exception is logged, and a fetch is
                        // started again. Cancel left _currentTask null, so RefreshBasicInformation
                        // always starts one here.
                        await MessageUtil.ShowMessageBox(MessageId.MSG03010008);
                        ZLogger.Warn(ex, nameof(InitializeContextMenu));
                        RefreshBasicInformation();
                    }
                    // The timer is restarted whether the import succeeded or failed.
                    StartRefreshBasicInformationTimer();
                })
                .DisposeWith(disposable);

            //Close
            _menuExit
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Close", "");
                    // Close raises Closing, whose handler calls Cancel.
                    Close();
                })
                .DisposeWith(disposable);

            //Config
            _menuConfig
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Config", "");
                    // ShowConfig restarts the fetch and the timer itself once the dialog closes.
                    Cancel();
                    ShowConfig();
                })
                .DisposeWith(disposable);

            // 通信トレース
            _menuTrace
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Trace", "");
                    Cancel();
                    // The trace window receives the projectors currently displayed.
                    var trace = new TraceWindow(ViewModel.GetDisplayProjectors())
                    {
                        Owner = this
                    };
                    // The operation log handler is detached while the modal trace window is open
                    // and reattached afterwards. UpdateProjectors then reloads the list, starts a
                    // fetch and restarts the timer.
                    ViewModel.UnregistOperationLogEventHandler();
                    trace.ShowDialog();
                    ViewModel.RegistOperationLogEventHandler();
                    UpdateProjectors();
                })
                .DisposeWith(disposable);

            //Manual
            _menuManual
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Manual", "");
                    OpenManual();
                })
                .DisposeWith(disposable);

            //Operation Log Clear
            _menuLogClear
                .Events().Click.Subscribe(async x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Log Clear", "");
                    // Asks for confirmation. On No, nothing is stopped and the timer keeps
                    // running.
                    MessageBoxResult result = await MessageUtil.ShowMessageBox(MessageId.MSG03010004);
                    if (result == MessageBoxResult.Yes)
                    {
                        Cancel();
                        // The fetch and timer are stopped before the file is deleted, and
                        // UpdateProjectors restarts them afterwards.
                        ZLogger.DeleteOperarionLogFile();
                        UpdateProjectors();
                    }
                })
                .DisposeWith(disposable);

            //Version
            _menuVersion
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.MainMenu, ActionLog.Select, "Version", "");
                    // Modal version dialog; the fetch and timer are not touched.
                    Window version = new VersionWindow()
                    {
                        Owner = this
                    };
                    version.ShowDialog();
                })
                .DisposeWith(disposable);

            // The context menu repeats the toolbar commands but logs them as ContextMenu
            // selections.
            _menuPowerOn
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Power ON", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Power On", "");
                    ViewModel.PowerOn(_dgProjector.SelectedItems.Cast<Zprojector>().ToList());
                })
                .DisposeWith(disposable);

            _menuPowerOff
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Power OFF", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Power Off", "");
                    ViewModel.PowerOff(_dgProjector.SelectedItems.Cast<Zprojector>().ToList());
                })
                .DisposeWith(disposable);
            // Each mute menu item carries its own fixed MuteType instead of reading _cmbMute.
            _menuAVOn
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Audio & Video Mute ON", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Mute Audio & Video", "");
                    ViewModel.Mute(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), MuteType.AudioVideo);
                })
                .DisposeWith(disposable);
            _menuAudioOn
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Audio Mute ON", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Mute Audio", "");
                    ViewModel.Mute(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), MuteType.Audio);
                })
                .DisposeWith(disposable);
            _menuVideoOn
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Video Mute ON", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Mute Video", "");
                    ViewModel.Mute(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), MuteType.Video);
                })
                .DisposeWith(disposable);
            _menuAVOff
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Audio & Video Mute OFF", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Mute Audio & Video Off", "");
                    ViewModel.MuteOff(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), MuteType.AudioVideo);
                })
                .DisposeWith(disposable);
            _menuAudioOff
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Audio Mute OFF", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Mute Audio Off", "");
                    ViewModel.MuteOff(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), MuteType.Audio);
                })
                .DisposeWith(disposable);
            _menuVideoOff
                .Events().Click
                .Subscribe(x =>
                {
                    ZLogger.Operation(", , cmd, Video Mute OFF", nameof(InitializeContextMenu));
                    UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Mute Video Off", "");
                    ViewModel.MuteOff(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), MuteType.Video);
                })
                .DisposeWith(disposable);
        }

        /// <summary>
        /// プロジェクタの一覧表示等の初期化
        /// </summary>
        /// <param name="disposable"></param>
        private void InitializeProjector(CompositeDisposable disposable)
        {
            //コンボボックスにグループ対応の紐づけ
            this
              .OneWayBind(ViewModel, viewModel => viewModel.Groups, view => view._cmbGroup.ItemsSource)
              .DisposeWith(disposable);
            // Two-way binding of the selected group. A change from either side raises the
            // SelectionChanged handler below.
            this
                .Bind(ViewModel, viewModel => viewModel.SelectedGroup, view => view._cmbGroup.SelectedItem)
                .DisposeWith(disposable);
          
            //プロジェクター一覧を紐づけ
            this
              .OneWayBind(ViewModel, viewModel => viewModel.Projectors, view => view._dgProjector.ItemsSource)
              .DisposeWith(disposable);

            // 定期情報更新タイマー開始
            RestoreSelectedProjectorGroup();
            // RestoreSelectedProjectorGroup has already started the first fetch, and the timer
            // starts after it.
            StartRefreshBasicInformationTimer();

            //設定情報ボタン押下
            _btnConfig
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Config", "");
                    // The fetch and timer are stopped before the config dialog opens, and
                    // ShowConfig restarts them.
                    Cancel();
                    ShowConfig();
                })
                .DisposeWith(disposable);

            //Refreshボタン押下
            _btnRefresh
                .Events().Click.Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Main Refresh", "");
                    Cancel();
                    // After Cancel, a new fetch runs on the fresh token and is handed to a
                    // WaitCircle owned by this window. The timer is then restarted.
                    ZLogger.Operation(", , cmd,  Refresh", nameof(InitializeProjector));

                    WaitCircle wc = new WaitCircle()
                    {
                        Owner = this
                    };
                    _currentTask = ViewModel.GetProjectorStatus(_cs.Token);
                    wc.ExceuteTask(_currentTask);
                    StartRefreshBasicInformationTimer();
                })
                .DisposeWith(disposable);

            //グループ変更時
            _cmbGroup
                .Events().SelectionChanged.Subscribe(x =>
                {
                    // Selection changes caused by RestoreSelectedProjectorGroup are ignored here.
                    if (_isRestoreConfig)
                    {
                        return;
                    }
                    // A null selection, such as while the group list is being replaced, neither
                    // cancels nor reloads.
                    if (_cmbGroup.SelectedItem != null)
                    {
                        UserOperationLog.Write(ControlLog.ComboBox, ActionLog.Select, "Projector Group", "");
                        Cancel();
                        UpdateProjectors();
                    }
                })
                .DisposeWith(disposable);

            //プロジェクター一覧ダブルクリック
            _dgProjector
                .Events().MouseDoubleClick
                .Where(x => { return x.LeftButton == MouseButtonState.Pressed; })
                .Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.Datagrid, ActionLog.DoubleClick, "Projector", "");
                    // Hit-tests at the click point in window coordinates and takes the hit
                    // element's DataContext. Double clicks on headers or empty space therefore
                    // yield null and do nothing.
                    Zprojector pj = GetListViewItem(x.GetPosition(this));
                    if (pj == null)
                    {
                        return;
                    }
                    // The detail window opens only for projectors that report Zcommand support.
                    if(!pj.IsZcommandSupport)
                    {
                        return;
                    }
                    Cancel();

                    // 詳細画面を開く
                    Window detail = new DetailWindow(pj)
                    {
                        Owner = this
                    };
                    // As with the trace window, the log handler is detached during the modal
                    // dialog, and the list is reloaded afterwards.
                    ViewModel.UnregistOperationLogEventHandler();
                    detail.ShowDialog();
                    ViewModel.RegistOperationLogEventHandler();
                    UpdateProjectors();
                })
                .DisposeWith(disposable);

            //プロジェクタ一覧選択変更時
            _dgProjector.Events().SelectionChanged
                .Subscribe(x =>
                {
                    UserOperationLog.Write(ControlLog.Datagrid, ActionLog.Click, "Projector", "");
                    if (_dgProjector.SelectedItems != null)
                    {
                        // Command controls are enabled when at least one row is selected.
                        int selectedItemCount = _dgProjector.SelectedItems.Count;
                        bool isEnable = selectedItemCount != 0;
                        _gridCommand.IsEnabled = isEnable;
                        CommandContexMenuEnable(isEnable);
                        // The Input submenu is rebuilt only for exactly one selected row. With
                        // several rows selected it is left as it was.
                        if (selectedItemCount != 1)
                        {
                            return;
                        }
                        CommandMenuUpadate(_dgProjector.SelectedItem as Zprojector);
                    }
                    else
                    {
                        _gridCommand.IsEnabled = false;
                        CommandContexMenuEnable(false);
                    }
                })
                .DisposeWith(disposable);

            //コンテキストメニュー起動時の選択プロジェクター変更対策
            _dgProjector.
                Events().PreviewMouseRightButtonUp
                .Subscribe(x => {
                    // The position is measured from the grid's top edge. A right-button release in
                    // the first 32 pixels (the header band) is marked handled. For example, Y = 10
                    // is stopped, while Y = 40 is in the rows and passes on.
                    Point point = x.GetPosition(_dgProjector);
                    if (DATAGRID_HEADER_HEIGHT > point.Y && point.Y > 0)
                    {
                        x.Handled = true;
                    }
                })
                .DisposeWith(disposable);
        }
        #endregion

        private void OpenManual()
        {
            // The manual is looked for next to the executable and opened by its file association.
            // A missing file or viewer is logged and the program goes on.
            try
            {
                // Process.Start opens the path through the shell's file association.
                System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MANUAL_FILE_NAME));
            }
            catch (Exception ex)
            {
                ZLogger.Warn(ex, nameof(OpenManual));
            }
        }

        /// <summary>
        /// 現在日付をのみを付加した設定ファイル名を取得する
        /// </summary>
        /// <returns>設定ファイル名</returns>
        private string GetDefaultExportFileName()
        {
            // Only the date is added to the name; no time is included.
            return string.Format(EXPORT_DEFAULT_FILENAME, DateTime.Now.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// 設定エクスポート用の保存ダイアログ表示
        /// </summary>
        /// <returns>選択したファイル名</returns>
        private string ShowSaveFileDialg()
        {
            // The default name, extension and filter are passed to the shared dialog helper. An
            // empty return means the dialog was cancelled.
            return CommonDiaglogUtil.ShowSaveFileDialg(GetDefaultExportFileName(), IMPORT_EXPORT_DEFAULT_EXT, IMPORT_EXPORT_FILTER);
        }

        /// <summary>
        /// 設定インポート用の読み込みダイアログ表示
        /// </summary>
        /// <returns>選択したファイル名</returns>
        private string ShowOpenFileDialg()
        {
            // Import proposes no file name, only the .dat extension and filter.
            return CommonDiaglogUtil.ShowOpenFileDialg(IMPORT_DEFAULT_FILENAME, IMPORT_EXPORT_DEFAULT_EXT, IMPORT_EXPORT_FILTER);
        }

        /// <summary>
        /// 各GridのSizeの再計算
        /// </summary>
        private void AdujstLayout()
        {
            //各列のヘッダー（50 + 20(filter)）＋ 行（38）のサイズ
            double dataGridOffset = 50 + 20;

            // The margin of 60 is subtracted twice below, 120 in all. The available height is the
            // full grid height minus the menu, the command and log expanders, those margins and
            // the group combo.
            double bottomMargin = 6 * 10;

            //メニュー、コマンド、ログ、グループ選択を除いた高さ
            double subtractCmdHeight = _gridAll.ActualHeight
                                            - _menuMain.ActualHeight
                                            - _expCmd.ActualHeight                                            
                                            - _expLog.ActualHeight
                                            - (bottomMargin * 2)                                            
                                            - _cmbGroup.ActualHeight;

            // PJL領域に全データが表示できる大きさ
            double pjsListAreaHeight= dataGridOffset + 38 * _dgProjector.Items.Count;

            // その小さい方を使用する
            if(pjsListAreaHeight < subtractCmdHeight )
            {
                // The smaller height wins, so a short list does not leave empty grid space. For
                // example, with 800 - 20 - 150 - 200 - 120 - 25 = 285 available, 5 projectors need
                // 70 + 38 * 5 = 260 and get 260, while 10 need 450 and get 285.
                subtractCmdHeight = pjsListAreaHeight;
            }
            // A window too small for the other sections would give a negative height, so it is
            // clamped to 0.
            if (subtractCmdHeight < 0)
            {
                subtractCmdHeight = 0;
            }
           
           //PJLの高さ
           _dgProjector.Height = subtractCmdHeight;
        }

        /// <summary>
        /// 設定画面を開く
        /// </summary>
        private void ShowConfig()
        {
            // The dialog edits the data from CloneConfigData, and only OK passes config.Config to
            // SaveConfigData. The dialog is centred on this window.
            ConfigWindow config = new ConfigWindow(ViewModel.CloneConfigData()) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (config.ShowDialog().Value)
            {
                // After a save the groups are rebuilt, the selection is restored (which starts a
                // fetch), and the timer restarts with the possibly changed RefreshInterval.
                ViewModel.SaveConfigData(config.Config);
                ViewModel.UpdateGroups();
                RestoreSelectedProjectorGroup();
                StartRefreshBasicInformationTimer();
            }
            else
            {
                // On Cancel the config is unchanged, so a fetch is simply started again along with
                // the timer.
                _currentTask = ViewModel.GetProjectorStatus(_cs.Token);
                StartRefreshBasicInformationTimer();
            }
        }

        /// <summary>
        /// プロジェクター一覧のクリック位置より、プロジェクターをクリックしているかチェックする
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private Zprojector GetListViewItem(Point pt)
        {
            // InputHitTest returns the topmost element at the point. Non-FrameworkElement hits
            // give null.
            FrameworkElement fe = InputHitTest(pt) as FrameworkElement;
            if (fe == null)
            {
                return null;
            }
            return fe.DataContext as Zprojector;
        }


        /// <summary>
        /// プロジェクタ一覧の更新
        /// </summary>
        private void UpdateProjectors()
        {
            // Clearing every column's SortDirection removes the sort arrows, because the reloaded
            // list is no longer in the old sort order.
            _dgProjector.Columns.ToList().ForEach(c => c.SortDirection = null);
            ViewModel.UpdateProjectors();
            // A new fetch always starts here, so callers must have called Cancel first to keep
            // _currentTask to a single fetch.
            _currentTask = ViewModel.GetProjectorStatus(_cs.Token);
            AdujstLayout();
            StartRefreshBasicInformationTimer();
        }

        /// <summary>
        /// 選択されている情報を復元
        /// </summary>
        private void RestoreSelectedProjectorGroup()
        {
            try
            {
                // The flag is set before the view model changes SelectedGroup. The finally block
                // clears it even if the restore throws.
                _isRestoreConfig = true;
                _dgProjector.Columns.ToList().ForEach(c => c.SortDirection = null);
                ViewModel.RestoreSelectedProjectorGroup();
                // The restore replaces the list, so a status fetch for the restored projectors
                // starts right away.
                _currentTask = ViewModel.GetProjectorStatus(_cs.Token);
                AdujstLayout();
            }
            finally
            {
                _isRestoreConfig = false;
            }
        }

        private void CommandContexMenuEnable(bool isEnable)
        {
            // Walks two levels: the children of each top-level context menu item are enabled or
            // disabled, while the top-level items stay as they are. Every item is cast as a
            // MenuItem.
            foreach (object item in _menuCommand.Items)
            {
                foreach (object child in (item as MenuItem).Items)
                {
                    (child as MenuItem).IsEnabled = isEnable;
                }
            }
        }

        private void CommandMenuUpadate(Zprojector pj)
        {
            // Tells the view model which single projector is selected before the Input submenu is
            // rebuilt for it.
            ViewModel.SelectProjector(pj);

            MenuItem inputMenu = null;
            foreach (object item in _menuCommand.Items)
            {
                MenuItem menu = item as MenuItem;
                // The Input submenu is found by its header text and emptied, so entries from an
                // earlier selection do not remain.
                if (menu.Header.ToString() == "Input")
                {
                    menu.Items.Clear();
                    inputMenu = menu;
                }
            }
            // With SupportInputs null the submenu stays empty. Otherwise there is one entry per
            // input, with its name as the header and its SourceNumber in Tag.
            if (pj.SupportInputs != null)
            {
                foreach (SupportInput input in pj.SupportInputs)
                {
                    MenuItem inputMenuItem = new MenuItem
                    {
                        Header = input.Name,
                        Tag = input.SourceNumber
                    };
                    inputMenuItem.Click += OnInputMenuClick;
                    inputMenu.Items.Add(inputMenuItem);
                }
            }
        }

        private void OnInputMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem inputMenuItem = sender as MenuItem;
            // Tag holds the SourceNumber set in CommandMenuUpadate. It is logged and then sent to
            // every selected projector.
            ZLogger.Operation(", , cmd, Input" + inputMenuItem.Tag.ToString(), nameof(OnInputMenuClick));
            string name = inputMenuItem.Header.ToString();
            UserOperationLog.Write(ControlLog.ContextMenu, ActionLog.Select, "Input", name);
            ViewModel.InputChange(_dgProjector.SelectedItems.Cast<Zprojector>().ToList(), inputMenuItem.Tag.ToString());
        }

        /// <summary>
        /// キャンセル処理
        /// </summary>
        private void Cancel()
        {
            StopRefreshBasicInformationTimer();
            // A task is cancelled and waited on only while it is still running. A null task or one
            // that is faulted, canceled or ran to completion skips this block.
            if (_currentTask != null && _currentTask.Status != TaskStatus.Faulted && _currentTask.Status != TaskStatus.Canceled && _currentTask.Status != TaskStatus.RanToCompletion)
            {
                // The token is cancelled first so the fetch can stop, and the task is then handed
                // to a WaitCircle owned by this window.
                _cs.Cancel();
                WaitCircle wc = new WaitCircle()
                {
                    Owner = this
                };
                wc.ExceuteTask(_currentTask);
                // The used source is disposed and replaced, so the next GetProjectorStatus call
                // gets an uncancelled token.
                _cs.Dispose();
                _cs = new CancellationTokenSource();
            }
            // After Cancel, _currentTask is always null, whatever path was taken.
            _currentTask = null;
        }

        private void RefreshBasicInformation()
        {
            // A timer tick starts a fetch only if no tracked fetch is still running. Otherwise the
            // tick is skipped rather than queued.
            if (_currentTask == null || _currentTask.Status == TaskStatus.Faulted || _currentTask.Status == TaskStatus.Canceled || _currentTask.Status == TaskStatus.RanToCompletion)
            {
                _currentTask = ViewModel.GetProjectorStatus(_cs.Token);
            }
        }

        /// <summary>
        /// 定期情報更新タイマー開始
        /// </summary>
        private void StartRefreshBasicInformationTimer()
        {
            StopRefreshBasicInformationTimer();
            // RefreshInterval is read in minutes. Observable.Interval first fires after one full
            // period, not at once; with 5, ticks come at 5, 10 and 15 minutes. ObserveOn moves
            // each tick to the UI thread, where _currentTask is read and replaced.
            _refreshTimer = Observable.Interval(TimeSpan.FromMinutes(ViewModel.Config.RefreshInterval))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    RefreshBasicInformation();
                });
        }

        /// <summary>
        /// 定期情報更新タイマー終了
        /// </summary>
        private void StopRefreshBasicInformationTimer()
        {
            // Safe to call repeatedly: a null subscription is skipped, and the field is cleared
            // after disposing.
            if (_refreshTimer != null)
            {
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
        }

        #region quick control buttons
        private void OnRemoteControlClick(object sender, RoutedEventArgs e)
        {
            // Clicks from anything other than a Button, or from a button whose DataContext is not
            // a Zprojector, are ignored.
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            Zprojector zpjl = btn.DataContext as Zprojector;
            if (zpjl == null)
            {
                return;
            }
            // The projector is taken from the button's DataContext, not from the grid's selection.
            ViewModel.RemoteControlExcecute(zpjl);
        }
        #endregion
        /// <summary>
        /// ZprojectorControlでExceptionが発生した際のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="exception"></param>
        private void OnExceptionOccurred(object sender, Exception exception)
        {
            // The Dispatcher runs the handler on the UI thread. It logs the stack trace, shows the
            // error message, and closes the window only if the answer is OK.
            Dispatcher.Invoke(async () =>
            {
                ZLogger.Error(exception.StackTrace, nameof(OnExceptionOccurred));
                MessageBoxResult result = await MessageUtil.ShowMessageBox(MessageId.MSG01010006);
                if (result == MessageBoxResult.OK)
                {
                    Close();
                }
            });
        }

        /// <summary>
        /// ロガーの初期化
        /// </summary>
        private void InitializeZLogger()
        {
            try
            {
                // The logger is initialized with the assembly name, log rotation runs, and the
                // start-up entries are written. InitializeZLogger runs after the view model exists
                // because those entries read its config.
                ZLogger.Initialize(Assembly.GetExecutingAssembly().GetName().Name);
                ZLogger.Rotation();
                ZLogger.Info("DRAVONOR PROJECTOR MANAGEMENT TOOL Start!!",nameof(InitializeZLogger));
                // The refresh interval is logged in minutes and the communication timeout in
                // seconds.
                ZLogger.Info($"Refresh Interval: {ViewModel.Config.RefreshInterval} min", nameof(InitializeZLogger));
                ZLogger.Info($"Connection Timeout: {ViewModel.Config.CommunicationTimeout} sec", nameof(InitializeZLogger));
            }
            catch
            {
                //ログ関連のエラーの場合
                if (MessageUtil.ShowOsMessageBox(MessageId.MSG03010011, "Log File Access Error") == MessageBoxResult.OK)
                {
                    // The application shuts down only when the OS message box returns OK.
                    Application.Current.Shutdown();
                }
            }
        }

        private void PrepareApplicationSettings()
        {
            // A false return from PrepareApplicationSettings means the config file could not be
            // prepared. The error box is shown, and the application shuts down on OK.
            if (!ViewModel.PrepareApplicationSettings())
            { 
                //コンフィグファイルに関連のエラーの場合
                if (MessageUtil.ShowOsMessageBox(MessageId.MSG03010010, "Configuration File Access Error") == MessageBoxResult.OK)
                {
                    Application.Current.Shutdown();
                }
            }
        }
    }
}
