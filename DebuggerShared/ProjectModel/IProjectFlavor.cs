using System;

namespace DebuggerShared.ProjectModel
{
    /// <summary>
    /// A project type a project may carry among its project type GUIDs.
    /// </summary>
    public interface IProjectFlavor
    {
        Guid Guid { get; }

        string FlavorName { get; }
    }
}
