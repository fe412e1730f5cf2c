/*
 * Extracts a syntax node or a text span into a new method by driving Roslyn's internal C#
 * extract-method service, reached through reflection and ReflectionMagic's dynamic wrapper. Both
 * public overloads share one path. It starts loading the service lazily on a background task while
 * it fetches the document, then waits for the load and runs the extraction. In cloud-debugger mode
 * the extraction is a manual step-by-step pipeline instead. The result is the new call site and
 * the new method declaration.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.Services;
using ReflectionMagic;

namespace SolvaVex.Infrastructure.Common
{
    public class ExtractMethodService
    {
        private readonly IRoslynServices _roslynService;
        /// <summary>
        /// Set by the background task in GetExtractMethod and reused by later calls. It is dynamic
        /// so that non-public members of the internal service can be invoked on it.
        /// </summary>
        private dynamic _extractService;

        public ExtractMethodService(IRoslynServices roslynService)
        {
            _roslynService = roslynService;
        }

        /// <summary>
        /// The main method of the service. It extracts a node to a new method _if it's posible_.
        /// </summary>
        public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract)
        {
            return CallVisualStudioExtractMethod(nodeToExtract, nodeToExtract.Span);
        }

        public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract, TextSpan span)
        {
            return CallVisualStudioExtractMethod(nodeToExtract, span);
        }

        private ExtractMethodResult CallVisualStudioExtractMethod(SyntaxNode nodeToExtract, TextSpan span)
        {
            // The lookup starts only when no service is cached yet, and it overlaps with the
            // document fetch below. When the service is already cached this stays null.
            Task<object> getExtractMethodTask = null;
            if (_extractService == null)
            {
                getExtractMethodTask = GetExtractMethod();
            }
            var document = _roslynService.GetDocument(nodeToExtract.SyntaxTree.FilePath);
            // Swaps in the root of the node's own tree so the span is resolved against that tree's
            // text rather than whatever the workspace holds for the file path.
            document = document.WithSyntaxRoot(nodeToExtract.SyntaxTree.GetRoot());
            // Must finish before extraction reads _extractService. A failed lookup surfaces here
            // as an AggregateException.
            getExtractMethodTask?.Wait();

            dynamic extractMethodTask = ExtractMethodInternal(document, span, _roslynService.Workspace.Options, CancellationToken.None);
            var invocationToken = (SyntaxToken) extractMethodTask.InvocationNameToken;
            // Assumes the grandparent of the name token is the call expression (token, then name,
            // then invocation). Any other shape makes this cast throw.
            var invocationExpressionNode = (Microsoft.CodeAnalysis.CSharp.Syntax.InvocationExpressionSyntax) invocationToken.Parent.Parent;
            var methodDeclaraionNode = (Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax) extractMethodTask.MethodDeclarationNode;

            return new ExtractMethodResult(invocationExpressionNode, methodDeclaraionNode);
        }

        private object ExtractMethodInternal(Document document, TextSpan span, Microsoft.CodeAnalysis.Options.OptionSet workspaceOptions, CancellationToken cancellationToken)
        {
            if (Consts.SolvaVexDebuggerMode == SolvaVexDebuggerMode.CloudDebugger)
            {
                return ExtractMethodForCloudDebugger(document, span, workspaceOptions, cancellationToken);
            }
            // Blocks on Result until the asynchronous extraction completes.
            return _extractService.ExtractMethodAsync(document, span, _roslynService.Workspace.Options, CancellationToken.None).Result;
        }

        private Task<object> GetExtractMethod()
        {
            return Task.Run(() =>
            {
                // First throws if no loaded assembly's name contains this text. If the type is
                // absent, GetType returns null and CreateInstance then throws.
                var type = AppDomain.CurrentDomain.GetAssemblies().First(
                    (a) => a.FullName.Contains("Microsoft.CodeAnalysis.CSharp.Features"))
                    .GetType(
                        "Microsoft.CodeAnalysis.CSharp.ExtractMethod.CSharpExtractMethodService");
                _extractService = Activator.CreateInstance(type).AsDynamic();

                return (object) _extractService;
            });
        }



        /// <summary>
        /// Builds a SemanticDocument by hand, asks a selection validator for a valid selection, and
        /// hands that selection to a method extractor. An invalid selection context ends the
        /// process with InvalidOperationException.
        /// </summary>
        private object ExtractMethodForCloudDebugger(Document document, TextSpan span, Microsoft.CodeAnalysis.Options.OptionSet options, CancellationToken cancellationToken)
        {
            var semanticDocumentType = AppDomain.CurrentDomain.GetAssemblies().First(
                (a) => a.FullName.Contains("Microsoft.CodeAnalysis.Workspaces"))
                .GetType(
                    "Microsoft.CodeAnalysis.SemanticDocument");
            SourceText text = document.GetTextAsync(cancellationToken).Result;
            SyntaxNode root = document.GetSyntaxRootAsync(cancellationToken).Result;
            var semanticModel = _roslynService.GetSemanticModel(root.SyntaxTree);
            // Invokes the first non-public instance constructor found. The argument order must
            // match that constructor's parameters.
            object semanticDocument = semanticDocumentType.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod).First()
                .Invoke(new object[] { document, text, root.SyntaxTree, root, semanticModel });
            dynamic selectionValidator = _extractService.CreateSelectionValidator(semanticDocument, span, options);
            dynamic selectionResult = selectionValidator.GetValidSelectionAsync(cancellationToken).Result;

            if (!selectionResult.ContainsValidContext) 
                throw new InvalidOperationException("Failed to extract method");

            cancellationToken.ThrowIfCancellationRequested();
            dynamic methodExtractor = _extractService.CreateMethodExtractor(selectionResult);
            return methodExtractor.ExtractMethodAsync(cancellationToken).Result;
        }
    }
}
