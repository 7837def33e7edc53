// Stand-in for the Android runtime-permission plug-in PermissionManager: no device here, so each request is answered as by a user who grants it.
using System.Collections.Generic;
using UnityEngine.Events;

public static class PermissionManager
{
    static readonly HashSet<string> requested = new HashSet<string>();
    static readonly HashSet<string> granted = new HashSet<string>();

    public static bool HasPermission(string permission)
    {
        return granted.Contains(permission);
    }

    public static bool HasRequestedPermission(string permission)
    {
        return requested.Contains(permission);
    }

    /// <summary>
    /// The title and message would explain the request to the user; the user grants at once.
    /// </summary>
    public static void RequestPermission(string permission, string title, string message, UnityAction onGranted, UnityAction onDenied)
    {
        requested.Add(permission);
        granted.Add(permission);
        onGranted();
    }
}
