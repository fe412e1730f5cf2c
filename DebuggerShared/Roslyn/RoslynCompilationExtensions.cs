/*
 * Adds helpers that look up type symbols and widen which metadata members a compilation imports.
 */
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared.Roslyn
{
    public static class RoslynCompilationExtensions
    {
        public static ITypeSymbol GetTypeSymbol<T>(this Compilation compilation) { return compilation.GetTypeByMetadataName(typeof(T).FullName); }

        public static Compilation WithImportPrivateMembers(this Compilation compilation)
        {
            var options = compilation.Options;
            // The method isn't public, so it is found through reflection and invoked on the
            // current options.
            var methodInfo = typeof(CSharpCompilationOptions).GetMethod("WithMetadataImportOptions", BindingFlags.Instance | BindingFlags.NonPublic);
            return compilation.WithOptions((CSharpCompilationOptions)methodInfo.Invoke(options, new object[] { (byte)2 /*MetadataImportOptions.All*/ }));
        }
    }
}
