using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using ErrorInformationHandler;
using TvClient.Controls;
using TvStandIn;
using Xunit;

// Every test that talks to the stand-in TV uses port 905, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TvClient.Tests
{
    /// <summary>
    /// Starts a fresh stand-in TV on 127.0.0.1 for each test and records the errors published
    /// meanwhile.
    /// </summary>
    public abstract class TvTest : IDisposable
    {
        protected readonly StandInTv Tv = new StandInTv(IPAddress.Loopback);
        protected readonly List<InfoEventArg> Errors = new List<InfoEventArg>();

        protected TvTest()
        {
            WakeOnLAN.TargetAddress = IPAddress.Loopback;
            Tv.Start();
            ErrorPublisher.WriteErrorOnCoEventHandler += RecordError;
        }

        public virtual void Dispose()
        {
            ErrorPublisher.WriteErrorOnCoEventHandler -= RecordError;
            Tv.Dispose();
        }

        private void RecordError(object sender, EventArgs args)
        {
            // Errors is locked here and in ErrorCount, so a count taken by the test never overlaps
            // an add made by the event.
            lock (Errors)
                Errors.Add((InfoEventArg)args);
        }

        protected static TvConnector Pair(uint tvNumber)
        {
            var connector = new TvConnector(IPAddress.Loopback, tvNumber);
            connector.Connect(null);
            WaitFor(() => connector.IsConnected);
            return connector;
        }

        protected static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // With the default 5000 ms and 20 ms sleeps, the condition is checked about 250
                // times before the test fails with this message.
                Assert.True(stopwatch.ElapsedMilliseconds < milliseconds, "condition not met in time");
                Thread.Sleep(20);
            }
        }

        protected int ErrorCount(ErrorCodes code)
        {
            lock (Errors)
                return Errors.FindAll(e => e.ErrorCode == code).Count;
        }
    }

    /// <summary>
    /// Joins a TvControl to a paired connector, as the bridge does.
    /// </summary>
    public abstract class TvControlTest : TvTest
    {
        protected readonly TvConnector Connector;
        protected readonly TvControl Control;

        protected TvControlTest()
        {
            Connector = Pair(1);
            Control = new TvControl(Connector);
        }

        public override void Dispose()
        {
            Control.Dispose();
            base.Dispose();
        }
    }
}
