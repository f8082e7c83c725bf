/*
 * Adds an allow rule giving the authenticated-users group modify rights on one file, and logs a
 * warning rather than throwing when reading or writing the access list fails.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Syretro.Machine;

namespace Syretro.Common.Helpers
{
    using System.Diagnostics;
    using System.IO;
    public class FileHelper
    {
        public static void GrantFileAccess(string filePath)
        {
            try {
                FileInfo fileInfo = new FileInfo(filePath);
                FileSecurity security = fileInfo.GetAccessControl();
                // No inheritance flags are set, so the rule covers the file itself only.
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                     FileSystemRights.Modify, InheritanceFlags.None,
                     PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

                fileInfo.SetAccessControl(security);
            }
            catch (Exception) {
                Trace.TraceWarning(StringResources.ReadString(1097));
            }
        }
    }
}
