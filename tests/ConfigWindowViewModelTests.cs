/*
 * Drives ConfigWindowViewModel the way the config window does: it edits groups and projectors
 * through the New* properties and the Add/Delete calls, and it searches the broadcast address for
 * projectors that are not yet configured. Each test builds its own ConfigData and checks both the
 * view model's Groups and the underlying Config, so the two must stay in step. SearchStatus is
 * compared with ZprojectorControl's message for each SearchProjectorStatus, which ties the status
 * text to the state reached. Both tests run in the Stub collection against the one StubFixture
 * server.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeTor.Model;
using WelmeTor.ViewModel;
using WelmeTor.ViewModel.Repository;
using Xunit;

namespace WelmeTor.Tests
{
    /// <summary>
    /// The config window's jobs, through ConfigWindowViewModel.
    /// </summary>
    [Collection("Stub")]
    public class ConfigWindowViewModelTests
    {
        [Fact]
        public void GroupsAndProjectorsAreAddedAndDeleted()
        {
            // A fresh ConfigData has no groups, so the status starts at the NoGroups message.
            var vm = new ConfigWindowViewModel(new ConfigData());
            Assert.Equal(ZprojectorControl.GetSearchProjectorStatusMessage(SearchProjectorStatus.NoGroups), vm.SearchStatus);

            // An empty name leaves CanAddGroup false, and AddGroup then adds nothing instead of
            // throwing.
            vm.NewGroupName = "";
            Assert.False(vm.CanAddGroup);
            vm.AddGroup();
            Assert.Empty(vm.Groups);
            vm.NewGroupName = "Hall";
            vm.AddGroup();
            Assert.Equal(new[] { "Hall" }, vm.Groups.Select(g => g.Name));
            // The first group moves the status from NoGroups to Ready.
            Assert.Equal(ZprojectorControl.GetSearchProjectorStatusMessage(SearchProjectorStatus.Ready), vm.SearchStatus);

            vm.Select(vm.Groups[0]);
            vm.NewProjectorName = "Left";
            // A name alone is not enough: without an address CanAddProjector stays false.
            Assert.False(vm.CanAddProjector);
            vm.AddProjector();
            // Config is checked, not the view model's Groups, so a refused add must not reach the
            // saved data either.
            Assert.Empty(vm.Config.Groups[0].Projectors);
            vm.NewProjectorIPAddress = StubFixture.FpZ;
            vm.NewProjectorPassword = "pw";
            vm.AddProjector();
            var added = vm.Groups[0].Projectors.Single();
            Assert.Equal(new[] { "Left", StubFixture.FpZ, "pw" }, new[] { added.Name, added.IPAddress, added.Password });

            vm.Select(added);
            // Selecting a projector also makes its owning group the SelectedGroup.
            Assert.Same(vm.Groups[0], vm.SelectedGroup);
            vm.DeleteProjector();
            Assert.Empty(vm.Groups[0].Projectors);
            // The group is selected again before DeleteGroup, after its projector is gone.
            vm.Select(vm.Groups[0]);
            vm.DeleteGroup();
            Assert.Empty(vm.Config.Groups);
        }

        [Fact]
        public async Task SearchFindsTheNewProjectorsAndEntryAddsThem()
        {
            // Four of StubFixture's six simulated addresses are configured here, so only FpZuh and
            // OldFpZ should come back from the search.
            var config = new ConfigData { BroadcastAddress = StubFixture.Broadcast };
            var group = new ProjectorGroup { Name = "Room" };
            group.Projectors.AddRange(new[] { StubFixture.FpZ, StubFixture.Class1, StubFixture.Class2, StubFixture.OffFpZuh }
                .Select(a => new ProjectorSetting { Name = a, IPAddress = a, Password = "" }));
            config.Groups.Add(group);
            var vm = new ConfigWindowViewModel(config);
            vm.Select(group);

            await vm.Search();
            // Results can still arrive after Search completes, so the test polls for up to 3000 ms
            // until both are in.
            SpinWait.SpinUntil(() => vm.SearchResults.Count == 2, 3000);
            // Sorted because the order in which replies arrive varies.
            Assert.Equal(new[] { StubFixture.FpZuh, StubFixture.OldFpZ }, vm.SearchResults.Select(r => r.IPAddress).OrderBy(a => a));
            Assert.Equal(ZprojectorControl.GetSearchProjectorStatusMessage(SearchProjectorStatus.ResultsFound), vm.SearchStatus);

            foreach (var result in vm.SearchResults)
            {
                result.IsSelected = true;
            }
            // Selecting results moves the status from ResultsFound to ReadyToEntry.
            Assert.Equal(ZprojectorControl.GetSearchProjectorStatusMessage(SearchProjectorStatus.ReadyToEntry), vm.SearchStatus);
            vm.Entry();

            // The 4 configured projectors plus the 2 entered results give 6.
            Assert.Equal(6, vm.Config.Groups[0].Projectors.Count);
            // OldFpZ is class 1 and has no serial number, so its search name ends in _0000.
            Assert.Contains(vm.Groups[0].Projectors, p => p.IPAddress == StubFixture.OldFpZ && p.Name == "FP-Z1000_0000");
            Assert.Empty(vm.SearchResults);
            // Entry empties the result list and resets the status to an empty string.
            Assert.Equal("", vm.SearchStatus);
        }
    }
}
