using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProjectorStub;
using WelmeTor.Model;
using Xunit;

namespace WelmeTor.Tests
{
    /// <summary>
    /// One projector stand-in for every test: ZprojectorControl is static, and only one search
    /// socket can answer on the broadcast address.
    /// </summary>
    public sealed class StubFixture : IDisposable
    {
        public const string Broadcast = "127.255.255.255";
        public const string FpZ = "127.0.0.2";
        public const string FpZuh = "127.0.0.3";
        public const string Class1 = "127.0.0.4";
        public const string Class2 = "127.0.0.5";
        public const string OldFpZ = "127.0.0.6";
        public const string OffFpZuh = "127.0.0.7";
        public const string NoProjector = "127.0.0.99";
        public const string Password = "secret";
        public const int Timeout = 3000;

        public ProjectorStubServer Server { get; }

        public StubFixture()
        {
            // The stand-in runs in this process, on the thread pool that the program's blocking
            // reads also use: enough threads keep its replies within the read timeout.
            System.Threading.ThreadPool.SetMinThreads(32, 32);
            ZprojectorControl.Timeout = Timeout;
            Server = new ProjectorStubServer(new[]
            {
                FpZ + " class=1 model=FP-Z1000 power=1",
                FpZuh + " class=2 model=FP-ZUH2000 power=1 password=" + Password,
                Class1 + " class=1 company=OTHERMAKER model=PX-100 power=0",
                Class2 + " class=2 company=OTHERMAKER model=PX-200 power=1",
                OldFpZ + " class=1 model=FP-Z1000 ddp=unknown power=1",
                OffFpZuh + " class=2 model=FP-ZUH2000 power=0",
            }.Select(SimulatedProjector.Parse), Broadcast);
        }

        public SimulatedProjector this[string address] => Server.Projectors.Single(p => p.Address == address);

        public static Zprojector Projector(string address, string password = "")
        {
            return new Zprojector { Name = "PJ " + address, IPAddress = address, Password = password };
        }

        /// <summary>Reads the projectors' status as the main window does.</summary>
        public static async Task<List<Zprojector>> ReadAsync(params Zprojector[] pjs)
        {
            await ZprojectorControl.GetBasicInfosAsync(pjs.ToList(), System.Threading.CancellationToken.None);
            return pjs.ToList();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Stub")]
    public class StubCollection : ICollectionFixture<StubFixture>
    {
    }
}
