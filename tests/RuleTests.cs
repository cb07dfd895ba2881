/*
 * Checks the static error publisher and SourceInfoProvider without any TV. Raise must hand its
 * code and TV number to subscribers, source numbers are tried at 0, 14 and 15, and the source name
 * lookup is tried with known names, null and a lower-case name.
 */
using System;
using ErrorInformationHandler;
using TvClient;
using Xunit;

namespace TvClient.Tests
{
    public class RuleTests
    {
        [Fact]
        public void RaiseHandsTheCodeAndTvNumberToSubscribers()
        {
            InfoEventArg received = null;
            EventHandler handler = (sender, args) => received = (InfoEventArg)args;
            // The event is static, so the handler is removed in finally; left subscribed, it would
            // keep receiving errors from later tests.
            ErrorPublisher.WriteErrorOnCoEventHandler += handler;
            try
            {
                ErrorPublisher.Raise(this, ErrorCodes.SrcOutOfRng, 7);
            }
            finally
            {
                ErrorPublisher.WriteErrorOnCoEventHandler -= handler;
            }
            Assert.Equal(ErrorCodes.SrcOutOfRng, received.ErrorCode);
            Assert.Equal(7u, received.TvNumber);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(14, true)]
        [InlineData(15, false)]
        public void OnlySourcesWithAKeyCodeAreValid(byte sourceNumber, bool valid)
        {
            Assert.Equal(valid, new SourceInfoProvider().IsValidSourceNumber(sourceNumber));
        }

        [Fact]
        public void SourcesMapToKeyCodesAndNamesToNumbers()
        {
            var provider = new SourceInfoProvider();
            Assert.Equal(0x77, provider.GetTvSourceRcValue(SourceInfoProvider.KnxSources.Hdmi1));
            Assert.Equal("7", provider.GetTvSourceValue("PC IN"));
            Assert.Equal("9", provider.GetTvSourceValue("COMP"));
            Assert.Equal(string.Empty, provider.GetTvSourceValue(null));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => provider.GetTvSourceValue("hdmi1"));
        }

        [Fact]
        public void OnlyTvRadioAndBrowserAreDefinedModes()
        {
            var provider = new SourceInfoProvider();
            Assert.True(provider.IsDefinedMode("browser"));
            Assert.False(provider.IsDefinedMode("hdmi1"));
        }
    }
}
