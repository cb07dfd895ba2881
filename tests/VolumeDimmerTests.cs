using System;
using System.Threading;
using TvClient.Controls;
using Xunit;

namespace TvClient.Tests
{
    public class VolumeDimmerTests : TvTest
    {
        private readonly TvControl _control;

        public VolumeDimmerTests()
        {
            _control = new TvControl(Pair(1));
        }

        public override void Dispose()
        {
            _control.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Sends a relative code and returns the brightness that DimmingFinished carries, or -1
        /// when no run ends within the time given.
        /// </summary>
        private int Dim(byte code, int stopAfterMilliseconds = 0, int milliseconds = 10000)
        {
            var finished = -1;
            using var done = new ManualResetEventSlim();
            EventHandler handler = (sender, args) =>
            {
                finished = ((DimmingFinishedArgs)args).Brightness;
                done.Set();
            };
            _control.VolumeDimmer.DimmingFinished += handler;
            _control.SetRelativeVolume(code);
            if (stopAfterMilliseconds > 0)
            {
                Thread.Sleep(stopAfterMilliseconds);
                _control.SetRelativeVolume(0x08);
            }
            done.Wait(milliseconds);
            _control.VolumeDimmer.DimmingFinished -= handler;
            return finished;
        }

        [Fact]
        public void TvControlOfAPairedConnectorHasADimmer()
        {
            Assert.NotNull(_control.VolumeDimmer);
        }

        [Fact]
        public void UpCodeRaisesTheVolumeByAQuarter()
        {
            var start = _control.GetVolume();
            var finished = Dim(0x0B);
            Assert.Equal(start + 64, finished);
            Assert.Equal(finished, (int)_control.GetVolume());
        }

        [Fact]
        public void DownCodeLowersTheVolume()
        {
            var start = _control.SetVolume(200);
            var finished = Dim(0x03);
            Assert.Equal(start - 64, finished);
            Assert.Equal(finished, (int)_control.GetVolume());
        }

        [Fact]
        public void StopCodeEndsTheRunWhereItIs()
        {
            var start = _control.GetVolume();
            var finished = Dim(0x09, stopAfterMilliseconds: 700);
            Assert.InRange(finished, start + 5, 254);
            Thread.Sleep(400);
            Assert.Equal(finished, (int)_control.GetVolume());
        }

        [Fact]
        public void WhileMutedOnlyUpCodesArePassedOn()
        {
            var start = _control.GetVolume();
            _control.Mute(true);
            Assert.Equal(-1, Dim(0x03, milliseconds: 600));
            Assert.Equal(start, _control.GetVolume());
            Assert.Equal(start + 64, Dim(0x0B));
            Assert.False(_control.IsMute());
        }

        [Fact]
        public void DisposeDestroysTheDimmerOnce()
        {
            _control.Dispose();
            Assert.Null(_control.VolumeDimmer);
            _control.Dispose();
        }
    }
}
