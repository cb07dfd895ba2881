using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ErrorInformationHandler;
using TvClient.Controls;
using TvStandIn;
using Xunit;

namespace TvClient.Tests
{
    public class TvControlTests : TvControlTest
    {
        [Fact]
        public void SwitchOnOffSwitchesThePower()
        {
            Control.SwitchOnOff(true);
            Assert.True(Control.GetCurrentStatus());
            Assert.Equal("tv", Control.GetPowerState());
            Control.SwitchOnOff(false);
            Assert.False(Control.GetCurrentStatus());
            Assert.Equal("standby", Control.GetPowerState());
        }

        [Fact]
        public void MuteSetsTheTvsMuteState()
        {
            Control.Mute(true);
            Assert.True(Control.IsMute());
            Control.Mute(false);
            Assert.False(Control.IsMute());
        }

        [Fact]
        public void SetVolumeMapsOntoTheTvScale()
        {
            Assert.Equal(129, Control.SetVolume(128));
            Assert.Equal(50, Tv.Volume);
            Assert.Equal(129, Control.GetVolume());
            Assert.Equal(3, Control.SetVolume(1));
            Assert.Equal(1, Tv.Volume);
        }

        [Fact]
        public void SetVolumeZeroMutesAndANonZeroValueUnmutes()
        {
            Assert.Equal(0, Control.SetVolume(0));
            Assert.True(Tv.Muted);
            Control.SetVolume(100);
            Assert.False(Tv.Muted);
        }

        [Fact]
        public void IncreaseAndDecreaseVolumeStepByPercent()
        {
            // The expected values fit steps of a percentage of the full 0..255 range, 10 % being
            // about 25.5. 100 rises to 126 and falls back to 100, 50 % from 100 drops below zero
            // and mutes, 10 % from there gives 26 and unmutes, and 250 plus 10 % stops at 255.
            Control.SetVolume(100);
            Control.IncreaseVolume(10);
            Assert.Equal(126, Control.GetVolume());
            Control.DecreaseVolume(10);
            Assert.Equal(100, Control.GetVolume());
            Control.DecreaseVolume(50);
            Assert.True(Control.IsMute());
            Control.IncreaseVolume(10);
            Assert.False(Control.IsMute());
            Assert.Equal(26, Control.GetVolume());
            Control.SetVolume(250);
            Control.IncreaseVolume(10);
            Assert.Equal(255, Control.GetVolume());
        }

        [Fact]
        public void ZapToProgramByListName()
        {
            Assert.Equal("tv-all", Control.ZapToProgram("All channels", 1, null));
            Assert.Equal("1", Control.GetCurrentChannelNumber());
            Assert.Equal("tv-all", Control.ZapToProgram("All channels", 3, "favlist-2"));
            Assert.Equal("3", Control.GetCurrentChannelNumber());
        }

        [Fact]
        public void ZapToProgramByUuid()
        {
            // Position 1 of favlist-2 is channel 4.
            Assert.Equal("favlist-2", Control.ZapToProgram(null, 1, "favlist-2"));
            Assert.Equal("4", Control.GetCurrentChannelNumber());
        }

        [Fact]
        public void ZapToProgramFallsBackToTheFirstFavoriteList()
        {
            // Neither the name nor the view matches, so favlist-1 is used, and its position 2 is
            // channel 5.
            Assert.Equal("favlist-1", Control.ZapToProgram("no such list", 2, "no-such-view"));
            Assert.Equal("5", Control.GetCurrentChannelNumber());
        }

        [Fact]
        public void ZapToAnUnknownChannelRaisesCouldNotZap()
        {
            // tv-all has only five channels, so position 9 yields an empty view and one
            // CouldNotZap.
            Assert.Equal(string.Empty, Control.ZapToProgram("All channels", 9, null));
            Assert.Equal(1, ErrorCount(ErrorCodes.CouldNotZap));
        }

        [Fact]
        public void ZappingEntersAndLeavesZapMode()
        {
            Control.Zapping(true);
            Assert.True(Tv.ZapMode);
            Control.Zapping(false);
            Assert.False(Tv.ZapMode);
        }

        [Fact]
        public void OsdTextsWithinHalfASecondReachTheTvAsOneMessage()
        {
            // Both texts fall within the 500 ms window. The extra 700 ms after the first arrival
            // would reveal a second message if they had been sent apart.
            Control.DisplayOsdText("Hello ");
            Control.DisplayOsdText("World");
            WaitFor(() => Tv.OsdTexts.Count > 0);
            Thread.Sleep(700);
            Assert.Equal(new[] { "Hello World" }, Tv.OsdTexts);
        }

