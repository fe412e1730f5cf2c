/*
 * Turns a LINQ query in the debugged source into debugger expression text that, when evaluated,
 * returns a FlowGraph for that query. BuildInvocationToGeneratePE starts a background Roslyn
 * pipeline and caches its task per graph node. That pipeline swaps the query for its
 * graph-building replacement, rewrites it so it can run outside its class, and extracts it into a
 * static method. GetOrBuildGraphInjector then waits on that task, resolves generic and tuple
 * names, wraps the call as a Func text and evaluates it with the debugger's expression evaluator.
 * It then reads generic parameters from the PE file at a fixed path with Cecil, weaves that file
 * and emits the inspection call text. Both caches are keyed by syntax node, so
 * BuildInvocationToGeneratePE must run for a node before GetOrBuildGraphInjector, and ClearCache
 * resets both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using DebuggerShared.Roslyn;
using DebuggerShared.Roslyn.SyntaxRewriters;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.FluentAnalysis;
using Fclp.Internals.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Mono.Cecil;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using ReflectionMagic;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis {
  /// <summary>
  /// Exported as one shared MEF instance, so both caches and the per-build fields below are common
  /// to every caller.
  /// </summary>
  [ Export, PartCreationPolicy(CreationPolicy.Shared) ]
  internal class FluentAnalysisGraphInjector {
    /// <summary>
    /// Any exception during construction is logged without showing UI and swallowed, so MEF
    /// composition of this part does not fail.
    /// </summary>
    [ImportingConstructor]
    public FluentAnalysisGraphInjector(IRoslynServices roslynServices, GraphBuilderModuleWeaver graphWeaver) {
      try {
      _weaver = graphWeaver;
      _roslynServices = roslynServices;
  
      // Final results per graph node, error results included; entries stay until ClearCache.
      _invocationsToCreateLinqGraphCache = new Dictionary<InvocationExpressionSyntax, FluentInjectionResult>();
      // Pending or finished extraction tasks per graph node, filled by BuildInvocationToGeneratePE
      // and read by BuildGraphInternal.
      _invocationsToCreatePECache = new Dictionary<InvocationExpressionSyntax, Task<ExtractedQueryMethod>>();
      }
      catch (Exception e) {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
      }
    }

    /// <summary>
    /// Suffix appended to parameter names of the extracted method; the generated this parameter,
    /// this_SolvaVex, already ends with it and is not suffixed again.
    /// </summary>
    private const string SolvaVexFieldName = "_SolvaVex";
    /// <summary>
    /// Single fixed PE path, read with Cecil after evaluation and handed to the weaver, so every
    /// build uses the same file.
    /// </summary>
    private static readonly string PEPath = Path.Combine(SolvaVex.Infrastructure.Common.Consts.TempPEFolder, "SolvaVex.PE.dll");
    /// <summary>
    /// LCID of English (United States), compared with the IDE locale in EvaluateExpression.
    /// </summary>
    private const string English = "1033";
    private readonly IRoslynServices _roslynServices;
    private readonly GraphBuilderModuleWeaver _weaver;
    private readonly Dictionary<InvocationExpressionSyntax, FluentInjectionResult> _invocationsToCreateLinqGraphCache;
    private readonly Dictionary<InvocationExpressionSyntax, Task<ExtractedQueryMethod>> _invocationsToCreatePECache;
    /// <summary>
    /// Scratch state of the current build: set in BuildGraphInternal (the generic lists in
    /// ExtractGenericTypesFromGeneratedAssembly) and read later in the same call by
    /// ConvertMethodToFuncAsString and BuildGraphExpression.
    /// </summary>
    private bool _hasThis;
    private List<string> _methodGenericTypes;
    private List<string> _typeGenericTypes;
    private List<ParameterSyntax> _methodParameters;
    private List<ArgumentSyntax> _invocationArguments;
    private bool _sourceIsCoditionalAccess;

    /// <summary>
    /// Returns the cached result for the node or builds and caches it; a cached error result is
    /// returned as well, so a failing query is not rebuilt until ClearCache.
    /// </summary>
    public FluentInjectionResult GetOrBuildGraphInjector(InvocationExpressionSyntax buildGraphNode) {
      if (_invocationsToCreateLinqGraphCache.TryGetValue(buildGraphNode, out var cachedResult)) {
        return cachedResult;
      }

      return _invocationsToCreateLinqGraphCache[buildGraphNode] = BuildGraphInternal(buildGraphNode);
    }

    /// <summary>
    /// Starts the extraction task and stores it without waiting; calling again for the same node
    /// replaces the stored task.
    /// </summary>
    public void BuildInvocationToGeneratePE(InvocationExpressionSyntax buildGraphNode, SyntaxNode originalLinqQuery, InvocationExpressionSyntax originalInvocation) => _invocationsToCreatePECache[buildGraphNode] = GetInvocationQueryToEvaluate(originalLinqQuery, buildGraphNode, originalInvocation);

    /// <summary>
    /// Blocks on the extraction task through Result, so an exception thrown inside the task
    /// surfaces here wrapped in an AggregateException.
    /// </summary>
    private FluentInjectionResult BuildGraphInternal(InvocationExpressionSyntax buildGraphNode) {
      if (_invocationsToCreateLinqGraphCache.TryGetValue(buildGraphNode, out var cachedGraph)) return cachedGraph;

      // Throws KeyNotFoundException if BuildInvocationToGeneratePE was not called for this node
      // first.
      var extractedQuery = _invocationsToCreatePECache[buildGraphNode].Result;
      // Type parameters are replaced by the concrete types the debugger reports, then tuple
      // element names and parameter references are rewritten; each step updates extractedQuery's
      // tree and compilation for the next one.
      SyntaxNode genericMethod = NormalizeGenericParameters(extractedQuery);
      SyntaxNode nonGenericMethod = NoramlizeValueTupleNames(extractedQuery, genericMethod);
      // The extracted method's own parameters and the call-site arguments that feed them;
      // BuildGraphExpression passes the arguments in this order.
      _methodParameters = ((MethodDeclarationSyntax)nonGenericMethod).ParameterList.Parameters.ToList();
      _invocationArguments = extractedQuery.ExtractResults.Invocation.ArgumentList.Arguments.ToList();
      _sourceIsCoditionalAccess = extractedQuery.SourceIsCoditionalAccess;
      // Decided by a text search of the body, not by the parameter list, which gets this_SolvaVex
      // from MakeStaticSyntaxRewriter.
      _hasThis = HasThis(nonGenericMethod);
      // Text of the first invocation in the method with method-parameter references suffixed; it
      // becomes the Func body.
      var invocationWithTrailingParameterUnscores = GetInvocationWithTrailingUnderscoreParameters(extractedQuery.Compilation, nonGenericMethod);
      var methodAsFunc = ConvertMethodToFuncAsString(invocationWithTrailingParameterUnscores, extractedQuery.SemanticModel);

      // A non-null exception is cached as the result and the PE steps below are skipped.
      var exception = EvaluateExpression(invocationWithTrailingParameterUnscores, methodAsFunc);
      if (exception != null) {
        var errorResult = new FluentInjectionResult(exception);
        _invocationsToCreateLinqGraphCache[buildGraphNode] = errorResult;
        return errorResult;
      }
      // These steps read the PE file at PEPath and run only after evaluation succeeded.
      ExtractGenericTypesFromGeneratedAssembly();
      // The weaver returns the path of the woven assembly, which is embedded in the generated
      // expression.
      var weavedAssembly = _weaver.Weave(PEPath, true);
      AccessControlUtils.SetFileAccessToEveryone(weavedAssembly);
      var graphInjector = new FluentInjectionResult(
        BuildGraphExpression(weavedAssembly),
        null);
      _invocationsToCreateLinqGraphCache[buildGraphNode] = graphInjector;
      return graphInjector;
    }

    /// <summary>
    /// Expects exactly one type named &lt;&gt;x holding exactly one method named &lt;&gt;m0; Single
    /// throws otherwise. Each generic parameter name becomes typeof text for BuildGraphExpression,
    /// e.g. a parameter T gives "typeof(T)".
    /// </summary>
    private void ExtractGenericTypesFromGeneratedAssembly() {
      using (var asmDef = AssemblyDefinition.ReadAssembly(PEPath)) {
        var asmWriterClass = asmDef.MainModule.Types.Single(t => t.Name == "<>x");
        var method = asmWriterClass.Methods.Single(m => m.Name == "<>m0");
        _typeGenericTypes = new List<string>(asmWriterClass.GenericParameters?.Select(param => $"typeof({param.Name})"));
        _methodGenericTypes = new List<string>(method.GenericParameters?.Select(param => $"typeof({param.Name})"));
      }
    }


    /// <summary>
    /// Runs on a thread-pool thread. Each stage rewrites one node, replaces it in the current tree
    /// by ref and updates the compilation; the next stage builds its semantic model from that new
    /// tree, so the stage order and the ref updates must be kept.
    /// </summary>
    Task<ExtractedQueryMethod> GetInvocationQueryToEvaluate(SyntaxNode originalLinqQuery, SyntaxNode buildGraphNode, InvocationExpressionSyntax originalInvocation) {
      return Task.Run(() => {
        var sourceIsCoditionalAccess = false;
        var tree = originalLinqQuery.SyntaxTree;
        // The probe assembly is added as a reference so the rewritten code can bind to its types.
        var assemblyPath = System.IO.Path.Combine(Consts.GetAssemblyPathByType(GetType()), ProbeInjector.DebuggerProbeDllName);
        var compilation = _roslynServices.GetSemanticModel(tree).Compilation.AddReferences(MetadataReference.CreateFromFile(assemblyPath));
        SyntaxNode currectNode = buildGraphNode;
        // When the original call is the tail of a ?. chain, the WrapSource argument is replaced by
        // the receiver text joined to the front of the chain, dropping the ?.; e.g. for
        // a?.Select(f).Where(g) the call's expression is .Select(f).Where, so the source becomes
        // a.Select(f).
        if (originalInvocation.Parent is ConditionalAccessExpressionSyntax conditionalAccess) {
          // First throws if the graph node has no call written exactly as
          // GALTEZA.EnumerableWrapperExtensions.WrapSource.
          var queryArgument = buildGraphNode.DescendantNodes().OfType<InvocationExpressionSyntax>().First(n => n.Expression.ToString() == "GALTEZA.EnumerableWrapperExtensions.WrapSource").ArgumentList.Arguments.First();
          string replacedText;
          switch (originalInvocation.Expression) {
            case MemberAccessExpressionSyntax memberAccess:
              replacedText = memberAccess.Expression.ToString();
              break;
            case IdentifierNameSyntax identifier:
              replacedText = identifier.ToString();
              break;
            default:
              replacedText = originalInvocation.Expression.ToString();
              break;
          }
          ExpressionSyntax replacingText = SyntaxFactory.ParseExpression(conditionalAccess.Expression + replacedText);
          currectNode = buildGraphNode.ReplaceNode(queryArgument, SyntaxFactory.Argument(replacingText));
          sourceIsCoditionalAccess = true;
        }
        else {
          sourceIsCoditionalAccess = false;
        }
        // The original query is swapped for the graph-building node in a new tree.
        var queryTree = tree.ReplaceNode(originalLinqQuery, ref currectNode).UpdateCompilation(tree, ref compilation, false);
        var executingAssemblyRemoved = new GetExecutingAssemblyRewriter().Visit(currectNode);
        var executingAssemblyRemovedTree = queryTree.ReplaceNode(currectNode, ref executingAssemblyRemoved).UpdateCompilation(queryTree, ref compilation, false);
        // Member reads on anonymous-type values become reflection calls; the semantic model must
        // come from the tree that holds executingAssemblyRemoved.
        var anonymousConvertedToGenerics = new AddReflectionAccessToAnonymousType(compilation.GetSemanticModel(executingAssemblyRemovedTree)).Visit(executingAssemblyRemoved);
        var anonymousTree = executingAssemblyRemovedTree.ReplaceNode(executingAssemblyRemoved, ref anonymousConvertedToGenerics).UpdateCompilation(executingAssemblyRemovedTree, ref compilation, false);
        // The rewritten expression is pulled into a method, which is inserted at the start of its
        // class so the later rewriters can bind it.
        var methodExtraction = _roslynServices.ExtractMethod(anonymousConvertedToGenerics);
        SyntaxNode methodToInject = methodExtraction.MethodDeclarationNode;
        var injectedTree = anonymousConvertedToGenerics.InsertAtBeginningOfClass(ref methodToInject).UpdateCompilation(anonymousTree, ref compilation, false);
        // Instance-member uses are routed through an added this_SolvaVex parameter and the method
        // is made static.
        var staticModifier = new MakeStaticSyntaxRewriter(compilation.GetSemanticModel(injectedTree)).Visit(methodToInject);
        var staticTree = injectedTree.ReplaceNode(methodToInject, ref staticModifier).UpdateCompilation(injectedTree, ref compilation, false);
        var usingConverted = new StaticUsingRewriter(compilation.GetSemanticModel(staticTree)).Visit(staticModifier);
        var usingConvertedTree = staticTree.ReplaceNode(staticModifier, ref usingConverted).UpdateCompilation(staticTree, ref compilation, false);

        // The flag travels with the result so EvaluateExpression can adjust the text to evaluate.
        return new ExtractedQueryMethod(compilation, usingConvertedTree, usingConverted, methodExtraction) { SourceIsCoditionalAccess = sourceIsCoditionalAccess };
      });
    }

    /// <summary>
    /// Rewrites with a model of the current tree, then updates extractedQuery.Tree and Compilation
    /// in place; an evaluation failure inside the rewriter throws FluentInjectionException.
    /// </summary>
    static SyntaxNode NormalizeGenericParameters(ExtractedQueryMethod extractedQuery) {
      SyntaxNode newLinq = (MethodDeclarationSyntax)new GenericTypeToConcreteTypeRewriter(extractedQuery.Compilation.GetSemanticModel(extractedQuery.Tree)).Visit(extractedQuery.Node);
      extractedQuery.Tree = extractedQuery.Tree.ReplaceNode(extractedQuery.Node, ref newLinq).UpdateCompilation(extractedQuery.Tree, ref extractedQuery.Compilation, false);
      return newLinq;
    }

    /// <summary>
    /// The semantic model comes from the tree updated by NormalizeGenericParameters, which must run
    /// first so nonGenericMethod belongs to that tree.
    /// </summary>
    static SyntaxNode NoramlizeValueTupleNames(ExtractedQueryMethod extractedQuery, SyntaxNode nonGenericMethod) {
      var newLinq = new ChangeValueTupleMemberNameRewriter(extractedQuery.SemanticModel).Visit(nonGenericMethod);
      extractedQuery.Tree = extractedQuery.Tree.ReplaceNode(nonGenericMethod, ref newLinq).UpdateCompilation(extractedQuery.Tree, ref extractedQuery.Compilation, false);
      return newLinq;
    }


    /// <summary>
    /// With the English IDE locale, any evaluator result whose text is not exactly the
    /// internal-error message is logged and returned as a failure carrying that text as
    /// UserMessage. That exact message, and every result under any other locale, yields null, which
    /// BuildGraphInternal treats as success.
    /// </summary>
    private FluentInjectionException EvaluateExpression(string invocation, string funcAsString) {
      // A conditional-access source can leave a dot right after WrapSource(; it is removed from
      // the text before evaluation.
      if (_sourceIsCoditionalAccess) {
        funcAsString = funcAsString.Replace("GALTEZA.EnumerableWrapperExtensions.WrapSource(.", "GALTEZA.EnumerableWrapperExtensions.WrapSource(");
      }
      var result = new VsSDKExpressionEvaluator().EvaluateExpression(funcAsString, true);
      if (result.ToString() != "Internal error in the expression evaluator.") {
        if (VisualStudioServices.Dte.LocaleID.ToString() == English) {
          var ex = new FluentInjectionException($"Failed to evaluate: \"{invocation}\" \r\n" +
                                                $" Data Value result is: \"{result}\"")
            { UserMessage = result.ToString() };
          ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Call to LINQ evaluation method failed with: {result}", ex);

          return ex;
        }
      }

      return null;
    }

    /// <summary>
    /// Builds a Func constructor text: one type per kept parameter, FlowGraph last as the return
    /// type, and a lambda whose parameters carry the _SolvaVex suffix. E.g. parameters (A a, C
    /// this_SolvaVex) with _hasThis false give new global::System.Func&lt;A', F&gt;((A' a_SolvaVex)
    /// =&gt; {return body;}), where A' and F are the fully qualified names.
    /// </summary>
    string ConvertMethodToFuncAsString(string funcBody, SemanticModel model) {
      var parameters = new List<string>();
      var parametersWithDefinition = new List<string>();
      foreach (var p in _methodParameters) {

        // Types are resolved with the given model; a symbol that is not a named type, such as an
        // array, goes to GetTypeSyntax.
        var sym = model.GetSymbolInfo(p.Type).Symbol as ITypeSymbol;

        string parameter;
        // Generic types are spelled with their type arguments; non-generic anonymous types cannot
        // be named, so they become object.
        if (sym is INamedTypeSymbol named && (named.IsGenericType || named.IsAnonymousType)) {

          if (named.IsGenericType) {
            parameter = AddReflectionAccessToAnonymousType.GetGenericTypeName(named).ToString();
          }
          else {
            parameter = SyntaxFactory.ParseTypeName("object").ToString();
          }
        }
        else {
          parameter = AddReflectionAccessToAnonymousType.GetTypeSyntax(sym).ToString();
        }

        var paramName = p.Identifier.Text.Trim();
        // The this_SolvaVex parameter is kept only when the body uses it, matching
        // BuildGraphExpression, which appends this only in that case.
        if (paramName != "this_SolvaVex" || _hasThis) {
          parameters.Add(parameter);
          if (!paramName.EndsWith(SolvaVexFieldName))
            paramName += SolvaVexFieldName;
          parametersWithDefinition.Add($"{parameter} {paramName}");
        }
      }

      parameters.Add($"global::{typeof(FlowGraph).FullName}");
      var returnValue = string.Join(", ", parameters);
      var definedParameterList = string.Join(", ", parametersWithDefinition);

      return $"new global::System.Func<{returnValue}>(({definedParameterList}) =>  {{return {funcBody};}})";
    }

    /// <summary>
    /// Produces the text the debugger evaluates: the arguments in call order, then this if needed.
    /// E.g. arguments x and y with _hasThis give new object[] {x, y, this}, and no arguments give
    /// new object[] {this}. The woven path is a verbatim string, so its backslashes need no
    /// escaping; the two Type arrays come from ExtractGenericTypesFromGeneratedAssembly.
    /// </summary>
    private string BuildGraphExpression(string weavedAssemblyPath) {
      var inspectionMethodParameters = $"new object[] {{{string.Join(", ", _invocationArguments.Select(arg => arg.Expression.ToString()))}";
      if (_hasThis)
        inspectionMethodParameters += _invocationArguments.Count > 0 ? $", {SyntaxFactory.ThisExpression()}" : $"{SyntaxFactory.ThisExpression()}";
      inspectionMethodParameters += "}";

      return "((global::DebuggerShared.Visualizer.FluentAnalysis.FlowGraph)global::GALTEZA.Debugger.Probe.Interception.InterceptionHelper." +
             $"CallInspectionQueryMethod(@\"{weavedAssemblyPath}\", " +
             $"{inspectionMethodParameters}, " +
             $"new global::{typeof(Type).FullName}[]{{ {string.Join(", ", _typeGenericTypes)}}}, " +
             $"new global::{typeof(Type).FullName}[]{{ {string.Join(", ", _methodGenericTypes)}}}))";
    }

    /// <summary>
    /// Counts as using this only if the text of some statement contains this_SolvaVex.
    /// </summary>
    private bool HasThis(SyntaxNode method) {
      return ((MethodDeclarationSyntax) method).Body.Statements.Any(s => s.ToString().Contains("this_SolvaVex"));
    }

    /// <summary>
    /// Uses a model of the tree holding methodToInject; DescendantNodes yields the outermost
    /// invocation first, so for a.Select(f).Where(g) the whole Where call is returned.
    /// </summary>
    private string GetInvocationWithTrailingUnderscoreParameters(Compilation compilation, SyntaxNode methodToInject) {
      return new AddTrailUnderscoreToMethodBodyParametersRewriter(compilation.GetSemanticModel(methodToInject.SyntaxTree))
        .Visit(methodToInject).DescendantNodes().OfType<InvocationExpressionSyntax>().First()
        .ToString();
    }

    /// <summary>
    /// After this, BuildInvocationToGeneratePE must run again for a node before
    /// GetOrBuildGraphInjector.
    /// </summary>
    public void ClearCache() {
      _invocationsToCreatePECache.Clear();
      _invocationsToCreateLinqGraphCache.Clear();
    }

    /// <summary>
    /// Carries the extraction result from the background task to BuildGraphInternal. Compilation
    /// and Tree are writable because the normalizers replace them through ref; Node stays the node
    /// from the task's tree.
    /// </summary>
    private class ExtractedQueryMethod {
      public ExtractedQueryMethod(Compilation comp, SyntaxTree syntaxTree, SyntaxNode syntaxNode, ExtractMethodResult extractMethodResult) {
        Compilation = comp;
        Tree = syntaxTree;
        Node = syntaxNode;
        ExtractResults = extractMethodResult;
      }

      internal Compilation Compilation;
      internal SyntaxTree Tree;
      internal readonly  SyntaxNode Node;
      internal readonly ExtractMethodResult ExtractResults;
      internal bool SourceIsCoditionalAccess;
      /// <summary>
      /// Recomputed on each read, so it reflects the latest Tree and Compilation.
      /// </summary>
      public SemanticModel SemanticModel => Compilation.GetSemanticModel(Tree);
    }

    /// <summary>
    /// Only the exact text Assembly.GetExecutingAssembly() is matched; it becomes
    /// typeof(EnclosingClass).Assembly, which names the class's assembly rather than whichever
    /// assembly runs the code. The class name is written without type arguments, and First throws
    /// when no class encloses the call.
    /// </summary>
    internal class GetExecutingAssemblyRewriter : CSharpSyntaxRewriter {
      public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node) {
        if (node.ToString() == "Assembly.GetExecutingAssembly()") {
          return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
            SyntaxFactory.TypeOfExpression(SyntaxFactory.IdentifierName(node.Ancestors().OfType<ClassDeclarationSyntax>().First().Identifier)), SyntaxFactory.IdentifierName("Assembly"));
        }

        return base.VisitInvocationExpression(node);
      }
    }

    /// <summary>
    /// Rewrites reads of anonymous-type members into reflection lookups cast to a nameable type,
    /// because an anonymous type cannot be written in source. Its static helpers also spell Roslyn
    /// types as fully qualified syntax for ConvertMethodToFuncAsString.
    /// </summary>
    internal class AddReflectionAccessToAnonymousType : CSharpSyntaxRewriter {
      private readonly SemanticModel _semanticModel;
      public AddReflectionAccessToAnonymousType(SemanticModel semanticModel)  {
        _semanticModel = semanticModel;
      }

      /// <summary>
      /// Reads the anonymous type's properties through ReflectionMagic dynamic access to the
      /// symbol's Properties member. Anonymous property types recurse, types with type arguments go
      /// to GetGenericTypeName, and others use global:: plus their FullName; the result is an
      /// object name with those types as type arguments.
      /// </summary>
      public static GenericNameSyntax GetAnonymousTypeName(INamedTypeSymbol genricType) {
        var typeToReturn = new SeparatedSyntaxList<TypeSyntax>();
        var propertys = (IEnumerable<dynamic>)genricType.OriginalDefinition.AsDynamic().Properties.RealObject;
        propertys.ForEach( i => {
              var propertyType = i.GetType().GetProperty("Type").GetValue(i);
              var type = propertyType as INamedTypeSymbol;
              if (type != null && type.IsAnonymousType) {
                typeToReturn = typeToReturn.Add(GetAnonymousTypeName(type));
                return;
              }
              if (((IEnumerable<ITypeSymbol>)propertyType.GetType().GetProperty("TypeArguments")?.GetValue(propertyType))?.Any() == true) {
                typeToReturn = typeToReturn.Add(GetGenericTypeName(type));
                return;
              }
              var fullName = "global::" + (string)propertyType.GetType().GetProperty("FullName").GetValue(propertyType);
              typeToReturn = typeToReturn.Add(SyntaxFactory.ParseTypeName(fullName));
            }
          );

        return SyntaxFactory.GenericName(SyntaxFactory.Identifier("object"), SyntaxFactory.TypeArgumentList(typeToReturn));
      }

      /// <summary>
      /// Recurses into type arguments that have their own arguments; e.g. for
      /// List&lt;Dictionary&lt;string, int&gt;&gt; the Dictionary argument recurses, and string and
      /// int go through GetTypeSyntax.
      /// </summary>
      public static GenericNameSyntax GetGenericTypeName(INamedTypeSymbol genricType) {
        var typeToReturn = new SeparatedSyntaxList<TypeSyntax>();
        foreach (var arg in genricType.TypeArguments) {
          if (arg is INamedTypeSymbol namedType && namedType.TypeArguments.Length > 0) {
            typeToReturn = typeToReturn.Add(namedType.IsAnonymousType ? GetAnonymousTypeName(namedType) : GetGenericTypeName(namedType));
          }
          else {
            typeToReturn = typeToReturn.Add(GetTypeSyntax(arg));
          }
        }

        return SyntaxFactory.GenericName(
          SyntaxFactory.Identifier(genricType.GetFullyQualifiedNameWithGlobalPrefix()),
          SyntaxFactory.TypeArgumentList(typeToReturn));
      }

      /// <summary>
      /// Children are rewritten first, but symbols are looked up on the original node, because the
      /// semantic model only knows the original tree.
      /// </summary>
      public override SyntaxNode VisitMemberAccessExpression(MemberAccessExpressionSyntax node) {
        var memberExpression = (MemberAccessExpressionSyntax)base.VisitMemberAccessExpression(node);
        if (memberExpression.Expression == null ||
            memberExpression.Name == null) {
          return memberExpression;
        }

        var accessToPropertySymbol = _semanticModel.GetSymbolInfo(node.Expression).Symbol;
        // Only receivers that are anonymous-type parameters, or symbols whose Type property holds
        // an anonymous type, are rewritten; anything else returns unchanged.
        if (!(accessToPropertySymbol is IParameterSymbol parameterSymbol && parameterSymbol.Type.IsAnonymousType ||
              accessToPropertySymbol?.GetType().GetProperty("Type")?.GetValue(accessToPropertySymbol) is INamedTypeSymbol anonymousType &&
              anonymousType.IsAnonymousType)) {
          return memberExpression;
        }

        var member = _semanticModel.GetSymbolInfo(node.Name).Symbol;
        if (member == null) {
          return memberExpression;
        }

        var memberSymbol = member as IPropertySymbol;
        var returnType = memberSymbol?.Type ?? (member as IFieldSymbol)?.Type;
        if (returnType == null) {
          return memberExpression;
        }
        // The cast type follows the same rule as ConvertMethodToFuncAsString: generic types get
        // their full generic name, anonymous types become object, and the rest go through
        // GetTypeSyntax.
        TypeSyntax parseTypeName;
        switch (returnType as INamedTypeSymbol) {
          case INamedTypeSymbol namedType when namedType.IsGenericType || namedType.IsAnonymousType:
            parseTypeName = namedType.IsGenericType ? GetGenericTypeName(namedType) : SyntaxFactory.ParseTypeName("object");
            break;
          default:
            parseTypeName = GetTypeSyntax(returnType);
            break;
        }

        // Builds ((T)r.GetType().GetProperty("Name").GetValue(r, null)), with r the receiver's
        // text, which appears twice; a leading @ is stripped from the name because reflection uses
        // the bare property name.
        return SyntaxFactory.ParenthesizedExpression(
          SyntaxFactory.CastExpression(
            parseTypeName,
            SyntaxFactory.InvocationExpression(
              SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.InvocationExpression(
                  SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(
                          SyntaxKind.SimpleMemberAccessExpression,
                          SyntaxFactory.IdentifierName(memberExpression.Expression.ToString()),
                          SyntaxFactory.IdentifierName("GetType")
                        )
                      )
                      .WithArgumentList(SyntaxFactory.ArgumentList()),
                    SyntaxFactory.IdentifierName("GetProperty")
                  )
                ).WithArgumentList(
                  SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                    SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression,
                      SyntaxFactory.Literal(node.Name.ToString().StartsWith("@") ? node.Name.ToString().Substring(1) : node.Name.ToString())))))
                ),
                SyntaxFactory.IdentifierName("GetValue")
              )
            ).WithArgumentList(
              SyntaxFactory.ArgumentList(
                SyntaxFactory.SeparatedList<ArgumentSyntax>(
                  new SyntaxNodeOrToken[] {
                    SyntaxFactory.Argument(SyntaxFactory.IdentifierName(memberExpression.Expression.ToString())),
                    SyntaxFactory.Token(SyntaxKind.CommaToken),
                    SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression))
                  }
                )
              ))
          )
        );
      }

      /// <summary>
      /// Arrays are rebuilt from the element type's name, type parameters are parsed as names, and
      /// ValueTuple types use the underlying-type spelling, so tuple element names do not appear in
      /// the result.
      /// </summary>
      public static TypeSyntax GetTypeSyntax(ITypeSymbol type) {
        if (type is IArrayTypeSymbol arrayType) {
          var arrayRankSpecifier = new SyntaxList<ArrayRankSpecifierSyntax>();
          for (int i = 0; i < arrayType.Rank; i++) {
            arrayRankSpecifier = arrayRankSpecifier.Add(SyntaxFactory.ArrayRankSpecifier());
          }

          return SyntaxFactory.ArrayType(
            SyntaxFactory.ParseTypeName(arrayType.ElementType.GetFullyQualifiedNameWithGlobalPrefix()),
           arrayRankSpecifier);
        }
        if (type is ITypeParameterSymbol) {
          return SyntaxFactory.ParseName(type.GetFullyQualifiedNameWithGlobalPrefix());
        }
        if (type is INamedTypeSymbol namedType && namedType.GetFullyQualifiedMetadataName().StartsWith("System.ValueTuple")) {
          return SyntaxFactory.ParseTypeName(namedType.GetValueTupleUnderlyingTypeFullyQualifiedNameWithGlobalPrefix());
        }
        return SyntaxFactory.ParseTypeName(type.GetFullyQualifiedNameWithGlobalPrefix());
      }

      public override SyntaxNode VisitAnonymousObjectMemberDeclarator(AnonymousObjectMemberDeclaratorSyntax node) {
        if (node.NameEquals == null && node.Expression is MemberAccessExpressionSyntax memberAccess) {
          var nameEquals = SyntaxFactory.NameEquals(memberAccess.Name.Identifier.ValueText);
          var newProperty = VisitMemberAccessExpression(memberAccess);
          return node.Update(nameEquals, (ExpressionSyntax)newProperty);
        }

        return base.VisitAnonymousObjectMemberDeclarator(node);
      }
    }

    /// <summary>
    /// Makes the extracted method static and reaches former instance members through an added
    /// this_SolvaVex parameter; the semantic model is of the unmodified tree, so symbols are looked
    /// up on original nodes.
    /// </summary>
    internal class MakeStaticSyntaxRewriter : CSharpSyntaxRewriter {
      private const string ThisFieldName =  "this_SolvaVex";

      private readonly SemanticModel _model;

      public MakeStaticSyntaxRewriter(SemanticModel model) {
        _model = model ?? throw new ArgumentNullException(nameof(model));
      }

      /// <summary>
      /// The class is found from the original node because the rewritten method has no parent. Its
      /// name plus any type parameter list text, e.g. Foo&lt;T&gt;, types the this_SolvaVex
      /// parameter, which is appended after existing parameters and so stays last, as
      /// BuildGraphExpression expects.
      /// </summary>
      public override SyntaxNode VisitMethodDeclaration(MethodDeclarationSyntax node) {
        var method = (MethodDeclarationSyntax)base.VisitMethodDeclaration(node);
        var modifiers = method.Modifiers;
        if (modifiers.All(mod => mod.Kind() != SyntaxKind.StaticKeyword))
          modifiers = modifiers.Add(SyntaxFactory.Token(SyntaxKind.StaticKeyword).WithTrailingTrivia(SyntaxFactory.Whitespace(" ")));
        var @class = node.Ancestors().OfType<ClassDeclarationSyntax>().First();
        var type = @class.Identifier.ValueText;
        var typeParams = @class.TypeParameterList;
        if (typeParams?.Parameters.Any() == true)
          type += @class.TypeParameterList.ToString();
        var first = SyntaxFactory.Parameter(SyntaxFactory.Identifier(" " + ThisFieldName))
          .WithType(SyntaxFactory.ParseTypeName(type));
        if (method.ParameterList?.Parameters.Count > 0)
          first = first.WithLeadingTrivia(SyntaxFactory.SyntaxTrivia(SyntaxKind.WhitespaceTrivia, " "));

        var allParameters = new SeparatedSyntaxList<ParameterSyntax>().Add(first);
        var thisParameterList = SyntaxFactory.ParameterList(allParameters);
        var parameterList = method.ParameterList == null ? thisParameterList : method.ParameterList.AddParameters(first);
        return method.ReplaceNode(method, method.Update(method.AttributeLists, modifiers, method.ReturnType, method.ExplicitInterfaceSpecifier, method.Identifier, method.TypeParameterList, parameterList, method.ConstraintClauses, method.Body, method.ExpressionBody, method.SemicolonToken));
      }

      /// <summary>
      /// Non-static methods, fields, properties and events named alone or as a receiver become
      /// this_SolvaVex.Name; e.g. Count becomes this_SolvaVex.Count, while the Count in x.Count and
      /// a named-argument label stay. Locals, parameters, types and static members are left alone.
      /// </summary>
      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node) {
        var symbol = _model.GetSymbolInfo(node).Symbol;
        if (symbol == null || symbol.IsStatic) {
          return node;
        }
        switch (symbol.Kind) {
          case SymbolKind.Method:
          case SymbolKind.Field:
          case SymbolKind.Property:
          case SymbolKind.Event:
            if (!(node.Parent is NameColonSyntax) && (!(node.Parent is MemberAccessExpressionSyntax ma) || ma.Expression == node)){
              return
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                  SyntaxFactory.IdentifierName(SyntaxFactory.Identifier(ThisFieldName)),
                  SyntaxFactory.IdentifierName(node.Identifier));
            }
            break;
        }

        return node;
      }

      /// <summary>
      /// Only the argument list and the right-hand sides of initializer assignments are visited, so
      /// assigned member names, which belong to the new object, are not prefixed with
      /// this_SolvaVex.
      /// </summary>
      public override SyntaxNode VisitObjectCreationExpression(ObjectCreationExpressionSyntax node) {
        if (node.Initializer?.Expressions == null) {
          return base.VisitObjectCreationExpression(node);
        }

        var newNode = node;
        if (node.ArgumentList != null) {
          newNode = newNode.WithArgumentList((ArgumentListSyntax)VisitArgumentList(node.ArgumentList));
        }

        var assignmentNodes = node.Initializer.Expressions.OfType<AssignmentExpressionSyntax>();
        newNode = newNode.WithInitializer(node.Initializer.ReplaceNodes(assignmentNodes.Select(assignmentNode => assignmentNode.Right), (original, rewritten) => Visit(original)));

        return newNode;
      }

      /// <summary>
      /// Rebuilds each member from its visited expression and copies any explicit name as is, so
      /// the name itself is never rewritten.
      /// </summary>
      public override SyntaxNode VisitAnonymousObjectCreationExpression(AnonymousObjectCreationExpressionSyntax node) {
        SeparatedSyntaxList<AnonymousObjectMemberDeclaratorSyntax> newArgs = new SeparatedSyntaxList<AnonymousObjectMemberDeclaratorSyntax>();
        var args = node.Initializers;
        foreach (var arg in args) {
          if (arg.NameEquals == null) {
            newArgs = newArgs.Add(SyntaxFactory.AnonymousObjectMemberDeclarator((ExpressionSyntax)Visit(arg.Expression)));
          }
          else {
            newArgs = newArgs.Add(SyntaxFactory.AnonymousObjectMemberDeclarator(arg.NameEquals,
              (ExpressionSyntax)Visit(arg.Expression)));
          }
        }
        return node.Update(node.NewKeyword, node.OpenBraceToken, newArgs, node.CloseBraceToken);
      }

      public override SyntaxNode VisitThisExpression(ThisExpressionSyntax node) => SyntaxFactory.IdentifierName(SyntaxFactory.Identifier(ThisFieldName));

      /// <summary>
      /// A bare call to an ordinary instance method, such as Foo(x), becomes this_SolvaVex.Foo(x);
      /// static methods and local functions keep their form.
      /// </summary>
      public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node) {
        if (node.Expression is IdentifierNameSyntax identifier) {
          var symbol = _model.GetSymbolInfo(node).Symbol;
          if (symbol != null && !symbol.IsStatic) {
            if (symbol is IMethodSymbol method && method.MethodKind == MethodKind.Ordinary) {
              var memberAccess = SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.IdentifierName(SyntaxFactory.Identifier(ThisFieldName)),
                SyntaxFactory.IdentifierName(identifier.Identifier));
              return node.ReplaceNode(node, node.Update(memberAccess, node.ArgumentList));
            }
          }
        }
       

        return base.VisitInvocationExpression(node);
      }


      /// <summary>
      /// Only the receiver before ?. is visited; the part after it is kept as written because its
      /// names bind to the receiver's members.
      /// </summary>
      public override SyntaxNode VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node) {
        var replaced = (ExpressionSyntax)Visit(node.Expression);
        return node.Update(replaced, node.OperatorToken, node.WhenNotNull);
      }
    }
    /// <summary>
    /// Appends the _SolvaVex suffix to references to parameters of ordinary methods, matching the
    /// lambda parameter names built in ConvertMethodToFuncAsString; lambda parameters keep their
    /// names, e.g. in Where(x =&gt; x &gt; n) n becomes n_SolvaVex and x stays.
    /// </summary>
    internal class AddTrailUnderscoreToMethodBodyParametersRewriter : CSharpSyntaxRewriter {
      private readonly SemanticModel _model;

      public AddTrailUnderscoreToMethodBodyParametersRewriter(SemanticModel model) {
        _model = model;
      }

      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node) {
        var symbol = _model.GetSymbolInfo(node).Symbol;
        if (symbol != null && symbol.Kind == SymbolKind.Parameter) {
          if (symbol.ContainingSymbol is IMethodSymbol containMethod) {
            if (containMethod.MethodKind == MethodKind.Ordinary) {
              return SyntaxFactory.IdentifierName(node.Identifier + SolvaVexFieldName)
                .WithTrailingTrivia(node.GetTrailingTrivia());
            }
          }
        }

        return base.VisitIdentifierName(node);
      }
    }
    /// <summary>
    /// Tuple element names exist only at compile time, so member access on a ValueTuple is switched
    /// to the name of the first member of the tuple type whose underlying field matches the
    /// accessed one. Ordinary-method parameter references also get the _SolvaVex suffix, as in
    /// AddTrailUnderscoreToMethodBodyParametersRewriter.
    /// </summary>
    internal class ChangeValueTupleMemberNameRewriter : CSharpSyntaxRewriter {
      private readonly SemanticModel _model;

      public ChangeValueTupleMemberNameRewriter(SemanticModel model) {
        _model = model;
      }

      public override SyntaxNode VisitMemberAccessExpression(MemberAccessExpressionSyntax node) {
        if (!(_model.GetTypeInfo(node.Expression).Type is INamedTypeSymbol namedInstanceType) ||
            namedInstanceType.GetFullyQualifiedMetadataName().StartsWith("System.ValueTuple") == false) {
          return base.VisitMemberAccessExpression(node);
        }

        var memberField = _model.GetSymbolInfo(node.Name).Symbol;
        // CorrespondingTupleField is read by reflection from the symbol object.
        var tupleField = (IFieldSymbol) memberField.GetType().GetProperty("CorrespondingTupleField").GetValue(memberField);
        var tupleUnderLyingFieldName = namedInstanceType.GetMembers().Select(member => (IFieldSymbol)member.GetType().GetProperty("CorrespondingTupleField")?.GetValue(member)).FirstOrDefault(field => SymbolEqualityComparer.Comparer.Equals(tupleField, field))?.Name;
        // When no match is found, a warning is logged and the access is left unchanged.
        if (string.IsNullOrEmpty(tupleUnderLyingFieldName)) {
          SolvaVex.Infrastructure.Common.Services.Logger.SolvaVex.Warn("Can't get ValueTuple field name");
          return base.VisitMemberAccessExpression(node);
        }

        return node.Update(node.Expression, node.OperatorToken, SyntaxFactory.IdentifierName(tupleUnderLyingFieldName));
      }

      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node) {
        var symbol = _model.GetSymbolInfo(node).Symbol;
        if (symbol != null && symbol.Kind == SymbolKind.Parameter) {
          if (symbol.ContainingSymbol is IMethodSymbol containMethod) {
            if (containMethod.MethodKind == MethodKind.Ordinary) {
              return SyntaxFactory.IdentifierName(node.Identifier + SolvaVexFieldName)
                .WithTrailingTrivia(node.GetTrailingTrivia());
            }
          }
        }

        return base.VisitIdentifierName(node);
      }
    }

    /// <summary>
    /// Replaces each reference to a type parameter with the concrete type the debugger reports for
    /// it in the current frame; declared type parameter lists are returned untouched.
    /// </summary>
    internal class  GenericTypeToConcreteTypeRewriter : CSharpSyntaxRewriter {
      private readonly VsSDKExpressionEvaluator _evaluator;
      private readonly SemanticModel _semanticModel;
      private readonly Dictionary<string, string> _concreteTypesCache;

      public GenericTypeToConcreteTypeRewriter(SemanticModel semanticModel) {
        _semanticModel = semanticModel;
        _concreteTypesCache = new Dictionary<string, string>();
        _evaluator = new VsSDKExpressionEvaluator();
      }

      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node) {
        var symbol = _semanticModel.GetSymbolInfo(node).Symbol as ITypeParameterSymbol;
        if (symbol == null) {
          return base.VisitIdentifierName(node);
        }
        var actualTypeName = GetInstanciatedType(symbol.Name);
        return node.ReplaceNode(node, node.Update(SyntaxFactory.Identifier(actualTypeName)));
      }

      public override SyntaxNode VisitTypeParameterList(TypeParameterListSyntax node) => node;

      /// <summary>
      /// Each name is evaluated at most once per rewriter by asking the debugger for default(Name)
      /// with the nse (no side effects) format specifier and reading ConcreteTypeReference. Only
      /// non-empty results are cached; an empty one throws FluentInjectionException carrying the
      /// command and the evaluator's output.
      /// </summary>
      private string GetInstanciatedType(string genericTypeArgumentName) {
        string concreteType;
        string command = null;
        IDataValue output = null;
        if (!_concreteTypesCache.TryGetValue(genericTypeArgumentName, out concreteType)) {
          command = $"default({genericTypeArgumentName}), nse";
          output = EvaluateWithErrorHandling(command);
          concreteType = output.ConcreteTypeReference;
          if (!string.IsNullOrEmpty(concreteType)) {
            _concreteTypesCache.Add(genericTypeArgumentName, $"global::{concreteType}");          
          }
        }

        if (string.IsNullOrEmpty(concreteType)) {
          throw new FluentInjectionException($"Failed to get concrete type. Type name is: \"{genericTypeArgumentName}\". " +
                                          $"Result of \" {command} \" is {output}");

        }

        return concreteType;
      }

      /// <summary>
      /// Evaluation exceptions are logged without UI and rethrown wrapped in
      /// FluentInjectionException, which aborts the whole rewrite.
      /// </summary>
      private IDataValue EvaluateWithErrorHandling(string expression) {
        try {
          return _evaluator.EvaluateExpression(expression, true); 
        }
        catch (Exception e) {
          var message = $"Failed to evaluate: \"{expression}\"";
          var exception = new FluentInjectionException(message, e);
          ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(message, new FluentInjectionException(message, e));
          throw exception;
        }
      }
    }
  }
}
