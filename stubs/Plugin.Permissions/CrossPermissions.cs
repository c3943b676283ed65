// Stand-in for Plugin.Permissions: the device grants every permission the app checks or requests.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new Permissions();
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }

    class Permissions : IPermissions
    {
        /// <summary>
        /// This stub always gives Granted without asking, while Plugin.Permissions reports and
        /// requests the platform's actual permission state.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }

    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public class LocationPermission : BasePermission
    {
    }
}
