/*
 * String constants for camera identifiers; each value is spelled exactly like its field name.
 */
namespace Pribevel.Cameras
{
    public class CommonCameras
    {
        public const string GoProHERO5 = "GoProHERO5";
        public const string AndroidGallery = "AndroidGallery";
        public const string AndroidInternal = "AndroidInternal";
        public const string MobileEmbeded = "MobileEmbeded";
        public const string AndroidInternalNoPrompt = "AndroidInternalNoPrompt";
        public const string NeoSpectraScanner = "NeoSpectraScanner";
    }
}
