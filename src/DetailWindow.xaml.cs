/*
 * Shows a projector's basic and detailed status in a WPF window, driven by ReactiveUI bindings to
 * a DetailWindowViewModel built from the given Zprojector. When the view activates, it binds
 * shared visibility rules first, then the basic-information fields, then the detail fields, and
 * finally starts the status fetch behind a WaitCircle. Every binding and event subscription is
 * added to the activation's CompositeDisposable, so they are released together when the view
 * deactivates. The firmware, temperature and fan sections are shown or hidden by the view model's
 * IsFpZModel and IsFpZuhModel flags. The expand-all button walks the logical tree to open every
 * Expander, and the refresh button repeats the status fetch.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using WelmeTor.Log;
using WelmeTor.Model;
using WelmeTor.ViewComponents.Windows;
using WelmeTor.ViewModel;

namespace WelmeTor
{
    /// <summary>
    /// DetailWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailWindow : DetailWindowViewBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pj"></param>
        public DetailWindow(Zprojector pj)
        {
            // InitializeComponent has to run first because it creates the named controls
            // (_tbProjectorName, _btnRefresh and the rest). The activation block and the bindings
            // refer to those fields, and they would be null without this call.
            InitializeComponent();

            // ViewModel is assigned before WhenActivated is registered so that, when activation
            // fires, every Bind and OneWayBind call already has a source. The status fetch started
            // during activation also calls into this same instance.
            ViewModel = new DetailWindowViewModel(pj);

            //ReactiveUIビューと接続する
            this.WhenActivated(disposable =>
            {
                // 共通要素をバインドする
                InitializeCommon(disposable);

                // 基本情報をバインドする
                InitializeBasicInforamtion(disposable);

                // 詳細情報をバインドする
                InitializeDetailInforamtion(disposable);

                // プロジェクタ詳細情報を取得する
                GetProjectorDetailStatusAsync();
            });
        }

        /// <summary>
        /// 基本情報の初期化
        /// </summary>
        private void InitializeBasicInforamtion(CompositeDisposable disposable)
        {
            // view.プロジェクタ名にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.ProjectorName, view => view._tbProjectorName.Text).DisposeWith(disposable);

            // view.IPアドレスにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.IpAddress, view => view._tbIpAdress.Text).DisposeWith(disposable);

            // view.パスワードにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.Password, view => view._password.Password).DisposeWith(disposable);

            // view.ランプ時間にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.LampTime, view => view._tbLampTime.Text).DisposeWith(disposable);

            // view.状態にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.Status, view => view._tbStatus.Text).DisposeWith(disposable);

            // view.Modelにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.Model, view => view._tbModel.Text).DisposeWith(disposable);

            // view.入力にコントロールを紐づける
            this.OneWayBind(ViewModel, viewModel => viewModel.Inputs, view => view._lbInputs.ItemsSource).DisposeWith(disposable);

            // view.シリアル番号にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.SerialNumber, view => view._tbSerialNum.Text).DisposeWith(disposable);

            // view.分類にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.Class, view => view._tbClass.Text).DisposeWith(disposable);

            // view.その他情報にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.OtherInformation, view => view._tbOther.Text).DisposeWith(disposable);


            // view.パスワードをキー入力無効にする
            _password.Events().PreviewKeyDown
            .Subscribe(x => x.Handled = true)
            .DisposeWith(disposable);
        }

        /// <summary>
        /// 共通要素の初期化
        /// </summary>
        private void InitializeCommon(CompositeDisposable disposable)
        {
            // Firmware FP-Z
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZModel, view => view._gridFirmwareFpZ.Visibility, BooleanToVisibilityHint.None)
                .DisposeWith(disposable);
            // Firmware FP-Zuh
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZuhModel, view => view._gridFirmwareZuh.Visibility, BooleanToVisibilityHint.None)
                .DisposeWith(disposable);

            // Temp FP-Z
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZModel, view => view._gridTempFpZ.Visibility, BooleanToVisibilityHint.None)
                .DisposeWith(disposable);
            // Temp FP-Zuh
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZuhModel, view => view._gridTempZuh.Visibility, BooleanToVisibilityHint.None)
                .DisposeWith(disposable);

            // Fan FP-Z
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZModel, view => view._gridFanFpZ.Visibility, BooleanToVisibilityHint.None)
                .DisposeWith(disposable);
            // Fan FP-Zuh
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZuhModel, view => view._gridFanZuh.Visibility, BooleanToVisibilityHint.None)
                .DisposeWith(disposable);

            // LedIndicator
            // FP-Zのみ表示
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZModel, view => view._expanderLedIndicator.Visibility, BooleanToVisibilityHint.UseHidden)
                .DisposeWith(disposable);
            // UseHidden maps false to Visibility.Hidden rather than Collapsed, so the LED expander
            // and its border keep their layout space on models that are not FP-Z. The firmware,
            // temperature and fan grids above use the None hint, so they collapse completely and
            // the matching FP-Z or FP-Zuh grid takes their place.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsFpZModel, view => view._borderLedIndicator.Visibility, BooleanToVisibilityHint.UseHidden)
                .DisposeWith(disposable);

            // btn全開にボタンを押したらExpanderを全部開く
            _btnExpandMoveAll.Events()
                .Click
                .Subscribe(x => { 
                    // The click is logged before any expander changes state, so the log entry is
                    // written even if expanding later throws. The last argument is passed as an
                    // empty string.
                    UserOperationLog.Write(ControlLog.Expandar, ActionLog.Click, "Detail All", "");
                    // 再帰処理でExpandを取得して全開く
                    foreach (var e in GetAllExpander(this))
                    {
                        // The tree walk finishes and returns a full list before any IsExpanded
                        // value is set. Expanders nested inside other expanders are found through
                        // the logical tree even when their parent is still closed, so one click
                        // opens all levels. This includes the LED expander while it is Hidden.
                        e.IsExpanded = true;
                    }
                })
                .DisposeWith(disposable);

            // 更新アイコンを押したらプロジェクタの状態を更新する
            _btnRefresh.Events()
                .Click
                .Subscribe(x => {
                    // The refresh click is logged under the button category, while the expand-all
                    // click uses the expander category. Both use an empty final argument.
                    UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Detail Refresh", "");
                    // 状態情報取得中くるくる
                    var waitview = new WaitCircle() { Owner = this };
                    // Each click creates a new WaitCircle owned by this window, so the indicator
                    // is tied to the detail window rather than the main one. The view model's
                    // fetch is called first, and its result is handed to ExceuteTask. This repeats
                    // the body of the private GetProjectorDetailStatusAsync helper, so a change to
                    // how the fetch is shown must be made in both places.
                    waitview.ExceuteTask(ViewModel.GetProjectorDetailStatusAsync());
                })
                .DisposeWith(disposable);
        }

        /// <summary>
        /// プロジェクタ詳細情報を非同期で取得する
        /// </summary>
        private void GetProjectorDetailStatusAsync()
        {
            // 状態情報取得中くるくる
            var waitview = new WaitCircle() { Owner = this };
            // Despite the Async suffix, this method returns void and does not await anything. It
            // only hands the view model's fetch result to the WaitCircle, and the activation block
            // calls it after all bindings exist, so the values the fetch writes reach the
            // controls.
            waitview.ExceuteTask(ViewModel.GetProjectorDetailStatusAsync());
        }

        /// <summary>
        /// 再帰処理でExpanderを取得する
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private List<Expander> GetAllExpander(DependencyObject obj)
        {
            // A fresh list is built at every level of recursion, and each child's list is copied
            // into its parent's list. The result is a depth-first, pre-order sequence: for Window
            // → Grid → Expander A, whose content holds Expander B, the call on the Window returns
            // [A, B].
            var list = new List<Expander>();
            // The walk uses the logical tree, the elements as declared in XAML, rather than the
            // visual tree. Expander content is reached even when the expander is closed and its
            // content has not been drawn.
            foreach (var uiElement in LogicalTreeHelper.GetChildren(obj))
            {
                // LogicalTreeHelper.GetChildren yields plain objects. Content such as a string
                // inside a control can appear as a child, and those values are skipped because
                // they can neither be expanders nor be passed back into this method.
                if (uiElement is DependencyObject)
                {
                    // A matching Expander is added before its own children are searched. This is
                    // what puts an outer expander ahead of the expanders nested inside it.
                    if (uiElement is Expander)
                    {
                        // The cast cannot give null here, because the is check on the line above
                        // has already passed.
                        list.Add(uiElement as Expander);
                    }
                    // The method recurses into every DependencyObject, Expanders included, so
                    // nested expanders are found at any depth. A leaf element with no logical
                    // children returns an empty list and adds nothing.
                    list.AddRange(GetAllExpander(uiElement as DependencyObject));
                }
            }
            // If the starting object has no logical children, the result is an empty list rather
            // than null, so the caller's foreach simply does nothing.
            return list;
        }

        /// <summary>
        /// 詳細情報の初期化
        /// </summary>
        private void InitializeDetailInforamtion(CompositeDisposable disposable)
        {
            // view.ファームウェア情報DDPにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareDDP, view => view._tbFirmwareDDP.Text).DisposeWith(disposable);

            // view.LAN(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareLAN, view => view._tbFirmwareLAN.Text).DisposeWith(disposable);

            //温度情報
            // view.温度情報1にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempT1, view => view._tbTemp1.Text).DisposeWith(disposable);

            // view.温度情報2にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempT2, view => view._tbTemp2.Text).DisposeWith(disposable);

            // view.エラー情報にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.DetailError, view => view._tbError.Text).DisposeWith(disposable);

            // view.LedIndicator情報にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.LedIndicatior, view => view._tbLedIndicator.Text).DisposeWith(disposable);

            // view.ファン情報第1ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[0], view => view._tbFan1Tar.Text).DisposeWith(disposable);

            // view.ファン情報第1ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[0], view => view._tbFan1Cur.Text).DisposeWith(disposable);

            // view.ファン情報第2ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[1], view => view._tbFan2Tar.Text).DisposeWith(disposable);

            // view.ファン情報第2ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[1], view => view._tbFan2Cur.Text).DisposeWith(disposable);

            // view.ファン情報第3ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[2], view => view._tbFan3Tar.Text).DisposeWith(disposable);

            // view.ファン情報第3ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[2], view => view._tbFan3Cur.Text).DisposeWith(disposable);

            // view.ファン情報第4ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[3], view => view._tbFan4Tar.Text).DisposeWith(disposable);

            // view.ファン情報第4ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[3], view => view._tbFan4Cur.Text).DisposeWith(disposable);

            // view.ファン情報第5ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[4], view => view._tbFan5Tar.Text).DisposeWith(disposable);

            // view.ファン情報第5ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[4], view => view._tbFan5Cur.Text).DisposeWith(disposable);

            // view.ファン情報第6ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[5], view => view._tbFan6Tar.Text).DisposeWith(disposable);

            // view.ファン情報第6ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[5], view => view._tbFan6Cur.Text).DisposeWith(disposable);

            // view.ファン情報第7ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[6], view => view._tbFan7Tar.Text).DisposeWith(disposable);

            // view.ファン情報第7ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[6], view => view._tbFan7Cur.Text).DisposeWith(disposable);

            // view.ファン情報第8ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[7], view => view._tbFan8Tar.Text).DisposeWith(disposable);

            // view.ファン情報第8ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[7], view => view._tbFan8Cur.Text).DisposeWith(disposable);

            // view.ファン情報第9ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[8], view => view._tbFan9Tar.Text).DisposeWith(disposable);

            // view.ファン情報第9ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[8], view => view._tbFan9Cur.Text).DisposeWith(disposable);

            // view.ファン情報第10ファンの目標回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanTargetSpeeds[9], view => view._tbFan10Tar.Text).DisposeWith(disposable);

            // view.ファン情報第10ファンの現在回転数にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanCurrentSpeeds[9], view => view._tbFan10Cur.Text).DisposeWith(disposable);

            // view.ファームウェア情報Mainにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareMain, view => view._tbFirmwareMain.Text).DisposeWith(disposable);

            // view.ファームウェア情報F MCUにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareF_MCU, view => view._tbFirmwareF_MCU.Text).DisposeWith(disposable);

            // view.ファームウェア情報A MCUにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareA_MCU, view => view._tbFirmwareA_MCU.Text).DisposeWith(disposable);

            // view.ファームウェア情報Scalerにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareScaler, view => view._tbFirmwareScaler.Text).DisposeWith(disposable);

            // view.ファームウェア情報LAN Zuh(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareLAN, view => view._tbFirmwareLANZuh.Text).DisposeWith(disposable);

            // view.ファームウェア情報Formatterにコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareFormatter, view => view._tbFirmwareFormatter.Text).DisposeWith(disposable);

            // view.ファームウェア情報HDBaseT(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FirmwareHDBaseT, view => view._tbFirmwareHDBaseT.Text).DisposeWith(disposable);

            // view.温度情報System(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempSystem, view => view._tbTempSystem.Text).DisposeWith(disposable);

            // view.温度情報DMDBoard(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempDMDBoard, view => view._tbTempDMDBoard.Text).DisposeWith(disposable);

            // view.温度情報Environment (FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempEnvironment, view => view._tbTempEnvironment.Text).DisposeWith(disposable);

            // view.温度情報PW (FP Z*)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempPW, view => view._tbTempPW.Text).DisposeWith(disposable);

            // view.温度情報BLD1(FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempBLDs[0], view => view._tbTempBLD1.Text).DisposeWith(disposable);
            
            // view.温度情報BLD2(FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempBLDs[1], view => view._tbTempBLD2.Text).DisposeWith(disposable);
            
            // view.温度情報BLD3(FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempBLDs[2], view => view._tbTempBLD3.Text).DisposeWith(disposable);
            
            // view.温度情報BLD4(FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempBLDs[3], view => view._tbTempBLD4.Text).DisposeWith(disposable);
            
            // view.温度情報BLD5(FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempBLDs[4], view => view._tbTempBLD5.Text).DisposeWith(disposable);

            // view.温度情報BLD6(FP Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.TempBLDs[5], view => view._tbTempBLD6.Text).DisposeWith(disposable);

            // view.ファン情報Fan1(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[0], view => view._tbFan1Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan2(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[1], view => view._tbFan2Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan3(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[2], view => view._tbFan3Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan4(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[3], view => view._tbFan4Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan5(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[4], view => view._tbFan5Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan6(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[5], view => view._tbFan6Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan7(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[6], view => view._tbFan7Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan8(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[7], view => view._tbFan8Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan9(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[8], view => view._tbFan9Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan10(Z, FPZ)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[9], view => view._tbFan10Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan11(Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[10], view => view._tbFan11Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan12(Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[11], view => view._tbFan12Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan13(Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[12], view => view._tbFan13Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan14(Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[13], view => view._tbFan14Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan15(Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[14], view => view._tbFan15Info.Text).DisposeWith(disposable);

            // view.ファン情報Fan16(Z)にコントロールを紐づける
            this.Bind(ViewModel, viewModel => viewModel.FanInfos[15], view => view._tbFan16Info.Text).DisposeWith(disposable);
        }
    }
}
