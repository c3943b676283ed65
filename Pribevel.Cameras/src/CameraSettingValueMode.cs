/*
 * States a camera setting value can take, including unsupported and automatic.
 */
namespace Pribevel.Cameras {
    public enum CameraSettingValueMode {
        NotSet,
        Specified,
        NotSupported,
        Auto,
        RadioList
    }
}
