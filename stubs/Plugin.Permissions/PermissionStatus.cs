// Stand-in for Plugin.Permissions.Abstractions.PermissionStatus.
namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}
