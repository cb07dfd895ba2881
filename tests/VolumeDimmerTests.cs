/*
 * Tests send relative volume codes to the shared control and check the brightness that the dimmer
 * reports when a run ends. Dim is the common helper: it subscribes, sends a code, can send 0x08
 * after a delay, and waits for the run to end. Each test then compares that value with the volume
 * read back, so Dim returns only after a run has ended or its wait has run out.
 */
using System;
using System.Threading;
using Xunit;

namespace TvClient.Tests
{
    public class VolumeDimmerTests : TvControlTest
    {
        /// <summary>
        /// Sends a relative code and returns the brightness that DimmingFinished carries, or -1
        /// when no run ends within the time given.
        /// </summary>
        private int Dim(byte code, int stopAfterMilliseconds = 0, int milliseconds = 10000)
        {
            var finished = -1;
            // Wait blocks on this until the handler sets it, so the result is read only after a
            // run ends or the time runs out.
            using var done = new ManualResetEventSlim();
            EventHandler handler = (sender, args) =>
            {
                finished = ((DimmingFinishedArgs)args).Brightness;
                done.Set();
            };
            Control.VolumeDimmer.DimmingFinished += handler;
            Control.SetRelativeVolume(code);
            if (stopAfterMilliseconds > 0)
            {
                Thread.Sleep(stopAfterMilliseconds);
                Control.SetRelativeVolume(0x08);
            }
            done.Wait(milliseconds);
            // Unsubscribing stops later runs from writing into this call's local after it returns.
            Control.VolumeDimmer.DimmingFinished -= handler;
            return finished;
        }

        [Fact]
        public void UpCodeRaisesTheVolumeByAQuarter()
        {
            var start = Control.GetVolume();
            var finished = Dim(0x0B);
            // A quarter step is 64: from a start of 100, one up run ends at 164.
            Assert.Equal(start + 64, finished);
            Assert.Equal(finished, (int)Control.GetVolume());
        }

        [Fact]
        public void DownCodeLowersTheVolume()
        {
            var start = Control.SetVolume(200);
            var finished = Dim(0x03);
            Assert.Equal(start - 64, finished);
            Assert.Equal(finished, (int)Control.GetVolume());
        }

        [Fact]
        public void StopCodeEndsTheRunWhereItIs()
        {
            var start = Control.GetVolume();
            var finished = Dim(0x09, stopAfterMilliseconds: 700);
            // Stopped after 700 ms, the run must have moved at least five steps but stayed below
            // 255.
            Assert.InRange(finished, start + 5, 254);
            // Waiting longer checks that the volume stays where the stopped run left it.
            Thread.Sleep(400);
            Assert.Equal(finished, (int)Control.GetVolume());
        }

        [Fact]
        public void WhileMutedOnlyUpCodesArePassedOn()
        {
            var start = Control.GetVolume();
            Control.Mute(true);
            // While muted, a down code raises no event, so Dim returns -1 after its 600 ms wait.
            Assert.Equal(-1, Dim(0x03, milliseconds: 600));
            Assert.Equal(start, Control.GetVolume());
            Assert.Equal(start + 64, Dim(0x0B));
            Assert.False(Control.IsMute());
        }

        [Fact]
        public void DisposeDestroysTheDimmerOnce()
        {
            Control.Dispose();
            Assert.Null(Control.VolumeDimmer);
            // A second Dispose must not throw.
            Control.Dispose();
        }
    }
}
