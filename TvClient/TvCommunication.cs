/*
 * Declares delegate shapes for reading and setting a visible brightness and for pushing a KNX
 * brightness status, plus RequestType, the request kinds passed to ContentStringProvider.
 */
namespace TvClient
{
    using System.Net.Sockets;
    using System.Net.Http;
    using log4net;

    public delegate byte GetVisibleBrightnessDelegate();
    public delegate void SetVisibleBrightnessDelegate(byte brightnessNow, byte dimmingProcessTarget);
    public delegate void UpdateKnxStatusDelegate(byte brightness);
    public enum RequestType
    {
        GetMute,
        SetMute,
        GetVolume,
        SetVolume,
        GetCurrentStatus,
        GetCurrentPlayback,
        GetDeviceData,
        GetSettings,
        GetNextEvent,
    }
}
