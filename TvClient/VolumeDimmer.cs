/*
 * Lets a KNXDimmerWrapper drive the TV volume through three callbacks. DimmerSetVisibleBrightness
 * sets the volume via TvControl, DimmerGetVisibleBrightness reports the current volume, and
 * DimmerUpdateKnxStatus ends a run. lastBrightness caches the last volume that was set or read, so
 * gets need no request, and the status callback clears it so the next read asks the TV again.
 * Callers send commands with SetRelativeVolume and watch DimmingStarted and DimmingFinished.
 */
using System;
using System.Diagnostics;
using log4net;
using ErrorInformationHandler;
using TvClient.Controls;

namespace TvClient
{
    public class VolumeDimmer : IDisposable
    {
        public event EventHandler DimmingFinished = delegate { };
        public event EventHandler DimmingStarted = delegate { };
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof (VolumeDimmer));
        private readonly TvControl _tvControl;

        private KNXDimmerWrapper _dimmer;
        /// <summary>
        /// null means unknown, so the next get queries the TV.
        /// </summary>
        private byte? lastBrightness;

        public VolumeDimmer(TvControl tvControl)
        {
            try
            {
                _dimmer = new KNXDimmerWrapper();
                _tvControl = tvControl;
                const byte stepsize = 5;
                const uint interval = 200u;
                _dimmer.Create(
                    stepsize,
                    interval,
                    1,
                    DimmerSetVisibleBrightness,
                    DimmerGetVisibleBrightness,
                    DimmerUpdateKnxStatus);
            }
            catch (Exception exception)
            {
                var exceptionMessage = "Create VolumeDimmer failed: " + exception;
                Logger.Error(exceptionMessage);
                // The new exception carries the original's full text in its message.
                throw new Exception(exceptionMessage);
            }
        }

        public void SetRelativeVolume(byte value)
        {
            try
            {
                Logger.InfoFormat("call set relative brightness at dimmer object: {0}", value);
                _dimmer.SetRelativeBrightness(value);
            }
            catch (Exception)
            {
                var errorMessage = "Could not SetRelativeVolume!";
                Logger.Error(errorMessage);
                // The original exception is neither logged nor attached; callers get only this
                // fixed message.
                throw new Exception(errorMessage);
            }
        }

        private void DimmerSetVisibleBrightness(byte brightnessNow, byte dimmingProcessTarget)
        {
            
            try
            {
                // Raised on every call of this callback, before the volume is changed.
                DimmingStarted(this, new EventArgs());

                Stopwatch stopWatch = Stopwatch.StartNew();
                _tvControl.SetVolume(brightnessNow);
                stopWatch.Stop();
                long maxExpectedTime = 150;
                // A set slower than 150 ms is only logged; the volume is still cached.
                if (stopWatch.ElapsedMilliseconds > maxExpectedTime)
                    Logger.Error("SetVolume to " + brightnessNow + " takes long (>" + maxExpectedTime +"ms), need " +  stopWatch.ElapsedMilliseconds + " ms");

                lastBrightness = brightnessNow;
            }
            catch (Exception exception)
            {
                // On failure the cache keeps its previous value, and the error is published as
                // ExecuteCmd instead of being thrown.
                Logger.Error("DimmerSetVisibleBrightness ex: " + exception);
                ErrorPublisher.Raise(this, ErrorCodes.ExecuteCmd,_tvControl.TvNumber);
            }
        }

        private byte DimmerGetVisibleBrightness()
        {
            try
            {
                if (!lastBrightness.HasValue)
                {
                    // Example: after a set to 40 the cache holds 40, and this returns it without a
                    // request. Once DimmerUpdateKnxStatus clears the cache, the next call asks the
                    // TV.
                    lastBrightness = _tvControl.GetVolume();
                }
                return lastBrightness.Value;
            }
            catch (Exception exception)
            {
                string exceptionMessage = "DimmerGetVisibleBrightness ex:" + exception;
                Logger.Error(exceptionMessage);
                throw new Exception(exceptionMessage);
            }
        }

        private void DimmerUpdateKnxStatus(byte brightness)
        {
            lastBrightness = null;
            DimmingFinished(this, new DimmingFinishedArgs { Brightness = brightness });
        }

        public void Dispose()
        {
            // A second Dispose does nothing because _dimmer has been cleared.
            if (_dimmer != null)
            {
                _dimmer.Dispose();
                _dimmer = null;
            }
        }
    }
}
