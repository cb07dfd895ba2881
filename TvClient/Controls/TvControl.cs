using System;
using System.Net;
using ErrorInformationHandler;
using log4net;

namespace TvClient.Controls
{
    /// <summary>
    /// Represents a single Tv
    /// </summary>
    public class TvControl : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TvControl));
        
        private SourceInfoProvider _sourceInfoProvider = new SourceInfoProvider();
        private readonly IPAddress _ip;
        private readonly TvConnector _tvConnector;
        private readonly MuteControl _muteControl;
        private readonly SwitchOnOffControl _switchControl;
        private readonly VolumeControl _volumeControl;
        private readonly ProgramZapControl _programZapControl;
        private readonly OsdControl _OsdControl;
        private PipControl _pipControl;
        private SourceControl _sourceControl;
        private TvSettingsReader _tvSettingsReader;
        private VolumeDimmer _volumeDimmer;
        private ParentalLockControl _parentalLock;
        private StartApplicationControl _startApplicationControl;
        private RawRcInjectControl _rawRcInjectControl;

        private uint _tvNumber;
        private bool _isMute;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TvControl(TvConnector tvConnector)
        {
            //Save local variables
            _ip = tvConnector.TvIp;
            _tvConnector = tvConnector;
            _tvNumber = tvConnector.TvNumber;
            
            //Create all controls
            _muteControl = new MuteControl(_ip, tvConnector);
            _volumeControl = new VolumeControl(_ip, tvConnector);
            _switchControl = new SwitchOnOffControl(_ip, tvConnector);
            _programZapControl = new ProgramZapControl(_ip, tvConnector);
            _OsdControl = new OsdControl(_ip, tvConnector);
            _pipControl = new PipControl(_ip, tvConnector);
            _sourceControl = new SourceControl(_ip, tvConnector);
            _tvSettingsReader = new TvSettingsReader(_ip, tvConnector);
            _parentalLock = new ParentalLockControl(_ip, tvConnector);
            _startApplicationControl = new StartApplicationControl(_ip, tvConnector);
            _rawRcInjectControl = new RawRcInjectControl(_ip, tvConnector);

            // The dimmer is only built when the connector is already connected; otherwise
            // VolumeDimmer stays null and SetRelativeVolume will fail.
            CreateDimmer(tvConnector);
        }

        private void CreateDimmer(TvConnector tvConnector)
        {
            Logger.InfoFormat("Dimmer does not exist, try create a new one TV{0}", tvConnector.TvNumber);
            try
            {
                if (tvConnector.IsConnected)
                {
                    _volumeDimmer = new VolumeDimmer(this);
                    Logger.Info("Dimmer created!");
                }
            }
            catch (Exception)
            {
                Logger.Info(
                    string.Format("Dimmer could not be created, connector nr.={0}, IP={1}", _tvNumber,
                                  _ip));
                // Creation failures are logged and rethrown, so the TvControl constructor fails as
                // well.
                throw;
            }
        }

        /// <summary>
        /// Is Wake over LAN supported?
        /// </summary>
        public bool IsWakeOnLanEnabled
        {
            get
            {
                // Every read of this property sends a fresh settings request to the set.
                _tvSettingsReader.ReadSetting();
                return _tvSettingsReader.IsWolEnabled;
            }
        }

        /// <summary>
        /// The number of this tv.
        /// </summary>
        public uint TvNumber
        {
            get { return _tvNumber; }
            private set { _tvNumber = value; }
        }

        public VolumeDimmer VolumeDimmer
        {
            get { return _volumeDimmer; }
        }

        #region SwitchOnOff-Control
        /// <summary>
        /// Switches the tv on or off.
        /// </summary>
        /// <param name="on">On or off</param>
        public void SwitchOnOff(bool on)
        {
            _switchControl.Switch(on);
        }

        public bool GetCurrentStatus()
        {
            return _switchControl.GetCurrentStatus();
        }

        public string GetPowerState()
        {
            return _switchControl.TvPowerState;
        }
        #endregion

        #region Mute-Control
        /// <summary>
        /// Set mute state to "True" or "False", based on "bool" value
        /// </summary>
        /// <param name="mute"></param>
        public void Mute(bool mute)
        {
            _muteControl.SetMute(mute);
            // The cached mute flag is set only after SetMute returns, so a failed call leaves the
            // old value.
            _isMute = mute;
        }

        /// <summary>
        /// Gets the current mute state
        /// </summary>
        public bool IsMute()
        {
            var mute = _muteControl.IsMute();
            _isMute = mute;
            return mute;
        }
        #endregion

        #region Volume-Control
        /// <summary>
        /// Sets the volume of the tv / attached AC system.
        /// If volume is zero, the tv is muted automatically, but the mute
        /// state of the tv is not changed!
        /// </summary>
        /// <param name="value">Volume value</param>
        public byte SetVolume(byte value)
        {
            // Zero volume is sent as mute, not as absolute volume 0, and returns 0 without any
            // volume request.
            if (value == 0)
            {
                Mute(true);
                return 0;
            }
            // A nonzero volume first clears mute, using the cached flag rather than asking the
            // set.
            if (_isMute)
            {
                Mute(false);
            }
            // Maps 0..255 onto the set's 0..99 with rounding, e.g. 128 -> 128/255*99+0.5 = 50.19
            // -> 50. Values 1 and 2 round to 0 and are raised to 1 below.
            var loweValue = (byte) (value/255.0*99.0 + 0.5);
            if (loweValue == 0)
            {
                loweValue = 1;
            }
            _volumeControl.SetVolumeAbsolute(loweValue);
            // Returns the level actually set, converted back, e.g. 50 -> 50/99*255+0.5 = 129.29 ->
            // 129, so it may differ slightly from the request.
            return CalcKnxVolumeFromLoeweVolume(loweValue);
        }

        /// <summary>
        /// Gets the current volune
        /// </summary>
        public byte GetVolume()
        {
            return CalcKnxVolumeFromLoeweVolume(_volumeControl.GetVolume());
        }

        public static byte CalcKnxVolumeFromLoeweVolume(byte loeweVolume)
        {
            // Inverse of the scaling in SetVolume: 99 -> 255, 0 -> 0.
            return (byte)(loeweVolume / 99.0 * 255.0 + 0.5);
        }
        #endregion

        #region DimmMute-Control
        public void SetRelativeVolume(byte dimmCode)
        {
            Logger.InfoFormat("set relative volume TV{0} with value {1}", _tvNumber, dimmCode);
            // While muted, only codes with bit 0x8 set are passed to the dimmer; all others are
            // dropped. This asks the set for its mute state every time.
            if (_muteControl.IsMute() && (dimmCode & 0x8) == 0)
            {
                // ignore dimming commands if TV is muted
                return;
            }
            _volumeDimmer.SetRelativeVolume(dimmCode);
        }
        #endregion

        #region ProgramZap-Control

        /// <summary>
        /// Set channel to program.
        /// </summary>
        public string ZapToProgram(string channelListName, uint value, string channelUuid)
        {
            //Create object for gettin' the locator of the channel-uuid
            var channelLocatorFinder = new ChannelLocatorFinder(channelListName, value, _tvConnector, _ip);
            //Check first if given channel uid is valid. Otherwise get channel uid by given channel number
            var validatedChannelUuid = channelLocatorFinder.ValidateAndUpdateChannelViewId(channelUuid);
            //Get locator by channel uuid
            var channelLocator = channelLocatorFinder.FindLocator(validatedChannelUuid);
            //When zero was returned, then channel locator not found
            if (string.IsNullOrEmpty(channelLocator))
            {
                //Publish error
                ErrorPublisher.Raise(this, ErrorCodes.CouldNotZap, TvNumber);
                // An empty string tells the caller the zap failed; the error has already been
                // published.
                return string.Empty;
            }
            //Start zapping.
            _programZapControl.ZapToProgram(channelLocator);

            // Returns the uuid that was checked or looked up, which may differ from the one passed
            // in.
            return validatedChannelUuid;
        }

        /// <summary>
        /// Sets the tv in zap mode if value is true, else it leaves the zap mode.
        /// </summary>
        /// <param name="value">Switch on/off.</param>
        public void Zapping(bool value)
        {
            _programZapControl.Zapping(value);
        }

        /// <summary>
        /// Gets the number of the current tv channel.
        /// </summary>
        public string GetCurrentChannelNumber()
        {
            try
            {
                return _programZapControl.GetCurrentProgramNumber();
            }
            catch (Exception ex)
            {
                Logger.Error("Could not GetCurrentChannelNumber: " + ex.Message);
                throw;
            }
        }
        #endregion

        #region Osd-Control
        /// <summary>
        /// Displays a yellow text on the top left edge of the tv.
        /// </summary>
        /// <param name="text">The text to be displayed.</param>
        public void DisplayOsdText(string text)
        {
            _OsdControl.DisplayAllOsdText(text);
        }
        #endregion 

        #region Pip-Control

        /// <summary>
        /// Toggles between PIP and full screen mode.
        /// </summary>
        public void TogglePipMode()
        {
            _pipControl.TogglePipMode();
        }
        #endregion

        #region Source-Control
        /// <summary>
        /// Sets the tv source by a knx source number.
        /// </summary>
        /// <param name="sourceNumber">Number between 1 and 10.</param>
        public void SetSource(byte sourceNumber)
        {
            // Source 0 switches the set off instead of choosing an input.
            if (sourceNumber == 0)
            {
                SwitchOnOff(false);
                return;
            }
            if (_sourceInfoProvider.IsValidSourceNumber(sourceNumber))
            {
                _sourceControl.SetTvSource(Convert.ToByte(_sourceInfoProvider.GetTvSourceRcValue(
                    (SourceInfoProvider.KnxSources)sourceNumber)));
            }
            else
            {
                ErrorPublisher.Raise(this, ErrorCodes.SrcOutOfRng, TvNumber);
            }
        }

        /// <summary>
        /// Gets the current source of the Tv
        /// </summary>
        /// <returns></returns>
        public string GetCurrentSource()
        {
            try
            {
                return _sourceInfoProvider.GetTvSourceValue(_sourceControl.GetCurrentSource());
            }
            catch (Exception ex)
            {
                Logger.Error("Could not GetCurrentSource: " + ex.Message);
                throw;
            }            
        }
        #endregion

        #region ParentalLock

        public void SetParentalLockAgeRelated(string pin, byte lockingValue)
        {
            // Action is 1 only for locking value 0; 1..18 use action 0 with that age; above 18 is
            // treated like 0 but with action 0.
            uint action = 0;
            if (lockingValue == 0)
            {
                action = 1;
            }
            if (lockingValue > 18)
            {
                action = 0;
                lockingValue = 0;
            }
            if (!_parentalLock.SetParentalLockAgeRelated(pin, lockingValue != 0, lockingValue, action))
            {
                ErrorPublisher.Raise(this, ErrorCodes.ParentLock, TvNumber);
            }
        }
        #endregion

        #region StartApplication

        /// <summary>
        /// Starts an Application on TV
        /// </summary>
        /// <param name="url">http://TV-IP-address:52235/START?url=http://ip-address:port/loewe_tablet_0000.htm#19-5</param>
        public void StartApplication(string url)
        {
            if (!_startApplicationControl.StartApplication(url))
            {
                ErrorPublisher.Raise(this, ErrorCodes.ExecuteCmd, TvNumber);
            }
        }
        #endregion

        #region Settings
        public void DeactivateWolInteractive()
        {
            if (!_tvSettingsReader.DeactivateWolInteractive())
            {
                Logger.Error("Cannot activate WOLInteractive");
            }
        }
        #endregion

        #region Raw Rc Inject

        public void IncreaseVolume(int deltaPercent)
        {
            var curVolume = GetVolume();

            // 255 is the top of the 0..255 scale, so nothing is sent.
            if (curVolume == Byte.MaxValue)
            {
                // already at MAX -> ignore
                return;
            }

            // When muted, the step starts from 0, not from the stored volume.
            if (IsMute())
            {
                curVolume = 0;
            }

            // Percent to 0..255 scale, e.g. 10% -> 25.5; the sum is cast to byte, so 100 + 25.5
            // sets 125.
            var inc = deltaPercent * 2.55;
            
            if (curVolume + inc < Byte.MaxValue)
            {
                SetVolume((byte)(curVolume + inc));
            }
            else
            {
                SetVolume(Byte.MaxValue);
            }
        }

        public void DecreaseVolume(int deltaPercent)
        {
            // Each GetVolume call below makes its own request, so the value may change between the
            // check and the set.
            if (GetVolume() == 0)
            {
               // already at min 
               return;   
            }
            var dec = deltaPercent * 2.55;
            if (GetVolume() > dec)
            {
                SetVolume((byte) (GetVolume() - dec));
            }
            else
            {
                // A step that reaches or passes 0 sets 0, which mutes through SetVolume.
                SetVolume(0);
            }
        }

        public void InjectRawRcCode(byte rawRcCode)
        {
            
            var success = _rawRcInjectControl.InjectRCKey(rawRcCode.ToString());
            if (!success)
            {
                Logger.ErrorFormat("InjectRCKey with {0} returned false!", rawRcCode);
            }
        }

        #endregion
        public void Dispose()
        {
            if (_volumeDimmer != null)
            {
                // The dimmer is nulled after disposal so a second Dispose does nothing.
                _volumeDimmer.Dispose();
                _volumeDimmer = null;
            }
        }
    }
}
