/*
 * Covers the detail, trace and version view models. The detail and trace view models are built
 * from projectors that StubFixture.ReadAsync has already read, since the model and power state
 * come from that read. The trace test points ZLogger's trace file at a temporary path and clears
 * the path again both after the trace and in the finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeTor.Log;
using WelmeTor.Model;
using WelmeTor.ViewModel;
using Xunit;

namespace WelmeTor.Tests
{
    /// <summary>
    /// The detail, trace and version windows' jobs, through their view models.
    /// </summary>
    [Collection("Stub")]
    public class OtherWindowViewModelTests
    {
        [Fact]
        public async Task DetailOfAnFpZ()
        {
            // Index 0 works because ReadAsync returns the projectors in the order they were given.
            var vm = new DetailWindowViewModel((await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.FpZ)))[0]);
            // The ten fan target slots exist before any detail read.
            Assert.Equal(10, vm.FanTargetSpeeds.Count);
            await vm.GetProjectorDetailStatusAsync();

            Assert.True(vm.IsFpZModel);
            Assert.False(vm.IsFpZuhModel);
            Assert.Equal("1.36", vm.FirmwareDDP);
            Assert.Equal("41", vm.TempT2);
            Assert.Equal("2990", vm.FanCurrentSpeeds[9]);
            // The LED state shows as its code followed by the error table's text.
            Assert.Equal("03, Fan error", vm.LedIndicatior);
            Assert.Equal(new[] { "RGB", "HDMI 1", "HDMI 2" }, vm.Inputs);
        }

        [Fact]
        public async Task DetailOfAnFpZuh()
        {
            var vm = new DetailWindowViewModel((await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.FpZuh, StubFixture.Password)))[0]);
            // The FpZuh gets 16 fan slots before any detail read.
            Assert.Equal(16, vm.FanInfos.Count);
            await vm.GetProjectorDetailStatusAsync();

            Assert.True(vm.IsFpZuhModel);
            Assert.False(vm.IsFpZModel);
            Assert.Equal("V1.02", vm.FirmwareMain);
            Assert.Equal("H1.00", vm.FirmwareHDBaseT);
            Assert.Equal("36", vm.TempBLDs[5]);
            Assert.Equal("1510", vm.FanInfos[0]);
            // StartsWith because the error log goes on past its first entry.
            Assert.StartsWith("2026/01/05 10:00 E101 Fan", vm.DetailError);
        }

        [Fact]
        public async Task TraceWritesTheProjectorsThatAreOnToTheTraceFile()
        {
            var pjs = await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.FpZ), StubFixture.Projector(StubFixture.OffFpZuh),
                StubFixture.Projector(StubFixture.Class2));
            var vm = new TraceWindowViewModel(pjs);
            // Of the three projectors only FpZ is kept: both the off FpZuh and the other maker's
            // Class2 projector, which is on, are left out.
            Assert.Equal(new[] { StubFixture.FpZ }, vm.Projectors.Select(p => p.IPAddress));

            var path = Path.GetTempFileName();
            try
            {
                // The trace path is cleared before the file is read and again in finally in case
                // Trace throws.
                ZLogger.SetTraceLogFilePath(path);
                // KindOfTrace.All sends both the PJLink class query and model commands such as
                // VER_DDP and GET=LEDIND.
                await vm.Trace(vm.Projectors, KindOfTrace.All, CancellationToken.None);
                ZLogger.SetTraceLogFilePath(string.Empty);

                var trace = File.ReadAllText(path);
                Assert.Contains(StubFixture.FpZ + ", snd, %1CLSS ?", trace);
                Assert.Contains(StubFixture.FpZ + ", rev, VER_DDP=1.36", trace);
                Assert.Contains(StubFixture.FpZ + ", snd, GET=LEDIND", trace);
                Assert.DoesNotContain(StubFixture.OffFpZuh, trace);
            }
            finally
            {
                ZLogger.SetTraceLogFilePath(string.Empty);
                File.Delete(path);
            }
        }

        [Fact]
        public void VersionWindowTexts()
        {
            var vm = new VersionWindowViewModel();

            Assert.Equal("ZUniversalFFCPJMGT Version 1.1.0.5", vm.ProductNameWithVersion);
            Assert.Equal("Copyright © Pelledor International,Inc. 2020", vm.Copyright);
            Assert.Contains("ReactiveUI", vm.OssLicenseText);
            Assert.Contains("Apache-2.0", vm.OssLicenseText);
        }
    }
}
