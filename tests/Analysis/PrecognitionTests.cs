/*
 * Runs the precognition analyzers against a small compiled C# method, with no debugger and no
 * Visual Studio. Each test instance parses and compiles the sample, and the constructor sets the
 * static VisualizerShared.TypeFinder, which every later test sees. The evaluator and the branching
 * analyzer are created uninitialized, and the tests work only through the values they hand them.
 * The exception tests build an ExceptionPrecognitionAnalyzer on the evaluator and push a
 * statement's values through ValuesArrive, which fires the evaluator's private completion
 * delegate, and then read the analyzer's current analysis. Other tests call static or direct
 * analyzer methods, start the pure-method repository through MEF, and flip shared settings, which
 * they restore in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Package;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// Precognition looks at the statement about to run: once its parts have values, the branching
    /// analyzer greys the branch that won't run and the exception analyzer warns of an exception
    /// the statement is about to throw.
    /// </summary>
    [Collection(nameof(ElviRioSettings))] // ElviRioSettings.Default and its subscribers are shared
    public class PrecognitionTests
    {
        /// <summary>
        /// The semantic model and root of the sample below. They are rebuilt for every test,
        /// because xUnit makes a new instance of the class per test. Node and the tests look nodes
        /// up in them.
        /// </summary>
        private readonly SemanticModel _model;
        private readonly SyntaxNode _root;
        /// <summary>
        /// The evaluator and the branching analyzer are made without their constructors, which reach
        /// the debugger and Visual Studio (not here); the analysis works on the values it is handed.
        /// </summary>
        private readonly PrecognitionExpressionEvaluator _evaluator =
            (PrecognitionExpressionEvaluator)FormatterServices.GetUninitializedObject(typeof(PrecognitionExpressionEvaluator));

        /// <summary>
        /// Builds the sample compilation that every test in this class works on.
        /// </summary>
        public PrecognitionTests()
        {
            // Each statement serves one test: the if/else, the dereference of customer, the array
            // index, the call passing null, and the while loop that is followed by Wait().
            var tree = CSharpSyntaxTree.ParseText(@"
class Customer { public string Name; }
class C
{
    void M(bool ready, Customer customer, int? count, int[] items)
    {
        if (ready)
        {
            Go();
        }
        else
        {
            Wait();
        }
        var length = customer.Name.Length;
        var hasValue = count.HasValue;
        var first = items[0];
        var parsed = Parse(null, 3);
        while (ready)
        {
            Go();
        }
        Wait();
    }
    static int Parse(string text, int count) => count;
    void Go() { }
    void Wait() { }
}");
            // Only the core library is referenced. That is enough for Math, object and the
            // sample's own types.
            var compilation = CSharpCompilation.Create("T", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            _model = compilation.GetSemanticModel(tree);
            _root = tree.GetRoot();
            // StubTypeFinder gets the model and the character offset of "if (ready)", a position
            // inside M. The assignment is static, so it replaces whatever an earlier test set.
            VisualizerShared.TypeFinder = new StubTypeFinder(_model, _root.ToString().IndexOf("if (ready)"));
        }

        /// <summary>
        /// Returns the first descendant of type T whose text matches exactly, and throws if there
        /// is none. For example, Node&lt;IdentifierNameSyntax&gt;("ready") yields the if's
        /// condition: the parameter name is a token, not an IdentifierNameSyntax, and the if comes
        /// before the while.
        /// </summary>
        private T Node<T>(string text) where T : SyntaxNode =>
            _root.DescendantNodes().OfType<T>().First(n => n.ToString() == text);

        /// <summary>
        /// The evaluator hands the statement's values to every analyzer listening, as it does when
        /// the values of the next statement arrive from the debugger.
        /// </summary>
        private void ValuesArrive(SyntaxNode statement, params (SyntaxNode node, IDataValue value)[] values)
        {
            // The result is marked as succeeded, as a completed evaluation would be.
            var result = new StatementVisualizationResult(statement) { Succeeded = true };
            foreach (var v in values)
            {
                // Each (node, value) pair becomes one expression value of the statement, in the
                // order it was given.
                result.ExpressionValues.Add(new ExpressionWithValue(v.node, v.value));
            }
            // Reads the event's private delegate field, which carries the event's name. The field
            // is null until some analyzer subscribes, so the analyzer must be built before this
            // call, or done(...) throws a NullReferenceException.
            var done = (EventHandler<ExpressionEvaluationDoneEventArgs>)typeof(PrecognitionExpressionEvaluator)
                .GetField(nameof(PrecognitionExpressionEvaluator.ExpressionEvaluationDone), BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(_evaluator);
            // Invokes every subscriber at once, with the evaluator as sender, success set to true,
            // and the sample's model.
            done(_evaluator, new ExpressionEvaluationDoneEventArgs(true, _model, result));
        }

        [Fact]
        public void The_else_branch_is_greyed_when_the_condition_is_true_and_the_then_branch_when_false()
        {
            // Only the VS15 subclass is instantiated. It is used through the base type, and its
            // constructor is skipped.
            var analyzer = (BranchingPrecognitionAnalyzer)FormatterServices.GetUninitializedObject(
                typeof(SolvaVex.VisualStudio15.Simplify.Pre.BranchingPrecognitionAnalyzerVS15));
            var condition = Node<IdentifierNameSyntax>("ready");
            // Node picked the if's condition, so its parent is the if statement.
            var ifStatement = (IfStatementSyntax)condition.Parent;

            // A true condition leaves the else body greyed, and the then-block runs next.
            var whenTrue = analyzer.Analyze(condition, new[] { new ExpressionWithValue(condition, Known.Of(true)) });
            Assert.Equal(new SyntaxNode[] { ifStatement.Else.Statement }, whenTrue.NonBranchingSyntaxNodes);
            Assert.Equal(ifStatement.Statement, whenTrue.PrecognitiveNextStatementToExecute);

            var whenFalse = analyzer.Analyze(condition, new[] { new ExpressionWithValue(condition, Known.Of(false)) });
            Assert.Equal(new SyntaxNode[] { ifStatement.Statement }, whenFalse.NonBranchingSyntaxNodes);
            // When false, the next statement is the else clause itself, not the statement inside
            // it.
            Assert.Equal(ifStatement.Else, whenFalse.PrecognitiveNextStatementToExecute);
        }

        [Fact]
        public void A_loop_whose_condition_is_false_is_greyed_and_the_statement_after_it_runs_next()
        {
            var analyzer = (BranchingPrecognitionAnalyzer)FormatterServices.GetUninitializedObject(
                typeof(SolvaVex.VisualStudio15.Simplify.Pre.BranchingPrecognitionAnalyzerVS15));
            // The sample holds exactly one while loop, so Single is enough to find it.
            var loop = _root.DescendantNodes().OfType<WhileStatementSyntax>().Single();

            var analysis = analyzer.Analyze(loop.Condition, new[] { new ExpressionWithValue(loop.Condition, Known.Of(false)) });

            Assert.Equal(new SyntaxNode[] { loop.Statement }, analysis.NonBranchingSyntaxNodes);
            // A false loop condition moves execution to the Wait() call that follows the loop.
            Assert.Equal("Wait();", analysis.PrecognitiveNextStatementToExecute.ToString());
            // A value that is not a boolean (here the int 1) gives no analysis at all, only null.
            Assert.Null(analyzer.Analyze(loop.Condition, new[] { new ExpressionWithValue(loop.Condition, Known.Of(1)) }));
        }

        [Fact]
        public void A_null_receiver_about_to_be_dereferenced_is_an_imminent_NullReferenceException()
        {
            // The analyzer is built on the evaluator, so the evaluator's completion delegate has a
            // subscriber before ValuesArrive fires it.
            var analyzer = new ExceptionPrecognitionAnalyzer(_evaluator);
            var customer = Node<IdentifierNameSyntax>("customer");

            // The nearest enclosing statement of customer is "var length = customer.Name.Length;",
            // and customer is reported as null.
            ValuesArrive(customer.Ancestors().OfType<StatementSyntax>().First(), (customer, Known.Null));

            // The values arrived synchronously in ValuesArrive, so the analysis is already current
            // here.
            var analysis = analyzer.GetCurrentAnalysisOrRequestIfUnavailable().Analysis;
            Assert.Equal(ImminentExceptionState.ExceptionImminent, analysis.State);
            Assert.Equal("NullReferenceException", analysis.ExceptionType);
            // The throwing expression is the null receiver, customer, and not the member access
            // built on it.
            Assert.Equal(customer, analysis.ThrowingExpression);
        }

        [Fact]
        public void Indexing_into_a_null_array_is_an_imminent_NullReferenceException_on_the_index()
        {
            var analyzer = new ExceptionPrecognitionAnalyzer(_evaluator);
            var items = Node<IdentifierNameSyntax>("items");

            // In "var first = items[0];", items is null, so indexing it is what throws.
            ValuesArrive(items.Ancestors().OfType<StatementSyntax>().First(), (items, Known.Null));

            var analysis = analyzer.GetCurrentAnalysisOrRequestIfUnavailable().Analysis;
            Assert.Equal(ImminentExceptionState.ExceptionImminent, analysis.State);
            // The blame falls on the array expression, items, and not on the whole element access.
            Assert.Equal(items, analysis.ThrowingExpression);
        }

        [Fact]
        public void An_ArgumentException_points_at_the_argument_passed_for_its_ParamName()
        {
            var analyzer = new ExceptionPrecognitionAnalyzer(_evaluator);
            // This is the call in the sample that passes null for the parameter named text.
            var call = Node<InvocationExpressionSyntax>("Parse(null, 3)");

            // The exception's ParamName, "text", is matched to Parse's parameter of that name, and
            // the argument passed in that position is reported.
            var cause = analyzer.DetectArgumentException(_model, call, new Thrown("System.ArgumentNullException", Known.With("ParamName", "text")));
            Assert.Equal("ArgumentNullException", cause.ExceptionType);
            Assert.Equal("null", cause.OffendingExpression.ToString());

            // A ParamName that matches no parameter of Parse gives null.
            Assert.Null(analyzer.DetectArgumentException(_model, call, new Thrown("System.ArgumentNullException", Known.With("ParamName", "other"))));
            // A type that is not an ArgumentException gives null, even when its ParamName would
            // match.
            Assert.Null(analyzer.DetectArgumentException(_model, call, new Thrown("System.InvalidOperationException", Known.With("ParamName", "text"))));
        }

        /// <summary>
        /// Calls to framework members free of side effects (the embedded pureMethods.txt) are evaluated ahead of the
        /// statement; the repository reads them when the package's start-up starts it.
        /// </summary>
        [Fact]
        public void Math_Abs_is_known_pure_and_a_user_method_is_not()
        {
            // The catalog holds only the repository type, so every export comes from it.
            var container = new CompositionContainer(new TypeCatalog(typeof(ExternalAnnotationsMethodRepository)));
            // Each IStartable export is started before Contains is called. That start is when the
            // repository reads its list.
            foreach (var startable in container.GetExportedValues<IStartable>())
                startable.Start();
            var repository = container.GetExportedValue<ExternalAnnotationsMethodRepository>();

            // Math.Abs has many overloads; the one whose single parameter is an Int32 is picked.
            var abs = _model.Compilation.GetTypeByMetadataName("System.Math").GetMembers("Abs").OfType<IMethodSymbol>()
                .Single(m => m.Parameters.Single().Type.SpecialType == SpecialType.System_Int32);
            Assert.True(repository.Contains(abs));
            // C.Parse, from the sample, is a user method and so is not in the list.
            Assert.False(repository.Contains(_model.Compilation.GetTypeByMetadataName("C").GetMembers("Parse").Single()));
        }

        [Fact]
        public void In_a_switch_section_the_next_statement_is_the_sections_next_one_then_the_switchs_close_brace()
        {
            // A separate tree with no compilation is enough, because FindNextStatementAfter is
            // static and works on syntax alone. The section's statements are "if (ready) Go();",
            // "Wait();" and "break;".
            var section = CSharpSyntaxTree.ParseText("class S { void M(int k, bool ready) { switch (k) { case 1: if (ready) Go(); Wait(); break; case 2: break; } } }")
                .GetRoot().DescendantNodes().OfType<SwitchSectionSyntax>().First();

            // After the if at index 0, the next statement is Wait() at index 1.
            Assert.Equal("Wait();", BranchingPrecognitionAnalyzer.FindNextStatementAfter(section.Statements[0]).ToString());
            // After break, the last statement of the section, the result is the switch's closing
            // brace, not the next case.
            Assert.Equal("}", BranchingPrecognitionAnalyzer.FindNextStatementAfter(section.Statements[2]).ToString());
        }

        /// <summary>
        /// The imminent exception's warning colour and its annotation box show while exception annotations are on,
        /// whatever the LINQ setting. The controllers are made without their constructors, which reach the editor.
        /// </summary>
        [Fact]
        public void The_imminent_exception_warning_follows_the_exception_annotation_setting_not_the_LINQ_one()
        {
            // ElviRioSettings.Default is one shared object. The collection attribute keeps this
            // class from running alongside other classes in the same collection.
            var settings = ElviRioSettings.Default;
            // Both values are saved here, so that the finally block can put them back.
            var (exceptions, linq) = (settings.IsExceptionAnnotationEnabled, settings.IsElviRioLinqEnabled);
            try
            {
                foreach (var controller in new[] { typeof(ExceptionPrecognitionClassifierHudController), typeof(ExceptionPrecognitionHudController) })
                {
                    // IsEnabled is a non-public instance property, so it is read through
                    // reflection.
                    var isEnabled = controller.GetProperty("IsEnabled", BindingFlags.Instance | BindingFlags.NonPublic);
                    (settings.IsExceptionAnnotationEnabled, settings.IsElviRioLinqEnabled) = (false, true);
                    // A fresh uninitialized controller is read under each setting. The result can
                    // therefore only come from the settings as they stand when the property is
                    // read.
                    Assert.False((bool)isEnabled.GetValue(FormatterServices.GetUninitializedObject(controller)), controller.Name);
                    (settings.IsExceptionAnnotationEnabled, settings.IsElviRioLinqEnabled) = (true, false);
                    Assert.True((bool)isEnabled.GetValue(FormatterServices.GetUninitializedObject(controller)), controller.Name);
                }
            }
            finally
            {
                (settings.IsExceptionAnnotationEnabled, settings.IsElviRioLinqEnabled) = (exceptions, linq);
            }
        }

        /// <summary>An exception as the debugger reports it.</summary>
        private class Thrown : ISolvaVexExceptionDetails
        {
            /// <summary>
            /// Holds only the exception's full type name and its value, which the tests build with
            /// Known.With to carry ParamName.
            /// </summary>
            public Thrown(string fullName, IDataValue value)
            {
                ExceptionFullName = fullName;
                ExceptionValue = value;
            }

            /// <summary>
            /// The short name is the last segment after a dot, so "System.ArgumentNullException"
            /// gives "ArgumentNullException".
            /// </summary>
            public string ExceptionShortName => ExceptionFullName.Split('.').Last();
            public string ExceptionFullName { get; }
            /// <summary>
            /// The stub has no message, no inner exception and an empty call stack.
            /// </summary>
            public string ExceptionMessage => null;
            public ISolvaVexExceptionDetails InnerException => null;
            public IDataValue ExceptionValue { get; }
            public IEnumerable<StackTraceElement> CallStack => Enumerable.Empty<StackTraceElement>();
        }
    }
}
