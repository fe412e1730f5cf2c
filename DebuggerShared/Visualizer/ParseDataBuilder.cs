/*
 * Produces `DebuggerBreakParseData` for a break: the Roslyn syntax tree, the semantic model and
 * the source positions for the file where the debugger stopped. `GetUpdatedParseData(breakState)`
 * checks that the file is a supported C# source, then takes the current VS frame and hands off to
 * `TryCreate`. `TryCreate` parses the file, builds the model, maps the frame's start location to a
 * text position, and derives the enclosing code context and the next statement. The two-argument
 * overload reparses the file and keeps the existing parse data only when the parser returns the
 * same tree it holds.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Visualizer.Controller;
using IServiceProvider = System.IServiceProvider;


namespace DebuggerShared.Visualizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParseDataBuilder
    {
        private readonly IRoslynServices _roslyn;
        private readonly RoslynSyntaxUtilsBase _roslynUtils;

        /// <summary>
        /// The language service factory result is cast to its version-specific interface to obtain
        /// the syntax helper used for local-function detection.
        /// </summary>
        [ImportingConstructor]
        internal ParseDataBuilder(IRoslynServices roslyn, ILanguageServiceFactory factory)
        {
            try
            {
                _roslyn = roslyn;
                _roslynUtils = ((ILanguageServiceVersionSpecific)factory.GetOrCreate()).GetOrCreateRoslynSyntaxUtils();
            }
            catch (Exception e)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Any exception is logged and turns into a null result. A null tree or a null semantic
        /// model also yields null without logging.
        /// </summary>
        private DebuggerBreakParseData TryCreate(string codeFileName, Microsoft.VisualStudio.Debugger.Interop.IDebugStackFrame2 vsStackFrame)
        {
            try
            {
                var tree = _roslyn.ParseCodeFromFile(codeFileName);
                if (tree != null)
                {
                    var semanticModel = _roslyn.GetSemanticModel(tree);
                    if (semanticModel != null)
                    {
                        var stackFrameInfo = new global::DebuggerShared.Services.StackFrameDocumentInfo(vsStackFrame);
                        var debuggerLocation = stackFrameInfo.StartLocation;
                        // The context and the next statement use this raw position, while
                        // `DebuggerPostion` stores the value adjusted by
                        // `AugmentPositionOfClosedCurlyBrace`.
                        int debuggerPosition = tree.GetPosition(debuggerLocation);
                        return new DebuggerBreakParseData
                        {
                            SyntaxTree = tree,
                            SemanticModel = semanticModel,
                            ParsedFilePath = codeFileName,
                            DebuggerLocation = debuggerLocation,
                            DebuggerPostion = AugmentPositionOfClosedCurlyBrace(tree.GetPosition(debuggerLocation), tree),
                            DebuggedCodeContext = GetDebuggedCodeContext(tree, debuggerPosition),
                            NextStatementToExecute = SimplifyStatementFinder.GetNodeToVisualize(semanticModel, debuggerPosition)
                        };
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("SolvaVex won't work, can't create parse data!", e);
            }
            return null;
        }

        /// <summary>
        /// Finds the node at a zero-width span at `position`, then walks outward to the nearest
        /// member-like container: an accessor, any method-like declaration, a field declaration or
        /// a local function. When `considerAnonymousCodeContextes` is true, lambdas, query
        /// expressions and anonymous methods also count. It returns null when no ancestor matches.
        /// </summary>
        internal SyntaxNode GetDebuggedCodeContext(SyntaxTree syntaxTree, int position, bool considerAnonymousCodeContextes = true)
        {
            SyntaxNode node = syntaxTree.GetRoot().FindNode(new TextSpan(position, 0), false, false);
            return node.AncestorsAndSelf().FirstOrDefault(n =>
                n is AccessorDeclarationSyntax ||
                n is BaseMethodDeclarationSyntax ||
                n is FieldDeclarationSyntax ||
                _roslynUtils.IsLocalFunctionNode(n) ||
                (considerAnonymousCodeContextes && (
                    n is ParenthesizedLambdaExpressionSyntax ||
                    n is QueryExpressionSyntax ||
                    n is SimpleLambdaExpressionSyntax ||
                    n is AnonymousMethodExpressionSyntax)));
        }

        /// <summary>
        /// Takes the frame from the debugger's internal adapter at call time, not from
        /// `breakState.VsStackFrame`.
        /// </summary>
        public DebuggerBreakParseData GetUpdatedParseData(DebuggerBreakStateData breakState)
        {
            if (!CanCreateParseData(breakState))
            {
                return null;
            }

            var vsStackFrame = VisualStudioServices.DebuggerInternal.CurrentStackFrame;
            if (vsStackFrame == null)
            {
                return null;
            }

            return TryCreate(breakState.CodeFileName, vsStackFrame);
        }

        /// <summary>
        /// Requires a non-empty file name ending in ".cs", checked case-sensitively, and a frame
        /// language listed in `Consts.SupportedVSLanguages`. The first check that fails logs a
        /// warning and returns false.
        /// </summary>
        private static bool CanCreateParseData(DebuggerBreakStateData breakState)
        {
            if (String.IsNullOrEmpty(breakState.CodeFileName))
            {
                Logger.SolvaVex.Warn("Cannot create ParseData because there is no code file being debugged.");
                return false;
            }

            if (!breakState.CodeFileName.EndsWith(".cs"))
            {
                Logger.SolvaVex.Warn("Current code file does not end with .cs but " + Path.GetExtension(breakState.CodeFileName));
                return false;
            }

            if (!breakState.StackFrame.Language.In(Consts.SupportedVSLanguages))
            {
                Logger.SolvaVex.WarnFormat("Cannot create ParseData because current file is in an unsupported language ({0})", breakState.StackFrame.Language);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The file is reparsed on every call. If there is no cached data, or the parser returns a
        /// different tree instance, a full rebuild runs. Otherwise `currentParseData` is returned
        /// unchanged.
        /// </summary>
        public DebuggerBreakParseData GetUpdatedParseData(DebuggerBreakStateData currentBreakState, DebuggerBreakParseData currentParseData)
        {
            if (currentBreakState == null || !CanCreateParseData(currentBreakState))
            {
                return null;
            }

            SyntaxTree syntaxTree = _roslyn.ParseCodeFromFile(currentBreakState.CodeFileName);
            if (syntaxTree == null)
            {
                return null;
            }

            if (currentParseData == null || syntaxTree != currentParseData.SyntaxTree)
            {
                return GetUpdatedParseData(currentBreakState);
            }

            return currentParseData;
        }

        /// <summary>
        /// When the token at the position is a closing brace, the position moves back one
        /// character. For example, 120 on a '}' becomes 119, so later lookups start just before the
        /// brace.
        /// </summary>
        public static int AugmentPositionOfClosedCurlyBrace(int positionInModel, SyntaxTree syntaxTree)
        {
            var token = syntaxTree.GetRoot().FindToken(positionInModel);
            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.CloseBraceToken)
            {
                return positionInModel-1;
            }
            return positionInModel;
        }
    }
}
