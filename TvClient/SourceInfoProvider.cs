/*
 * Translates TV input sources between three forms: display names such as "HDMI2", KnxSources
 * numbers and per-source byte values. The constructor fills a name-to-enum table, an enum-to-byte
 * table and a list of three mode names, and the public methods only look up in these. Lookups for
 * a name or source missing from a table throw KeyNotFoundException rather than returning a
 * default.
 */
using System.Collections.Generic;
using System.Linq;

namespace TvClient
{
    public class SourceInfoProvider
    {
        /// <summary>
        /// Members take implicit values in order, from Off = 0 through Undefined = 16, and Unknown
        /// is set to 255. GetTvSourceValue sends these numbers as text, so inserting a member
        /// shifts every later number.
        /// </summary>
        public enum KnxSources
        {
            Off = 0,
            TvMode,
            RadioMode,
            Av1,
            Av2,
            Av3,
            Avs,
            Vga,
            Hdmi1,
            Comp,
            Hdmi2,
            Hdmi3,
            Hdmi4,
            Video,
            SPDIF_IN,
            Browser,
            Undefined,
            Unknown = 255
        }

        private readonly Dictionary<KnxSources, byte> _sourceNumberToSourceValueMap = new Dictionary<KnxSources, byte>();
        private readonly Dictionary<string, KnxSources> _sourceNameToSourceNumberMap = new Dictionary<string, KnxSources>();

        private List<string> _definedModes = new List<string>();

        public SourceInfoProvider()
        {
            InitSourceNumberToSourceValueMap();
            InitSourceNameToSourceNumberMap();
            InitDefinedModes();
        }

        /// <summary>
        /// Off, Browser, Undefined and Unknown have no byte value, so passing them throws
        /// KeyNotFoundException. The byte is widened to int on return.
        /// </summary>
        public int GetTvSourceRcValue(KnxSources source)
        {
            return _sourceNumberToSourceValueMap[source];
        }

        /// <summary>
        /// Example: "HDMI2" maps to Hdmi2, whose number is 10, so "10" is returned. Name lookup is
        /// case-sensitive, and null or empty gives an empty string.
        /// </summary>
        public string GetTvSourceValue(string sourceName)
        {
            if (string.IsNullOrEmpty(sourceName))
            {
                return string.Empty;
            }

            var sourceNumber = _sourceNameToSourceNumberMap[sourceName];
            return ((int)sourceNumber).ToString();
        }

        public bool IsValidSourceNumber(byte sourceNumber)
        {
            // The byte is cast to the enum and checked against the byte-value table, so only 1 to
            // 14 pass; 0, 15, 16 and 255 are rejected.
            return _sourceNumberToSourceValueMap.Keys.Contains((KnxSources)sourceNumber);
        }

        public bool IsDefinedMode(string mode)
        {
            // Upper-cases the input with the current culture before the lookup, so "tv" and "Tv"
            // both match; a null mode throws.
            return _definedModes.Contains(mode.ToUpper());
        }

        private void InitDefinedModes()
        {
            _definedModes.Add("TV");
            _definedModes.Add("RADIO");
            _definedModes.Add("BROWSER");
        }

        private void InitSourceNameToSourceNumberMap()
        {
            _sourceNameToSourceNumberMap.Add("TV", KnxSources.TvMode);
            _sourceNameToSourceNumberMap.Add("RADIO", KnxSources.RadioMode);
            _sourceNameToSourceNumberMap.Add("AV1", KnxSources.Av1);
            _sourceNameToSourceNumberMap.Add("AV2", KnxSources.Av2);
            _sourceNameToSourceNumberMap.Add("AV3", KnxSources.Av3);
            _sourceNameToSourceNumberMap.Add("AVS", KnxSources.Avs);
            // The display name "PC IN" maps to Vga, and "ANALOG" maps to Video.
            _sourceNameToSourceNumberMap.Add("PC IN", KnxSources.Vga);
            _sourceNameToSourceNumberMap.Add("HDMI1", KnxSources.Hdmi1);
            _sourceNameToSourceNumberMap.Add("COMP", KnxSources.Comp);
            _sourceNameToSourceNumberMap.Add("HDMI2", KnxSources.Hdmi2);
            _sourceNameToSourceNumberMap.Add("HDMI3", KnxSources.Hdmi3);
            _sourceNameToSourceNumberMap.Add("HDMI4", KnxSources.Hdmi4);
            _sourceNameToSourceNumberMap.Add("ANALOG", KnxSources.Video);
            _sourceNameToSourceNumberMap.Add("SPDIF_IN", KnxSources.SPDIF_IN);
            _sourceNameToSourceNumberMap.Add("BROWSER", KnxSources.Browser);
            // Unlike every other key, this one is lower case, and it has no byte value.
            _sourceNameToSourceNumberMap.Add("undefined", KnxSources.Undefined);
        }

        private void InitSourceNumberToSourceValueMap()
        {
            // Each source from TvMode to SPDIF_IN gets one byte here. This table also decides
            // which numbers IsValidSourceNumber accepts.
            _sourceNumberToSourceValueMap.Add(KnxSources.TvMode, 0x48);
            _sourceNumberToSourceValueMap.Add(KnxSources.RadioMode, 0x49);
            _sourceNumberToSourceValueMap.Add(KnxSources.Av1, 0x72);
            _sourceNumberToSourceValueMap.Add(KnxSources.Av2, 0x73);
            _sourceNumberToSourceValueMap.Add(KnxSources.Av3, 0x74);
            _sourceNumberToSourceValueMap.Add(KnxSources.Avs, 0x75);
            _sourceNumberToSourceValueMap.Add(KnxSources.Vga, 0x76);
            _sourceNumberToSourceValueMap.Add(KnxSources.Hdmi1, 0x77);
            _sourceNumberToSourceValueMap.Add(KnxSources.Comp, 0x78);
            _sourceNumberToSourceValueMap.Add(KnxSources.Hdmi2, 0x79);
            _sourceNumberToSourceValueMap.Add(KnxSources.Hdmi3, 0x7A);
            _sourceNumberToSourceValueMap.Add(KnxSources.Hdmi4, 0x7B);
            _sourceNumberToSourceValueMap.Add(KnxSources.Video, 0x7C);
            _sourceNumberToSourceValueMap.Add(KnxSources.SPDIF_IN, 0x7D);
        }
    }
}
