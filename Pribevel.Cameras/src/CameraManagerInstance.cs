/*
 * Lazily creates a single shared CameraManager on first access to Current and returns that same
 * instance afterwards.
 */
using System;
namespace Pribevel.Cameras
{
    public class CameraManagerInstance
    {
        private static readonly Lazy<CameraManager> _current = new Lazy<CameraManager>(() => CreateManagerInstance());

        public static ICameraManager Current => _current.Value;

        private static CameraManager CreateManagerInstance()
        {
            return new CameraManager();
        }
    }
}
