/*
 * Identifies the older phone app project type by a fixed GUID and display name, in the same shape
 * as the 8.1 flavor.
 */
using System;
using System.ComponentModel.Composition;

namespace DebuggerShared.ProjectModel {
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowsPhoneProjectFlavor : IProjectFlavor {

        /// <summary>
        /// This GUID differs from the 8.1 flavor's, so the two project types never match each
        /// other.
        /// </summary>
        public static readonly Guid WindowsPhoneProject = new Guid("{C089C8C0-30E0-4E22-80C0-CE093F111A43}");

        public Guid Guid {
            get { return WindowsPhoneProject; }
        }

        public string FlavorName {
            get { return "Windows Phone Application";  }
        }
    }
}
