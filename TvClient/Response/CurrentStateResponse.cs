/*
 * Reads the Power element of a state reply into a raw string and an on flag.
 */
namespace TvClient.Response
{
    using System.Xml;

    internal class CurrentStateResponse : ResponseBase
    {
        public bool IsOn { get; protected set; }

        public string TvPowerState { get; set; }

        public CurrentStateResponse(XmlDocument xmlDocument)
        {
            this.TvPowerState = this.GetElement("Power", xmlDocument);
            // IsOn is true only when the text is exactly "tv"; TvPowerState keeps the raw text.
            this.IsOn = TvPowerState == "tv";
        }
    }
}
