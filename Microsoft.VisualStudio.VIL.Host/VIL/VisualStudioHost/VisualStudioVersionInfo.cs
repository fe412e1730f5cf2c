namespace Microsoft.VisualStudio.VIL.Host
{
    /// <summary>
    /// The version of the Visual Studio this build of the interpreter's host belongs to (Visual
    /// Studio 2017): its own assemblies, such as the debugger visualizers and the function
    /// evaluation runtime, carry this assembly version.
    /// </summary>
    internal static class VisualStudioVersionInfo
    {
        internal const string VSAssemblyVersion = "15.0.0.0";
    }
}
