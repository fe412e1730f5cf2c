/*
 * Reports whether the Windows identity running the process is in the built-in Administrators role;
 * a missing identity counts as not an administrator.
 */
using System.Security.Principal;

/// <summary>
/// Helper functions for checking admin rights
/// </summary>
internal static class AdminHelper
{
    public static bool IsCurrentUserAdministrator()
    {
        using (var currentUser = WindowsIdentity.GetCurrent())
        {
            if (currentUser == null) return false;
            var principal = new WindowsPrincipal(currentUser);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
