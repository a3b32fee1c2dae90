using SF_Interface;

namespace SingleFeederSatellite
{
    /// <summary>
    /// The picture of a set in a language, sent to the editor.
    /// </summary>
    public class SatelliteImage : SFImageBase
    {
        public SatelliteImage(int pictureSetId, string languageShort) : base(pictureSetId, languageShort)
        {
        }
    }
}
