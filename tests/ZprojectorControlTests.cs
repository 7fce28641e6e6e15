/*
 * Checks ZprojectorControl's static calls directly: input naming, failed reads, error replies,
 * detail decoding and broadcast search. The fixture comes in through the constructor so that a
 * test can change a simulated projector through the StubFixture indexer, and such a change is
 * undone in a finally block because every test class shares that one server. Reads go through
 * StubFixture.ReadAsync, which runs GetBasicInfosAsync and returns the projectors in the order
 * given, so the results are read by position.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeTor.Model;
using Xunit;

namespace WelmeTor.Tests
{
    /// <summary>
    /// The rules and error paths below the jobs, through ZprojectorControl's public calls.
    /// </summary>
    [Collection("Stub")]
    public class ZprojectorControlTests
    {
        private readonly StubFixture _stub;

        public ZprojectorControlTests(StubFixture stub)
        {
            _stub = stub;
        }

        [Fact]
        public async Task InputsAreNamedByClassOrByTheModelsInputTable()
        {
            var pjs = await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.Class1), StubFixture.Projector(StubFixture.Class2),
                StubFixture.Projector(StubFixture.FpZ));

            // Class 1: the input type and number.
            Assert.Equal("DIGITAL1", pjs[0].Input);
            // Class 1 names are built from the input type and number, so the digital input reads
            // DIGITAL1.
            Assert.Equal(new[] { "RGB1", "DIGITAL1", "DIGITAL2" }, pjs[0].SupportInputs.Select(i => i.Name));
            // Class 2: the names the projector gives.
            Assert.Equal("INPUT 31", pjs[1].Input);
            // Class 2 keeps the projector's source numbers and uses the name the projector gives
            // for each.
            Assert.Equal(new[] { "11", "31", "32" }, pjs[1].SupportInputs.Select(i => i.SourceNumber));
            Assert.Equal("INPUT 32", pjs[1].SupportInputs[2].Name);
            // A model of the input table: the table's names.
            Assert.Equal("HDMI 1", pjs[2].Input);
            Assert.Equal(new[] { "RGB", "HDMI 1", "HDMI 2" }, pjs[2].SupportInputs.Select(i => i.Name));
            Assert.True(pjs[2].IsZcommandSupport);
            // Of the projectors checked here, only the FP-Z reports Zcommand support.
            Assert.False(pjs[0].IsZcommandSupport);
        }

        [Fact]
        public async Task AWrongPasswordOrNoProjectorShowsDashes()
        {
            // The same FpZuh address appears with a wrong and with the right password, so its
            // dashes come from the password and not from the address.
            var pjs = await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.FpZuh, "wrong"), StubFixture.Projector(StubFixture.NoProjector),
                StubFixture.Projector(StubFixture.FpZuh, StubFixture.Password));

            foreach (var pj in pjs.Take(2))
            {
                // Every field of a failed read shows "-" instead of staying empty.
                Assert.Equal(new[] { "-", "-", "-", "-", "-" }, new[] { pj.Model, pj.Status, pj.Input, pj.Mute, pj.SerialNumber });
                Assert.False(pj.IsRemoteOrWebAppSupport);
            }
            Assert.Equal("FP-ZUH2000", pjs[2].Model);
            Assert.Equal("ON", pjs[2].Status);
            Assert.Equal("1234h", pjs[2].LampTime);
            Assert.True(pjs[2].IsWebAppSupport);
        }

        [Fact]
        public async Task AnErrorReplyLongerThanSixDevicesShowsADashAndTheReadGoesOn()
        {
            // This reply is not the six-character form that the finally block restores ("000000").
            _stub[StubFixture.Class2].ErrorStatus = "PJLINK ERRA";
            try
            {
                var pj = (await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.Class2)))[0];

                Assert.Equal("-", pj.Error);
                Assert.Equal("-", pj.ErrorDetail);
                // The error fields fall back to "-", yet the rest of the read, such as LampTime,
                // still completes.
                Assert.Equal("1234h", pj.LampTime);
            }
            finally
            {
                _stub[StubFixture.Class2].ErrorStatus = "000000";
            }
        }

        [Fact]
        public async Task FpZDetailsDecodeTheErrorLogAndLedWithTheErrorTable()
        {
            var pj = (await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.FpZ)))[0];
            // The detail read needs the basic read first, because that read decides which model
            // commands apply.
            await ZprojectorControl.GetDetailInfosAsync(pj);

            Assert.True(pj.IsDetailCommandSupport);
            Assert.Equal("1.36", pj.FirmwareDDP);
            Assert.Equal("35", pj.TempT1);
            Assert.Equal(10, pj.FanTargetSpeeds.Count);
            Assert.Equal("2100", pj.FanTargetSpeeds[0]);
            Assert.Equal("03, Fan error", pj.LedIndicator);
            // The FP-Z error log is joined with '\n': there are 20 numbered entries, and an empty
            // slot reads "0x0000_0x0000_0x0000, No Error".
            var lines = pj.DetailError.Split('\n');
            Assert.Equal(20, lines.Length);
            Assert.Equal(" 1, 001A_000F_E1010003, 26h15min/Fan error/3times", lines[0]);
            Assert.Equal(" 2, 0x0000_0x0000_0x0000, No Error", lines[1]);
        }

        [Fact]
        public async Task AnFpZWithoutAVersionNumberShowsNoDetails()
        {
            // OldFpZ reports ddp=unknown, so detail commands are off and every field shows "-",
            // while the fan list still has 10 entries.
            var pj = (await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.OldFpZ)))[0];
            await ZprojectorControl.GetDetailInfosAsync(pj);

            Assert.False(pj.IsDetailCommandSupport);
            Assert.Equal("-", pj.FirmwareDDP);
            Assert.Equal("-", pj.TempT1);
            Assert.Equal(Enumerable.Repeat("-", 10), pj.FanCurrentSpeeds);
            Assert.Equal("-", pj.DetailError);
        }

        [Fact]
        public async Task FpZuhErrorLogIsSplitIntoLines()
        {
            var pj = (await StubFixture.ReadAsync(StubFixture.Projector(StubFixture.FpZuh, StubFixture.Password)))[0];
            await ZprojectorControl.GetDetailInfosAsync(pj);

            Assert.Equal("V1.02", pj.FirmwareMain);
            Assert.Equal("31", pj.TempBLDs[0]);
            Assert.Equal("1660", pj.FanInfos[15]);
            // The FpZuh log is joined with Environment.NewLine, unlike the FP-Z's '\n', and is
            // compared line by line with the simulated projector's ErrorLogLines.
            Assert.Equal(_stub[StubFixture.FpZuh].ErrorLogLines, pj.DetailError.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None));
        }

        [Fact]
        public void SearchFindsTheStandInsProjectorsButNotTheKnownOnes()
        {
            var results = new ConcurrentDictionary<string, SearchResult>();
            var known = new[] { StubFixture.FpZ, StubFixture.Class1, StubFixture.Class2, StubFixture.OffFpZuh };
            // The callback stores results by IP address, so a repeated reply replaces the earlier
            // one instead of adding a duplicate.
            ZprojectorControl.SearchProjectors(StubFixture.Broadcast, 2, r => results[r.IPAddress] = r, known);
            // The wait's result is not checked; if too few results arrive, the assertion that
            // follows fails.
            SpinWait.SpinUntil(() => results.Count >= 2, 3000);

            Assert.Equal(new[] { StubFixture.FpZuh, StubFixture.OldFpZ }, results.Keys.OrderBy(k => k));
            var old = results[StubFixture.OldFpZ];
            // A class 1 projector has no serial number.
            Assert.Equal("FP-Z1000_0000", old.Name);
            Assert.Equal("00:11:22:33:44:06", old.MACAddress);
            // The search connects without a password, so a projector that asks for one is named
            // from its address.
            Assert.Equal("PJ003_0000", results[StubFixture.FpZuh].Name);
        }
    }
}