        [Fact]
        public void TogglePipModeTogglesPictureInPicture()
        {
            Control.TogglePipMode();
            Assert.True(Tv.Pip);
            Control.TogglePipMode();
            Assert.False(Tv.Pip);
        }

        [Fact]
        public void InjectRawRcCodeSendsTheKey()
        {
            Control.InjectRawRcCode(42);
            Assert.Equal("42", Tv.Keys.Last());
        }

        [Fact]
        public void SetSourceSwitchesTheTvAndGetCurrentSourceReadsItBack()
        {
            Control.SetSource(8);
            Assert.Equal("8", Control.GetCurrentSource());
            Control.SetSource(2);
            Assert.Equal("2", Control.GetCurrentSource());
        }

        [Fact]
        public void SetSourceZeroSwitchesTheTvOff()
        {
            Control.SwitchOnOff(true);
            Control.SetSource(0);
            Assert.False(Control.GetCurrentStatus());
        }

        [Fact]
        public void SetSourceWithAnInvalidNumberRaisesSrcOutOfRng()
        {
            Control.SetSource(15);
            Assert.Equal(1, ErrorCount(ErrorCodes.SrcOutOfRng));
            Assert.Empty(Tv.Keys);
        }

        [Fact]
        public void ParentalLockMapsTheAgeOntoTheLockValues()
        {
            Control.SetParentalLockAgeRelated("1234", 12);
            Assert.Equal("lockAgeRelated=1 lockAge=12 lockAll=0", Tv.ParentalLock);
            Control.SetParentalLockAgeRelated("1234", 0);
            Assert.Equal("lockAgeRelated=0 lockAge=0 lockAll=1", Tv.ParentalLock);
            Control.SetParentalLockAgeRelated("1234", 19);
            Assert.Equal("lockAgeRelated=0 lockAge=0 lockAll=0", Tv.ParentalLock);
            Assert.Equal(0, ErrorCount(ErrorCodes.ParentLock));
        }

        [Fact]
        public void ParentalLockWithAWrongPinRaisesParentLock()
        {
            Control.SetParentalLockAgeRelated("0000", 12);
            Assert.Equal(1, ErrorCount(ErrorCodes.ParentLock));
            Assert.Null(Tv.ParentalLock);
        }

        [Fact]
        public void StartApplicationStartsTheBrowser()
        {
            Control.StartApplication("http://127.0.0.1/app?a=1&b=2");
            Assert.Equal("http://127.0.0.1/app?a=1&b=2", Tv.Application);
            Assert.Equal("15", Control.GetCurrentSource());
            Assert.Equal(string.Empty, Control.GetCurrentChannelNumber());
            Assert.Equal(0, ErrorCount(ErrorCodes.ExecuteCmd));
        }

        [Fact]
        public void StartApplicationWithoutUrlRaisesExecuteCmd()
        {
            Control.StartApplication(string.Empty);
            Assert.Equal(1, ErrorCount(ErrorCodes.ExecuteCmd));
        }

        [Fact]
        public void WakeOnLanSettingsAreReadAndWolInteractiveDeactivated()
        {
            Assert.True(Control.IsWakeOnLanEnabled);
            Control.DeactivateWolInteractive();
            Assert.False(Tv.WolInteractive);
        }

        [Fact]
        public void MagicPacketWakesTheTv()
        {
            WakeOnLAN.SendMagicPacket(Connector.ReadTvMacAddress());
            WaitFor(() => Control.GetCurrentStatus());
            Assert.Throws<FormatException>(() => WakeOnLAN.SendMagicPacket("02:00:zz:00:00:01"));
        }

        [Fact]
        public void ControlOfATvThatStopsAnsweringRaisesTvComm()
        {
            // With nothing listening, the request itself fails, and one TvComm error is published
            // along with the exception.
            Tv.Dispose();
            Assert.ThrowsAny<Exception>(() => Control.GetCurrentChannelNumber());
            Assert.Equal(1, ErrorCount(ErrorCodes.TvComm));
        }

        [Fact]
        public void RcKeyToATvThatDoesNotAnswerRaisesTvComm()
        {
            Tv.Dispose();
            var silentTv = new TcpListener(IPAddress.Loopback, StandInTv.Port);
            silentTv.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            silentTv.Start();
            try
            {
                Assert.ThrowsAny<Exception>(() => Control.InjectRawRcCode(42));
                Assert.Equal(1, ErrorCount(ErrorCodes.TvComm));
            }
            finally
            {
                silentTv.Stop();
            }
        }
    }
}
