using System.Net;
using System.Threading;
using ErrorInformationHandler;
using Xunit;

namespace TvClient.Tests
{
    public class ConnectorTests : TvTest
    {
        [Fact]
        public void ConnectWithoutIdPairsAndNotifiesWithTheTvNumber()
        {
            var connector = new TvConnector(IPAddress.Loopback, 3);
            uint notified = 0;
            connector.InitConnectionEventHandler += (sender, args) => notified = ((InfoEventArg)args).TvNumber;
            connector.Connect(null);
            WaitFor(() => notified != 0);
            Assert.True(connector.IsConnected);
            Assert.False(string.IsNullOrEmpty(connector.ClientId));
            Assert.False(string.IsNullOrEmpty(connector.Cfid));
            Assert.Equal(3u, notified);
        }

        [Fact]
        public void ConnectWithStoredIdReidentifies()
        {
            var first = Pair(1);
            var second = new TvConnector(IPAddress.Loopback, 2);
            second.Connect(first.ClientId);
            WaitFor(() => second.IsConnected);
            Assert.Equal(first.ClientId, second.ClientId);
            Assert.NotEqual(first.Cfid, second.Cfid);
        }

        [Fact]
        public void TryConnectCyclicallyPairsByItself()
        {
            var connector = new TvConnector(IPAddress.Loopback, 1);
            connector.TryConnectCyclically(null);
            WaitFor(() => connector.IsConnected);
        }

        [Fact]
        public void HostNameConnectorPairs()
        {
            var connector = new TvConnector("localhost", 1);
            connector.Connect(null);
            WaitFor(() => connector.IsConnected);
            Assert.Equal(IPAddress.Loopback, connector.TvIp);
        }

        [Fact]
        public void LosingAPairedTvRaisesTvCommOnce()
        {
            var connector = Pair(5);
            // With the TV disposed there are two failing attempts 200 ms apart, yet one TvComm
            // error is expected for both.
            Tv.Dispose();
            connector.Connect(connector.ClientId);
            WaitFor(() => !connector.IsConnected);
            Thread.Sleep(200);
            connector.Connect(connector.ClientId);
            Thread.Sleep(500);
            Assert.Equal(1, ErrorCount(ErrorCodes.TvComm));
        }

        [Fact]
        public void ReadTvMacAddressReturnsTheTvsMac()
        {
            Assert.Equal("02:00:00:00:00:01", Pair(1).ReadTvMacAddress());
        }

        [Theory]
        [InlineData("0.9.9", true)]
        [InlineData("2.0.0", false)]
        [InlineData("1.1.9", true)]
        [InlineData("1.3.0", false)]
        [InlineData("1.2.3", true)]
        [InlineData("1.2.4", false)]
        public void SwVersionIsComparedPartByPart(string minimum, bool upToDate)
        {
            Assert.Equal(upToDate, Pair(1).IsTvSwVersionUpToDate(minimum));
        }
    }
}
