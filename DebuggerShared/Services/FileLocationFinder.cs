/*
 * Finds the source location of a property from its full display name. When PreVS14 is set,
 * LegacyLocationFinder yields a file, which is parsed into a syntax tree and wrapped in a one-tree
 * compilation. That tree is searched for the first property declaration whose symbol's original
 * definition displays as the given name, and the start of its setter is returned. Otherwise
 * SymbolFinder resolves the member symbol and its first declared location is converted. Every path
 * returns null as soon as a step finds nothing.
 */
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis.CSharp;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Services {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FileLocationFinder {
        /// <summary>
        /// Both fields are set once by the constructor; _roslyn is used only on the PreVS14 path
        /// and _symbolFinder only on the other.
        /// </summary>
        private readonly IRoslynServices _roslyn;
        private readonly SymbolFinder _symbolFinder;

        [ImportingConstructor]
        public FileLocationFinder(IRoslynServices roslyn, SymbolFinder symbolFinder) {
            try {
                _roslyn = roslyn;
                _symbolFinder = symbolFinder;
            }
            catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private FileLocation LocateFileBreakpoint(FileBreakpointLocation fbl) {
            return new FileLocation(new DebuggerPosition(fbl.FileLine, fbl.FileColumn), fbl.File);
        }

        /// <summary>
        /// The two paths point at different places: the legacy path lands on the setter, the other
        /// on the symbol's first declared location.
        /// </summary>
        public FileLocation FindPropertyLocation(string propertyFullName) {
            string fileName;
            uint sourceLine;
            if (VisualStudioServices.PreVS14) {
                if (LegacyLocationFinder.TryGetSourceLocation(propertyFullName, out fileName, out sourceLine)) {
                    var propertyCodeAst = _roslyn.ParseCodeFromFile(fileName);
                    return GetMethodOrSetterLocation(propertyCodeAst, propertyFullName);
                }
                return null;
            }
            var sym = _symbolFinder.FindMemberSymbolByFullName(propertyFullName);
            if (sym == null) {
                return null;
            }
            
            // A partial or multi-part member can have several locations; only the first is used.
            var loc = sym.Locations.FirstOrDefault();

            if (loc == null) {
                return null;
            }
            return loc.ToFileLocation();
        }

        public static FileLocation GetMethodOrSetterLocation(Microsoft.CodeAnalysis.SyntaxTree ast, string memberFullyQualifiedName) {
            // A compilation holding only this tree and no references is enough for
            // GetDeclaredSymbol to name the declarations in it.
            var compilation =
                Microsoft.CodeAnalysis.CSharp.CSharpCompilation.Create("My Compilation",
                                                                       new[] {ast});
            var semanticModel = compilation.GetSemanticModel(ast);
            var position = FindPropPosition(memberFullyQualifiedName, semanticModel);

            if (position.HasValue) {
                return new FileLocation(position.Value, ast.FilePath);
            }
            return null;
        }

        private static DebuggerPosition? FindPropPosition(string propertyName, Microsoft.CodeAnalysis.SemanticModel semanticModel) {
            Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax foundMember = FindPropertyByName(propertyName, semanticModel);
            if (foundMember != null) {
                var setter = foundMember.GetSetter();
                // The setter's body is used when it has one, so the position is its opening brace;
                // an auto-property accessor such as set; has no body, so the accessor node's own
                // start is used.
                var setterStartPosition = (setter.Body ?? (Microsoft.CodeAnalysis.SyntaxNode)setter).GetStartLocation();
                return new DebuggerPosition(setterStartPosition.Line, setterStartPosition.Column);
            }
            return null;
        }

        private static Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax FindPropertyByName(string propertyName, Microsoft.CodeAnalysis.SemanticModel semanticModel) {
            return (from propertyDeclaration in semanticModel.SyntaxTree.GetRoot().DescendantNodes().OfType<Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax>()
                    select new {
                        propertyDeclaration,
                        symbol = semanticModel.GetDeclaredSymbol(propertyDeclaration)
                    }
                    into item
                    where item.symbol.OriginalDefinition.ToDisplayString().Equals(propertyName)
                    select item.propertyDeclaration)
                .FirstOrDefault();
        }

        /// <summary>
        /// Only the last dot-separated segment loses a set_ prefix: App.Person.set_Name becomes
        /// App.Person.Name, while App.set_X.Name is left as it is.
        /// </summary>
        private static void ParseMemberName(string debuggerBreakpointFuncName, out string fullyQualifiedName) {
            var nameSpalited = debuggerBreakpointFuncName.Split('.');
            var lastIndex = nameSpalited.Length - 1;
            if (nameSpalited[lastIndex].StartsWith("set_")) {
                nameSpalited[lastIndex] = nameSpalited[lastIndex].Remove(0, 4);
            }
            fullyQualifiedName = string.Join(".", nameSpalited);
        }
    }
}
