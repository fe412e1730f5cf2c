/*
 * Holds fixed GUIDs for packages, command sets, debug engines and project types as Guid values,
 * parsed once when the class is first used. Several repeat values found in Consts: the managed,
 * interop and native engine ids equal DebugEngineGuids.Managed, ManagedAndNative and Native, and
 * guidCppProjectType equals the vsProjectKindVisualCPlusPlus string, so a change has to be made in
 * both places.
 */
using System;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// With no access modifier the class is internal, so only this assembly can read these fields.
    /// </summary>
    static class Guids
    {
        /// <summary>
        /// Guid parsing accepts the value with or without braces and in either case, so the mixed
        /// spellings in this class do not affect equality.
        /// </summary>
        internal static readonly Guid guidIntelliTracePackage = new Guid("{494b203e-3c94-40ab-b331-6cb32460b617}");
        
        /// <summary>
        /// To detect if Intellitrace is turned off for themes.
        /// </summary>
        internal static readonly Guid guidV10IntelliTracePackage = new Guid("{eaafbf5a-96a0-4c7f-9edb-00a9caa8e754}");

        /// <summary>
        /// Project Proteus command set.
        /// </summary>
        internal static readonly Guid guidProteusCmdSet = new Guid("{d709f4d7-0165-472b-b966-105912d13db8}");

        /// <summary>
        /// Managed engine (debug) id string. i.e: "Debug Managed Code".
        /// </summary>
        internal static readonly Guid guidManagedEngine = new Guid("{449ec4cc-30d2-4032-9256-ee18eb41b62b}");

        /// <summary>
        /// Trace Logging project type.
        /// </summary>
        internal static readonly Guid guidTraceLogProject = new Guid("{bd6e9661-02e0-4060-b02f-bb1b9c6d61a0}");

        /// <summary>
        /// Interop engine (debug) id.
        /// </summary>
        internal static readonly Guid guidInteropEngine = new Guid("{92ef0900-2251-11d2-b72e-0000f87572ef}");

        /// <summary>
        /// Native engine (debug) id.
        /// </summary>
        internal static readonly Guid guidNativeEngine = new Guid("{3b476d35-a401-11d2-aad4-00c04f990171}");

        /// <summary>
        /// Office application guid
        /// </summary>
        internal static readonly Guid guidOffice = new Guid("{BAA0C2D2-18E2-41B9-852F-F413020CAA33}");

        /// <summary>
        /// The GUID of IVsShell service, to query for VSSPROPID.VSSPROPID_IsInAutomationFunction property.
        /// </summary>
        internal static readonly Guid guidIVsShell = new Guid("FD9DC8E3-2FFC-446D-8C50-99CA4A3D2D1C");

        /// <summary>
        /// GUID identifier for CPP projects.
        /// </summary>
        internal static readonly Guid guidCppProjectType = new Guid("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}");

        internal static readonly Guid guidAppidUsesIsolatedCLR = new Guid("{074a44d3-1d9d-406c-9f91-c2a4982b1974}");

        /// <summary>
        /// Identifying guid for the Intellitrace debugging engine.
        /// </summary>
        internal static readonly Guid guidIsInHistoricalDebuggingMode = new Guid("{D1B1E38F-1A7E-4236-AF55-6FA8F5FA76E6}");
    }
}
