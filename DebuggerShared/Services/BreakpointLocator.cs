/*
 * Turns a debugger breakpoint location into a file position, and is exported to MEF as one shared
 * instance. LocateBreakpoint dispatches on the location's runtime type. File breakpoints are
 * copied straight across. Function breakpoints have their name normalised by ParseMemberName and
 * are resolved by the injected finder. FindPropPosition and FindPropertyByName are static helpers
 * that map a property name to the start of its setter within a semantic model.
 */
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BreakpointLocator
    {
        readonly IRoslynServices _roslyn;
        readonly FileLocationFinder _fileLocationFinder;
        [ImportingConstructor]
        public BreakpointLocator(IRoslynServices roslyn, FileLocationFinder fileLocationFinder)
        {
            try
            {
                _fileLocationFinder = fileLocationFinder;
                _roslyn = roslyn;
            }
            catch (Exception ex)
            {
                ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        [CanBeNull]
        public FileLocation LocateBreakpoint([NotNull] BreakpointLocation location)
        {
            // Any location type other than the two handled cases yields null, so callers must
            // accept a null result.
            return new SwitchOnType<BreakpointLocation, FileLocation>(location)
                           .Case<FileBreakpointLocation>(LocateFileBreakpoint)
                           .Case<FunctionBreakpointLocation>(LocateFunctionBreakpoint)
                           .Default(_ => (FileLocation)null);
        }

        [CanBeNull]
        FileLocation LocateFunctionBreakpoint(FunctionBreakpointLocation fbl)
        {
            string fullyQualifiedMemberName;
            // For example, "Ns.Cls.set_Count" becomes "Ns.Cls.Count", so the finder receives a
            // property name rather than an accessor name.
            ParseMemberName(fbl.FunctionName, out fullyQualifiedMemberName);
            return _fileLocationFinder.FindPropertyLocation(fullyQualifiedMemberName);

        }
        public static DebuggerPosition? FindPropPosition(string propertyName, SemanticModel semanticModel)
        {
            var prop = FindPropertyByName(propertyName, semanticModel);
            if (prop == null)
                return null;

            var setter = prop.GetSetter();
            // An accessor with no block body, such as an auto-property setter, falls back to the
            // start of the accessor node itself.
            var node = setter.Body ?? (SyntaxNode)setter;

            var location = node.GetStartLocation();
            return new DebuggerPosition(location.Line, location.Column);
        }

        public static PropertyDeclarationSyntax FindPropertyByName(string propertyName
            , SemanticModel semanticModel)
        {
            // Scans every property declaration in the tree and compares the display string of each
            // declared symbol's original definition to the name exactly. The first match wins, and
            // null means there was no match.
            return semanticModel.SyntaxTree
                .GetRoot()
                .DescendantNodes()
                .OfType<PropertyDeclarationSyntax>()
                .Select(propertyDeclaration => new {propertyDeclaration, symbol = semanticModel.GetDeclaredSymbol(propertyDeclaration) })
                .Where(a => a.symbol.OriginalDefinition.ToDisplayString().Equals(propertyName))
                .Select(a => a.propertyDeclaration)
                .FirstOrDefault();
        }


        public static void ParseMemberName(string debuggerBreakpointFuncName, out string fullyQualifiedName)
        {
            var nameParts = debuggerBreakpointFuncName.Split('.');
            var lastInd = nameParts.Length - 1;
            // Only the last segment is checked, and only a "set_" prefix is stripped. A name with
            // no dots is treated as a single segment.
            if (nameParts[lastInd].StartsWith("set_"))
                nameParts[lastInd] = nameParts[lastInd].Remove(0, 4);

            fullyQualifiedName = string.Join(".", nameParts);
        }

        FileLocation LocateFileBreakpoint(FileBreakpointLocation fbl)
        {
            // The line and column are taken over unchanged, with no source lookup.
            return new FileLocation(new DebuggerPosition(fbl.FileLine, fbl.FileColumn), fbl.File);
        }

    }
}
