/*
 * Reads localized Visual Studio debugger display strings so other code can recognize them in
 * debugger output. Initialize must run first: it stores the Visual Studio major version and the
 * folder holding the debugger DLLs, then fills the public fields from msdbgui.dll string tables
 * through LoadLibrary and LoadString. Version-dependent strings are read lazily from assemblies
 * already loaded in the process by invoking a resource property through reflection, and are empty
 * on versions that predate them. MatchesFormat turns a resource format string into a regular
 * expression for checking a displayed value.
 */
namespace DebuggerShared
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using DebuggerShared.Misc;
    using SolvaVex.Infrastructure.Common.Interop;

    public static class VisualStudioLocalizedStrings
    {
        public static string Managed;
        public static string TransitionManagedToNative;
        public static string TransitionNativeToManaged;
        public static string PreviousFunctionEvaluationTimedOut;
        public static string FunctionEvaluationTimedOut;
        public static string FunctionEvaluationAborted;
        public static string ThrewAnExceptionOfType;

        private static string _debuggerFunctionReturnFormat;
        /// <summary>
        /// Empty below version 12, otherwise read from vsdebugeng.impl.resources.dll; either result
        /// is cached, so the lookup happens once.
        /// </summary>
        public static string DebuggerFunctionReturnFormatVS12 => _debuggerFunctionReturnFormat ??
                (_debuggerFunctionReturnFormat = _vsVersion < 12 ? string.Empty : GetManagedDebuggerStringResource(2548));

        private static string _managedReturnValuePostFix;
        /// <summary>
        /// Empty below version 15; otherwise read from the ShimManagedEE resource class, and a null
        /// result, when that assembly is not loaded, is retried on the next read.
        /// </summary>
        public static string ManagedReturnValuePostFixVS15
            => _managedReturnValuePostFix ??
                (_managedReturnValuePostFix = _vsVersion < 15
                    ? string.Empty
                    : GetShimManagedEEString("ManagedReturnValue_Postfix"));

        private static string _evaluationTimedOut;
        public static string EvaluationTimedOutVS2015AndUp
        {
            get
            {
                // We don't want to load it immediately, as loading the VIL may have side effects...
                // We're currently on the startup thread, so we wish to defer for as long as possible!
                // Instead we do lazy-initialization when reading the value.
                if (_evaluationTimedOut == null)
                {
                    // Empty before version 14; null when the VIL host assembly is not loaded yet,
                    // in which case the next read tries again.
                    _evaluationTimedOut = GetVilLocalizedString("FuncEvalError_Timeout");
                }

                return _evaluationTimedOut;
            }
            set
            {
                // Setting null, as Initialize does, clears the cache so the next read loads the
                // string again.
                _evaluationTimedOut = value;
            }
        }

        public static string DynamicView;
        public static string NonPublicMembers;
        public static string StaticMembers;
        public static string RawView;
        public static string ResultsView;

        private static string GetVilLocalizedString(string localizedStringKey)
        {
            if (_vsVersion < 14)
            {
                // VIL was introduced in VS 2015
                return string.Empty;
            }

            return GetStringFromVSStringTable(localizedStringKey,
                                              "Microsoft.VisualStudio.VIL.Host",
                                              "Microsoft.VisualStudio.VIL.VisualStudioHost.VSHostResources");
        }

        private static string GetShimManagedEEString(string localizedStringKey) =>
            GetStringFromVSStringTable(localizedStringKey, "vsdebugeng.manimpl", "VSDebugEngine.ShimManagedEE.ShimEEResources");

        private static string GetStringFromVSStringTable(string localizedStringKey, string assemblyName, string resourceClassName)
        {
            // Matches when the simple name contains assemblyName and takes the first such
            // assembly; nothing is loaded here.
            var vilAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Contains(assemblyName));
            if (vilAssembly == null)
            {
                // Don't bloat the log with what's frequently not an error
                return null;
            }

            var resourceType = vilAssembly.GetType(resourceClassName);

            // The key is read as a property with no arguments, static or instance, public or not,
            // and cast to string.
            return (string)resourceType.InvokeMember(
                localizedStringKey,
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty,
                null, resourceType, new object[] { });
        }

        private static string GetDebuggerStringResource(uint stringId)
        {
            return GetValue(stringId, "msdbgui.dll");
        }

        private static string GetManagedDebuggerStringResource(uint stringId)
        {
            return GetValue(stringId, "vsdebugeng.impl.resources.dll");
        }

        private static int _vsVersion;
        private static string _dllPath;

        /// <summary>
        /// Must run before any field is read; a second call reloads every field for the new version
        /// and path.
        /// </summary>
        public static void Initialize(int vsVersion, string dllPath)
        {
            _vsVersion = vsVersion;
            _dllPath = dllPath;

            Managed = GetDebuggerStringResource(1009);
            TransitionManagedToNative = GetDebuggerStringResource(1081);
            TransitionNativeToManaged = GetDebuggerStringResource(1088);
            PreviousFunctionEvaluationTimedOut = GetDebuggerStringResource(21055);
            FunctionEvaluationTimedOut = GetDebuggerStringResource(21023);
            FunctionEvaluationAborted = GetDebuggerStringResource(21024);
            ThrewAnExceptionOfType = GetDebuggerStringResource(21009);
            // Goes through the setter to drop any cached value, so the lazy getter reads again for
            // the new version.
            EvaluationTimedOutVS2015AndUp = null;
            DynamicView = GetDebuggerStringResource(21086);
            NonPublicMembers = GetDebuggerStringResource(21038);
            StaticMembers = GetDebuggerStringResource(21012);
            RawView = GetDebuggerStringResource(21040);
            ResultsView = GetDebuggerStringResource(21079);
        }

        private static string GetValue(uint stringId, string dllName)
        {
            var resourceDll = System.IO.Path.Combine(_dllPath, dllName);

            Guard.Assert(System.IO.File.Exists(resourceDll), "Failed to locate resource dll at path: {0}", resourceDll);

            var module = IntPtr.Zero;

            try
            {
                // The DLL is loaded for each lookup and freed in finally, even when LoadString
                // throws.
                module = NativeMethods.LoadLibrary(resourceDll);
                var buffer = new StringBuilder(255);
                NativeMethods.LoadString(module, stringId, buffer, buffer.Capacity + 1);
                return buffer.ToString();
            }
            finally
            {
                if (module != IntPtr.Zero)
                {
                    NativeMethods.FreeLibrary(module);
                }
            }
        }

        public static bool MatchesFormat(this string value, string pattern)
        {
            // Blank input on either side never matches.
            if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(pattern))
            {
                return false;
            }

            for (var i = 0; i < 20; i++)
            {
                // Replaces insertion markers %0!ls! through %19!ls! with .*, so "%1!ls! threw"
                // becomes ".* threw"; the rest of the format is used as a regular expression as it
                // stands.
                pattern = pattern.Replace(string.Format("%{0}!ls!", i), ".*");
            }

            // Newlines are removed from the value first so a multi-line display still matches; the
            // pattern is not anchored, so a match anywhere in the value is enough.
            return Regex.IsMatch(value.Replace(Environment.NewLine, string.Empty), pattern);
        }
    }
}
