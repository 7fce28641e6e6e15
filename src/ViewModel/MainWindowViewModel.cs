/*
 * Backs the main screen: loads the configuration, lists its groups, builds a Zprojector for each
 * projector of the selected group, and passes power, input, mute and status commands to
 * ZprojectorControl. Config is null until Initialize or SaveConfigData assigns it, so anything
 * that reads it must run after one of them. UpdateProjectors writes the selected group name to the
 * config file each time it runs. A saved or imported config also resets ZprojectorControl's
 * timeout. Operation log lines come from ZLogger.OnOperation and are appended through the
 * main-thread scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using WelmeTor.Log;
using WelmeTor.Model;
using WelmeTor.ViewModel.Repository;

namespace WelmeTor.ViewModel
{
    /// <summary>
    /// メイン画面のビューモデル
    /// </summary>
    public class MainWindowViewModel : ReactiveObject
    {
        private List<ProjectorGroup> _groups = new List<ProjectorGroup>();
        private ProjectorGroup _selectedGroup;
        private List<Zprojector> _projectors = new List<Zprojector>();
        private List<SupportInput> _inputs = new List<SupportInput>();
        private string _operationLog = string.Empty;
        /// <summary>
        /// Read from the assembly's product attribute; it is null when that attribute is absent.
        /// </summary>
        private string _productName = typeof(MainWindowViewModel).Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

        public ConfigData Config { get; private set; }

        public List<ProjectorGroup> Groups { get => _groups; set => this.RaiseAndSetIfChanged(ref _groups, value); }

        public ProjectorGroup SelectedGroup { get => _selectedGroup; set => this.RaiseAndSetIfChanged(ref _selectedGroup, value); }

        public List<Zprojector> Projectors { get => _projectors; set => this.RaiseAndSetIfChanged(ref _projectors, value); }

        /// <summary>
        /// 選択中プロジェクターの入力一覧
        /// </summary>
        public List<SupportInput> Inputs { get => _inputs; set => this.RaiseAndSetIfChanged(ref _inputs, value); }

        public string OperationLog { get => _operationLog; set => this.RaiseAndSetIfChanged(ref _operationLog, value); }

        public string ProductName { get => _productName; set => this.RaiseAndSetIfChanged(ref _productName, value); }

        /// <summary>
        /// 設定を読み込んでグループを一覧にし、通信タイムアウトを反映し、操作ログの受信を開始する
        /// </summary>
        public void Initialize()
        {
            Config = ConfigRepository.Load();
            UpdateGroups();
            ApplyTimeout();
            RegistOperationLogEventHandler();
        }

        /// <summary>
        /// 設定ファイルを準備する
        /// </summary>
        /// <returns>準備できなかった場合false</returns>
        public bool PrepareApplicationSettings()
        {
            try
            {
                ConfigRepository.Prepare();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and reaches the caller only as the false result.
                ZLogger.Error(ex);
                return false;
            }
        }

        public void UpdateGroups()
        {
            Groups = Config.Groups.ToList();
        }

        /// <summary>
        /// 保存されたグループ(なければ先頭)を選択し、そのプロジェクターを一覧にする
        /// </summary>
        public void RestoreSelectedProjectorGroup()
        {
            // Groups are matched by name, so a renamed or deleted group falls back to the first
            // group, and with no groups the selection becomes null.
            SelectedGroup = Groups.FirstOrDefault(g => g.Name == Config.SelectedGroupName) ?? Groups.FirstOrDefault();
            UpdateProjectors();
        }

        /// <summary>
        /// 選択グループのプロジェクターを一覧にし、選択を設定に保存する
        /// </summary>
        public void UpdateProjectors()
        {
            // New Zprojector objects are built on each call, so values read earlier are gone until
            // GetProjectorStatus runs again.
            Projectors = SelectedGroup == null
                ? new List<Zprojector>()
                : SelectedGroup.Projectors.Select(p => new Zprojector { Name = p.Name, IPAddress = p.IPAddress, Password = p.Password }).ToList();
            Config.SelectedGroupName = SelectedGroup?.Name;
            // Saved on every call, including the one that RestoreSelectedProjectorGroup makes.
            ConfigRepository.Save(Config);
        }

        public List<Zprojector> GetDisplayProjectors()
        {
            // A new list, so callers can walk it while Projectors is replaced; the items are the
            // same Zprojector objects.
            return Projectors.ToList();
        }

        public Task GetProjectorStatus(CancellationToken ct)
        {
            return ZprojectorControl.GetBasicInfosAsync(Projectors, ct);
        }

        public void SelectProjector(Zprojector pj)
        {
            // Inputs refers to the projector's own list. Before the first read that sets it,
            // Inputs is an empty list.
            Inputs = pj.SupportInputs ?? new List<SupportInput>();
        }

        public Task PowerOn(List<Zprojector> pjs)
        {
            return ZprojectorControl.PowerOnAsync(pjs);
        }

        public Task PowerOff(List<Zprojector> pjs)
        {
            return ZprojectorControl.PowerOffAsync(pjs);
        }

        public Task InputChange(List<Zprojector> pjs, string sourceNumber)
        {
            return ZprojectorControl.SetInputAsync(pjs, sourceNumber);
        }

        public Task Mute(List<Zprojector> pjs, MuteType muteType)
        {
            return ZprojectorControl.SetMuteAsync(pjs, muteType);
        }

        public Task MuteOff(List<Zprojector> pjs, MuteType muteType)
        {
            return ZprojectorControl.SetMuteOffAsync(pjs, muteType);
        }

        public void RemoteControlExcecute(Zprojector pj)
        {
            ZprojectorControl.RemoteControlExceute(pj);
        }

        public void ClearOperationLog()
        {
            OperationLog = string.Empty;
        }

        public void RegistOperationLogEventHandler()
        {
            ZLogger.OnOperation += OnOperation;
        }

        public void UnregistOperationLogEventHandler()
        {
            ZLogger.OnOperation -= OnOperation;
        }

        /// <summary>
        /// 操作ログはワーカースレッドから届くため、UIスレッドで追記する
        /// </summary>
        private void OnOperation(object sender, string message)
        {
            // Schedule returns at once, so the thread that logs is not held up by the UI.
            RxApp.MainThreadScheduler.Schedule(() => OperationLog += message + Environment.NewLine);
        }

        /// <summary>
        /// 設定画面で編集するための複製
        /// </summary>
        public ConfigData CloneConfigData()
        {
            return ConfigRepository.Clone(Config);
        }

        public void SaveConfigData(ConfigData config)
        {
            // The passed config replaces the current one whole and becomes the live config.
            Config = config;
            ConfigRepository.Save(Config);
            ApplyTimeout();
        }

        /// <param name="withPassword">MSG03010001の回答。falseならパスワードを書き出さない</param>
        public void ExportConfig(string path, bool withPassword)
        {
            var config = CloneConfigData();
            if (!withPassword)
            {
                // Blanks the password of every projector in every group before the file is
                // written.
                config.Groups.SelectMany(g => g.Projectors).ToList().ForEach(p => p.Password = string.Empty);
            }
            ConfigRepository.Write(path, config);
        }

        public void ImportConfig(string path)
        {
            // The imported file replaces the current config, is saved at once, and its timeout
            // takes effect.
            SaveConfigData(ConfigRepository.Read(path));
        }

        private void ApplyTimeout()
        {
            // 設定は秒、ZprojectorControlはミリ秒
            ZprojectorControl.Timeout = Config.CommunicationTimeout * 1000;
        }
    }
}
