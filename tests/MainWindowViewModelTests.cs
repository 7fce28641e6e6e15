/*
 * Exercises MainWindowViewModel in the order MainWindow calls it: Initialize, preparing the
 * settings, restoring the saved group, and then status reads and commands against StubFixture's
 * simulated projectors. StartAsync writes a config through one view model and reads it back
 * through a second one, so each test that starts from it also covers the save-and-load path. Each
 * view model unregisters its operation log handler once the test has set it up. Saved settings and
 * the static ZprojectorControl.Timeout outlast a single test, so a test that changes the timeout
 * puts it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeTor.Log;
using WelmeTor.Model;
using WelmeTor.ViewModel;
using WelmeTor.ViewModel.Repository;
using Xunit;

namespace WelmeTor.Tests
{
    /// <summary>
    /// The main window's jobs, through MainWindowViewModel as MainWindow calls it.
    /// </summary>
    [Collection("Stub")]
    public class MainWindowViewModelTests
    {
        /// <summary>
        /// Names each projector "PJ " plus its address. The password defaults to empty, and the
        /// FpZuh entry overrides it because that simulated projector requires StubFixture.Password.
        /// </summary>
        private static ProjectorSetting Setting(string address, string password = "")
        {
            return new ProjectorSetting { Name = "PJ " + address, IPAddress = address, Password = password };
        }

        /// <summary>Saves two groups, the second selected, starts a new view model as MainWindow does and reads the status.</summary>
        private static async Task<MainWindowViewModel> StartAsync()
        {
            var first = new MainWindowViewModel();
            first.Initialize();
            Assert.True(first.PrepareApplicationSettings());
            var config = first.CloneConfigData();
            // CommunicationTimeout is in seconds and StubFixture.Timeout is in milliseconds: 3000
            // / 1000 gives 3, which becomes a ZprojectorControl.Timeout of 3000 when the config is
            // loaded again.
            config.CommunicationTimeout = StubFixture.Timeout / 1000;
            config.Groups = new List<ProjectorGroup>
            {
                new ProjectorGroup { Name = "Hall", Projectors = { Setting(StubFixture.Class1) } },
                new ProjectorGroup { Name = "Room", Projectors = { Setting(StubFixture.FpZ), Setting(StubFixture.FpZuh, StubFixture.Password) } },
            };
            // RestoreSelectedProjectorGroup on the second view model picks up this name.
            config.SelectedGroupName = "Room";
            first.SaveConfigData(config);
            first.UnregistOperationLogEventHandler();

            // This second view model sees only what SaveConfigData persisted.
            var vm = new MainWindowViewModel();
            vm.Initialize();
            vm.RestoreSelectedProjectorGroup();
            await vm.GetProjectorStatus(CancellationToken.None);
            vm.UnregistOperationLogEventHandler();
            return vm;
        }

        [Fact]
        public async Task StartRestoresTheSavedGroupAndReadsItsStatus()
        {
            var vm = await StartAsync();

            Assert.Equal("Room", vm.SelectedGroup.Name);
            // GetDisplayProjectors yields the Room group's projectors in config order, with Model
            // filled in by the status read.
            Assert.Equal(new[] { "FP-Z1000", "FP-ZUH2000" }, vm.GetDisplayProjectors().Select(p => p.Model));
            Assert.All(vm.Projectors, p => Assert.Equal("ON", p.Status));
            Assert.Equal("ZUniversalFFCPJMGT", vm.ProductName);
        }

        [Fact]
        public async Task PowerOffThenOn()
        {
            var vm = await StartAsync();
            // The first projector is FpZ, which StubFixture starts with power on.
            var pjs = vm.Projectors.Take(1).ToList();

            await vm.PowerOff(pjs);
            Assert.Equal("OFF", pjs[0].Status);
            await vm.PowerOn(pjs);
            Assert.Equal("ON", pjs[0].Status);
        }

        [Fact]
        public async Task InputChangeToAnInputOfTheSelectedProjector()
        {
            var vm = await StartAsync();
            // Projectors[1] is the FpZuh; SelectProjector fills Inputs from that projector's
            // supported inputs.
            var pj = vm.Projectors[1];
            vm.SelectProjector(pj);
            Assert.Equal(new[] { "RGB", "HDMI 1", "HDMI 2" }, vm.Inputs.Select(i => i.Name));

            // Only the input's SourceNumber is passed, and the read-back sets Input to the
            // matching name.
            await vm.InputChange(new List<Zprojector> { pj }, vm.Inputs[2].SourceNumber);
            Assert.Equal("HDMI 2", pj.Input);
            await vm.InputChange(new List<Zprojector> { pj }, vm.Inputs[1].SourceNumber);
            Assert.Equal("HDMI 1", pj.Input);
        }

        [Fact]
        public async Task MuteThenMuteOff()
        {
            var vm = await StartAsync();
            var pjs = vm.Projectors.ToList();

            await vm.Mute(pjs, MuteType.Audio);
            Assert.All(pjs, p => Assert.Equal("Audio", p.Mute));
            // Turning AudioVideo mute off also clears a mute that was set to Audio only.
            await vm.MuteOff(pjs, MuteType.AudioVideo);
            Assert.All(pjs, p => Assert.Equal("OFF", p.Mute));
        }

        [Fact]
        public async Task OperationLogIsFilledByCommandsAndCleared()
        {
            var vm = await StartAsync();

            // Log lines take the form "address, snd or rev, command". The startup status read has
            // already logged FpZ's power query and its reply.
            Assert.Contains(StubFixture.FpZ + ", snd, %1POWR ?", vm.OperationLog);
            Assert.Contains(StubFixture.FpZ + ", rev, %1POWR=1", vm.OperationLog);
            vm.ClearOperationLog();
            // ClearOperationLog only empties the text; the log file is still on disk afterwards.
            Assert.Equal(string.Empty, vm.OperationLog);

            // Tools > Log Clear deletes the operation log file those commands wrote.
            var file = "C:/Users/Public/Documents/DRAVONOR/ALREVIO/Log/Operation/Operation.log";
            Assert.True(File.Exists(file));
            ZLogger.DeleteOperarionLogFile();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void SettingsAreSavedAndReadBackByANewViewModel()
        {
            var vm = new MainWindowViewModel();
            vm.Initialize();
            // Its result is not checked here, unlike in StartAsync.
            vm.PrepareApplicationSettings();
            vm.UnregistOperationLogEventHandler();
            var config = vm.CloneConfigData();
            config.RefreshInterval = 7;
            config.CommunicationTimeout = 2;
            try
            {
                vm.SaveConfigData(config);
                var next = new MainWindowViewModel();
                next.Initialize();
                next.UnregistOperationLogEventHandler();

                Assert.Equal(7, next.Config.RefreshInterval);
                // The saved 2 seconds come back as 2000 ms in the static timeout.
                Assert.Equal(2000, ZprojectorControl.Timeout);
            }
            finally
            {
                // Restoring the static timeout keeps the 3000 ms that later tests in the
                // collection rely on.
                ZprojectorControl.Timeout = StubFixture.Timeout;
            }
        }

        [Fact]
        public async Task ExportWithoutPasswordsThenImport()
        {
            var vm = await StartAsync();
            var path = Path.GetTempFileName();
            try
            {
                // false leaves the passwords out, so StubFixture.Password must not appear in the
                // file.
                vm.ExportConfig(path, false);
                Assert.DoesNotContain(StubFixture.Password, File.ReadAllText(path));

                // The saved config is replaced with an empty one, so only the import can bring the
                // groups back.
                vm.SaveConfigData(new ConfigData());
                vm.ImportConfig(path);
                // Importing alone does not refresh the view; UpdateGroups and
                // RestoreSelectedProjectorGroup rebuild Groups and Projectors.
                vm.UpdateGroups();
                vm.RestoreSelectedProjectorGroup();
                Assert.Equal(new[] { "Hall", "Room" }, vm.Groups.Select(g => g.Name));
                // Both Room projectors come back with empty passwords, including the FpZuh that
                // had one.
                Assert.Equal(new[] { "", "" }, vm.Projectors.Select(p => p.Password));

                // A file that is not a settings file.
                File.WriteAllText(path, "{ \"Name\": \"not settings\" }");
                // Both valid JSON of the wrong shape and text that is not JSON must throw;
                // ThrowsAny accepts any exception type.
                Assert.ThrowsAny<Exception>(() => vm.ImportConfig(path));
                File.WriteAllText(path, "PJLINK");
                Assert.ThrowsAny<Exception>(() => vm.ImportConfig(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
