/*
 * Code-behind for a settings dialog that edits a ConfigData through ConfigWindowViewModel:
 * projector groups and projectors, a broadcast search whose results can be entered, and
 * refresh-interval and timeout sliders. Bindings and event subscriptions are created each time the
 * window activates and are disposed with that activation. Each user action is written to the
 * operation log before the view model is called. After the dialog closes, the caller reads the
 * edited settings from Config and uses DialogResult to tell OK from Cancel.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using WelmeTor.ViewComponents.Windows;
using WelmeTor.ViewModel;
using System.Reactive.Linq;
using System.Windows.Controls;
using WelmeTor.Util;
using WelmeTor.Log;
using System.Reactive.Subjects;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using WelmeTor.ViewModel.Repository;

namespace WelmeTor
{
    /// <summary>ConfigWindowのビュー基底クラスです。</summary>
    /// <remarks>
    /// 【引用】https://github.com/reactiveui/ReactiveUI/issues/1499
    /// </remarks>
    public class ConfigWindowViewBase : ReactiveWindow<ConfigWindowViewModel>
    {
    }

    /// <summary>
    /// ConfigWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfigWindow : ConfigWindowViewBase
    {
        public ConfigWindow(ConfigData config)
        {
            InitializeComponent();
            // Config below returns ViewModel.Config, so callers receive whatever the view model
            // holds there, not the argument itself.
            ViewModel = new ConfigWindowViewModel(config);
            this.WhenActivated(disposable =>
            {
                InitializeProjector(disposable);
                InitializeSearch(disposable);
                InitializeSetting(disposable);
            });
        }

        /// <summary>
        /// 編集した設定
        /// </summary>
        public ConfigData Config => ViewModel.Config;

        private void InitializeProjector(CompositeDisposable disposable)
        {
            this.OneWayBind(ViewModel, vm => vm.Groups, v => v._tvGroups.ItemsSource).DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.NewGroupName, v => v._tbGroupName.Text).DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.NewProjectorName, v => v._tbProjectorName.Text).DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.NewProjectorIPAddress, v => v._tbIPAddress.Text).DisposeWith(disposable);
            // The add buttons are enabled only while the view model reports the current input as
            // addable.
            this.OneWayBind(ViewModel, vm => vm.CanAddGroup, v => v._btnAddGroup.IsEnabled).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.CanAddProjector, v => v._btnAddProjector.IsEnabled).DisposeWith(disposable);

            // SelectionChanged is a routed event that bubbles up from selectors inside the tabs,
            // so only events raised by the tab control itself are logged. If the selected item is
            // not a TabItem, the ?. chain passes null as the detail.
            _tabConfig.Events().SelectionChanged
                .Where(x => x.OriginalSource == _tabConfig)
                .Subscribe(x => UserOperationLog.Write(ControlLog.ConfigTab, ActionLog.Select, (_tabConfig.SelectedItem as TabItem)?.Header.ToString(), ""))
                .DisposeWith(disposable);
            _tvGroups.Events().SelectedItemChanged.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.TreeView, ActionLog.Select, "Group", "");
                // NewValue is whatever tree node was selected, and it is handed to the view model
                // untyped.
                ViewModel.Select(x.NewValue);
            }).DisposeWith(disposable);
            _btnAddGroup.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Add Group", ViewModel.NewGroupName);
                ViewModel.AddGroup();
            }).DisposeWith(disposable);
            _btnDeleteGroup.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Delete Group", "");
                ViewModel.DeleteGroup();
            }).DisposeWith(disposable);
            _btnAddProjector.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Add Projector", ViewModel.NewProjectorName);
                // PasswordBox.Password is not a dependency property and cannot be bound. It is
                // copied into the view model just before adding, then cleared from the box.
                ViewModel.NewProjectorPassword = _pbPassword.Password;
                ViewModel.AddProjector();
                _pbPassword.Clear();
            }).DisposeWith(disposable);
            _btnDeleteProjector.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Delete Projector", "");
                ViewModel.DeleteProjector();
            }).DisposeWith(disposable);
        }

        private void InitializeSearch(CompositeDisposable disposable)
        {
            this.Bind(ViewModel, vm => vm.BroadcastAddress, v => v._tbBroadcastAddress.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.SearchResults, v => v._dgSearchResult.ItemsSource).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.SearchStatus, v => v._tbSearchStatus.Text).DisposeWith(disposable);

            _btnSearch.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Search", ViewModel.BroadcastAddress);
                // The owned WaitCircle is given the running search task. Results and status reach
                // the grid and text block through the bindings above.
                new WaitCircle { Owner = this }.ExceuteTask(ViewModel.Search());
            }).DisposeWith(disposable);
            _btnEntry.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Entry", "");
                ViewModel.Entry();
            }).DisposeWith(disposable);
        }

        private void InitializeSetting(CompositeDisposable disposable)
        {
            this.Bind(ViewModel, vm => vm.RefreshInterval, v => v._sdRefreshInterval.Value).DisposeWith(disposable);
            // The label shows the same value the slider edits, so it follows slider moves through
            // the view model.
            this.OneWayBind(ViewModel, vm => vm.RefreshInterval, v => v._lbRefreshInterval.Content).DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.CommunicationTimeout, v => v._sdTimeout.Value).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.CommunicationTimeout, v => v._lbTimeout.Content).DisposeWith(disposable);

            // A value change is logged every time the slider moves, including intermediate
            // positions while dragging.
            _sdRefreshInterval.Events().ValueChanged
                .Subscribe(x => UserOperationLog.Write(ControlLog.Slider, ActionLog.Select, "Refresh Interval", x.NewValue.ToString()))
                .DisposeWith(disposable);
            _sdTimeout.Events().ValueChanged
                .Subscribe(x => UserOperationLog.Write(ControlLog.Slider, ActionLog.Select, "Communication Timeout", x.NewValue.ToString()))
                .DisposeWith(disposable);
            _btnOk.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "OK", "");
                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return this value.
                DialogResult = true;
            }).DisposeWith(disposable);
            _btnCancel.Events().Click.Subscribe(x =>
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Cancel", "");
                DialogResult = false;
            }).DisposeWith(disposable);
        }
    }
}
