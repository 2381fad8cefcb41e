// Stand-in for the Plugin.Permissions package (not served here; no device asks the user here): only the members
// that Nortetec calls. Every permission is Granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class LocationPermission { }

    public class CameraPermission { }

    public class StoragePermission { }

    public static class CrossPermissions
    {
        public static GrantingPermissions Current { get; } = new GrantingPermissions();
    }

    public class GrantingPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() => Task.FromResult(PermissionStatus.Granted);
    }
}
