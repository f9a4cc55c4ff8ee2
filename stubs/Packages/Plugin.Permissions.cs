// Stand-in for the Plugin.Permissions package (not served here): own code written from the app's
// calls, not the vendor's. The device's answer per permission is what the host or a test sets
// (Set), Granted when nothing is set; a request shows no dialog and answers that same status.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Sensors, Sms, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static DevicePermissions Current { get; } = new DevicePermissions();
    }

    public class DevicePermissions
    {
        readonly object gate = new object();
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();
        readonly List<Permission> requested = new List<Permission>();

        /// <summary>Host side: what the device answers for this permission from now on.</summary>
        public void Set(Permission permission, PermissionStatus status)
        {
            lock (gate) statuses[permission] = status;
        }

        /// <summary>Host side: every permission set back to Granted, the request record emptied.</summary>
        public void Reset()
        {
            lock (gate) { statuses.Clear(); requested.Clear(); }
        }

        /// <summary>Host side: each permission the app asked the user for, in order.</summary>
        public IReadOnlyList<Permission> Requested
        {
            get { lock (gate) return requested.ToArray(); }
        }

        PermissionStatus StatusOf(Permission permission) =>
            statuses.TryGetValue(permission, out var s) ? s : PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (gate) return Task.FromResult(StatusOf(permission));
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var answers = new Dictionary<Permission, PermissionStatus>();
            lock (gate)
            {
                foreach (var p in permissions)
                {
                    requested.Add(p);
                    answers[p] = StatusOf(p);
                }
            }
            return Task.FromResult(answers);
        }
    }
}
