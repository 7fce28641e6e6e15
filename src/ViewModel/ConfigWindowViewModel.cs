/*
 * Backs the settings screen: a tree of groups and their projectors, manual adds and deletes, the
 * broadcast address, two slider values, and a network search whose checked hits can be registered
 * into the selected group. Every change to Config.Groups is followed by UpdateGroups, which
 * replaces Groups with a new list so the tree rebinds and then recomputes the search status line.
 * Search results arrive on worker threads and are moved to the UI thread before they touch
 * SearchResults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ReactiveUI;
using WelmeTor.Model;
using WelmeTor.ViewModel.Repository;

namespace WelmeTor.ViewModel
{
    /// <summary>
    /// 設定画面のビューモデル。編集するのはメイン画面の設定の複製
    /// </summary>
    public class ConfigWindowViewModel : ReactiveObject
    {
        /// <summary>
        /// 検索時間(秒)
        /// </summary>
        private const int SEARCH_TIME = 3;

        private List<ProjectorGroup> _groups;
        private ProjectorGroup _selectedGroup;
        private ProjectorSetting _selectedProjector;
        private string _newGroupName = string.Empty;
        private string _newProjectorName = string.Empty;
        private string _newProjectorIPAddress = string.Empty;
        private string _newProjectorPassword = string.Empty;
        private string _searchStatus;
        /// <summary>
        /// Set once a search has ended and cleared by Entry; it only decides between Ready and
        /// NotFound when no results are listed.
        /// </summary>
        private bool _isSearched;

        public ConfigWindowViewModel(ConfigData config)
        {
            Config = config;
            // Builds Groups and the first status text; with no groups the status is NoGroups from
            // the start.
            UpdateGroups();
        }

        public ConfigData Config { get; }

        public List<ProjectorGroup> Groups { get => _groups; set => this.RaiseAndSetIfChanged(ref _groups, value); }

        public ProjectorGroup SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedGroup, value);
                // CanAddProjector depends on the selected group, so its binding has to be told
                // about the change as well.
                this.RaisePropertyChanged(nameof(CanAddProjector));
            }
        }

        public ProjectorSetting SelectedProjector { get => _selectedProjector; set => this.RaiseAndSetIfChanged(ref _selectedProjector, value); }

        public string NewGroupName
        {
            get => _newGroupName;
            set
            {
                this.RaiseAndSetIfChanged(ref _newGroupName, value);
                this.RaisePropertyChanged(nameof(CanAddGroup));
            }
        }

        public string NewProjectorName
        {
            get => _newProjectorName;
            set
            {
                this.RaiseAndSetIfChanged(ref _newProjectorName, value);
                this.RaisePropertyChanged(nameof(CanAddProjector));
            }
        }

        public string NewProjectorIPAddress
        {
            get => _newProjectorIPAddress;
            set
            {
                this.RaiseAndSetIfChanged(ref _newProjectorIPAddress, value);
                this.RaisePropertyChanged(nameof(CanAddProjector));
            }
        }

        public string NewProjectorPassword { get => _newProjectorPassword; set => this.RaiseAndSetIfChanged(ref _newProjectorPassword, value); }

        public bool CanAddGroup => !string.IsNullOrEmpty(NewGroupName);

        /// <summary>
        /// Example: with a group selected, the name "Hall" and an empty address, this stays false
        /// until an address is typed. The password is never required.
        /// </summary>
        public bool CanAddProjector => SelectedGroup != null && !string.IsNullOrEmpty(NewProjectorName) && !string.IsNullOrEmpty(NewProjectorIPAddress);

        public string BroadcastAddress
        {
            get => Config.BroadcastAddress;
            set
            {
                Config.BroadcastAddress = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 定期更新間隔(分)。スライダーのValueにバインドする
        /// </summary>
        public double RefreshInterval
        {
            get => Config.RefreshInterval;
            set
            {
                // The slider gives a double and the cast truncates, so 4.9 is stored as 4.
                Config.RefreshInterval = (int)value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 通信タイムアウト(秒)。スライダーのValueにバインドする
        /// </summary>
        public double CommunicationTimeout
        {
            get => Config.CommunicationTimeout;
            set
            {
                Config.CommunicationTimeout = (int)value;
                this.RaisePropertyChanged();
            }
        }

        public ObservableCollection<SearchResult> SearchResults { get; } = new ObservableCollection<SearchResult>();

        public string SearchStatus { get => _searchStatus; set => this.RaiseAndSetIfChanged(ref _searchStatus, value); }

        /// <summary>
        /// ツリーで選択された項目(グループまたはプロジェクター)
        /// </summary>
        public void Select(object item)
        {
            SelectedProjector = item as ProjectorSetting;
            // Picking a projector also selects the group that contains it, so AddProjector,
            // DeleteProjector and Entry work on that group.
            SelectedGroup = item as ProjectorGroup ?? Config.Groups.FirstOrDefault(g => g.Projectors.Contains(SelectedProjector));
        }

        public void AddGroup()
        {
            if (!CanAddGroup)
            {
                return;
            }
            Config.Groups.Add(new ProjectorGroup { Name = NewGroupName });
            NewGroupName = string.Empty;
            UpdateGroups();
        }

        public void DeleteGroup()
        {
            Config.Groups.Remove(SelectedGroup);
            // Clearing the selection also turns CanAddProjector false through the setter.
            SelectedGroup = null;
            UpdateGroups();
        }

        public void AddProjector()
        {
            if (!CanAddProjector)
            {
                return;
            }
            SelectedGroup.Projectors.Add(new ProjectorSetting { Name = NewProjectorName, IPAddress = NewProjectorIPAddress, Password = NewProjectorPassword });
            NewProjectorName = string.Empty;
            NewProjectorIPAddress = string.Empty;
            NewProjectorPassword = string.Empty;
            UpdateGroups();
        }

        public void DeleteProjector()
        {
            // With no group selected nothing is removed, but the selection is still cleared and
            // the tree rebuilt.
            SelectedGroup?.Projectors.Remove(SelectedProjector);
            SelectedProjector = null;
            UpdateGroups();
        }

        /// <summary>
        /// 選択グループにないプロジェクターを検索する。結果は検索の終了後もワーカースレッドから届く
        /// </summary>
        public Task Search()
        {
            SearchResults.Clear();
            // Null when no group is selected.
            var existing = SelectedGroup?.Projectors.Select(p => p.IPAddress).ToList();
            // The search runs for SEARCH_TIME seconds on a pool thread. The continuation runs even
            // if the search throws, and it only schedules the status update, so the returned task
            // can complete before _isSearched is set.
            return Task.Run(() => ZprojectorControl.SearchProjectors(BroadcastAddress, SEARCH_TIME, OnSearchResult, existing))
                .ContinueWith(_ => RxApp.MainThreadScheduler.Schedule(() =>
                {
                    _isSearched = true;
                    UpdateSearchStatus();
                }));
        }

        private void OnSearchResult(SearchResult result)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                SearchResults.Add(result);
                // WhenAnyValue also emits the current value at once, so each arriving result
                // already moves the status to ResultsFound, and checking a box moves it to
                // ReadyToEntry.
                result.WhenAnyValue(x => x.IsSelected).Subscribe(_ => UpdateSearchStatus());
            });
        }

        /// <summary>
        /// チェックされた検索結果を選択グループに登録する
        /// </summary>
        public void Entry()
        {
            if (SelectedGroup == null)
            {
                return;
            }
            // Registered entries get an empty password. When no results are checked nothing is
            // added, but the results are still cleared.
            SelectedGroup.Projectors.AddRange(SearchResults.Where(r => r.IsSelected).Select(r => new ProjectorSetting { Name = r.Name, IPAddress = r.IPAddress, Password = string.Empty }));
            SearchResults.Clear();
            _isSearched = false;
            UpdateGroups();
            // The status is set straight to Clear here, so it replaces the text that UpdateGroups
            // has just computed.
            SearchStatus = ZprojectorControl.GetSearchProjectorStatusMessage(SearchProjectorStatus.Clear);
        }

        private void UpdateGroups()
        {
            Groups = Config.Groups.ToList();
            UpdateSearchStatus();
        }

        /// <summary>
        /// The cases are tested in order, so a config with no groups shows NoGroups even while
        /// results are listed. Example: two results with none checked give ResultsFound.
        /// </summary>
        private void UpdateSearchStatus()
        {
            SearchProjectorStatus status;
            if (Config.Groups.Count == 0)
            {
                status = SearchProjectorStatus.NoGroups;
            }
            else if (SearchResults.Any(r => r.IsSelected))
            {
                status = SearchProjectorStatus.ReadyToEntry;
            }
            else if (SearchResults.Any())
            {
                status = SearchProjectorStatus.ResultsFound;
            }
            else
            {
                status = _isSearched ? SearchProjectorStatus.NotFound : SearchProjectorStatus.Ready;
            }
            SearchStatus = ZprojectorControl.GetSearchProjectorStatusMessage(status);
        }
    }
}
