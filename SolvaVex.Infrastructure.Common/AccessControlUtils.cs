using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// Gives every user full control of a file or folder, so files written by one user or
    /// process (e.g. an elevated debuggee) can be reused by another.
    /// </summary>
    public static class AccessControlUtils
    {
        private static readonly SecurityIdentifier Everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        public static void SetDirectoryAccessToEveryone(string path)
        {
            Directory.CreateDirectory(path);
            var security = Directory.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Everyone, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }

        public static void SetFileAccessToEveryone(string path)
        {
            var security = File.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Everyone, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }
    }
}
