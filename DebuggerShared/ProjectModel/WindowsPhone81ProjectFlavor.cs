/*
 * Identifies one phone app project type to the shared project model by a fixed GUID and display
 * name.
 */
using System;
using System.ComponentModel.Composition;

namespace DebuggerShared.ProjectModel {
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowsPhone81ProjectFlavor : IProjectFlavor {

        /// <summary>
        /// The Guid property returns this value, so callers can match the type without an instance.
        /// </summary>
        public static readonly Guid WindowsPhoneProject = new Guid("{76F1466A-8B6D-4E39-A767-685A06062A39}");

        public Guid Guid {
            get { return WindowsPhoneProject; }
        }

        public string FlavorName {
            get { return "Windows Phone 8.1 Application";  }
        }
    }
}
