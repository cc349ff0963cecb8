// Stand-in for Plugin.Permissions, the phone's permission prompts: a permission is granted once it
// has been requested.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Location, Storage }

    public enum PermissionStatus { Denied, Granted, Unknown }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        private readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_granted)
                return Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>
        /// No prompt is shown and nothing is ever denied, unlike Plugin.Permissions, where the user
        /// decides.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            lock (_granted)
                foreach (var permission in permissions)
                {
                    System.Console.WriteLine($"[permission] {permission} requested: granted");
                    _granted.Add(permission);
                    result[permission] = PermissionStatus.Granted;
                }
            return Task.FromResult(result);
        }
    }
}
