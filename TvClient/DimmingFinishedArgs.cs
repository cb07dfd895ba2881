/*
 * Carries the final volume level that VolumeDimmer reports when dimming finishes.
 */
using System;

namespace TvClient
{
    public class DimmingFinishedArgs : EventArgs
    {
        public byte Brightness { get; set; }
    }
}
