/*
 * Lazily creates a single shared action manager on first access to Current, with one "PowerOutlet"
 * entry. The nested initialiser adds that entry to the existing Actions dictionary rather than
 * replacing the dictionary.
 */
using System;
using Pribevel.Cameras.Actions;

namespace Pribevel.Cameras
{
    public class CaptureActionManagerInstance
    {
        private static Lazy<CaptureActionManager> current = new Lazy<CaptureActionManager>(() => CreateActionManagerInstance());

        public static ICameraActionManager Current => current.Value;

        private static CaptureActionManager CreateActionManagerInstance()
        {
            return new CaptureActionManager
            {
                Actions =
                {
                    { "PowerOutlet", new PowerOutletManager() }
                }
            };
        }
    }
}
