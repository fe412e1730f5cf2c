/*
 * Collects every live instance of a user-named type in the debugged process and presents them as
 * one array value. The name is resolved to a WinDbg-style type name. The debuggee then takes a GC
 * snapshot, and the engine writes object addresses to a binary file. Next, a debugger variable
 * showAllInstancesResult is declared and filled from that file through
 * DebuggerShim.TypeVisualizer.Visualize, then evaluated as an array of the type. The steps depend
 * on this order: the file must exist before Visualize reads it, and the variable must be declared
 * before it is assigned. Clear sets that variable back to null.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services;
using static DebuggerShared.Services.VisualStudioServices;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.DumpHeapVisualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.UI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowAllInstancesOrchestrator
    {
        private readonly ShowAllInstancesService _engine;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly TypeFinder _typeFinder;

        [ImportingConstructor]
        public ShowAllInstancesOrchestrator(ShowAllInstancesService engine,
            IExpressionEvaluator expressionEvaluator, TypeFinder typeFinder)
        {
            // Any exception raised here is logged without showing the error UI, so MEF
            // construction does not fail.
            try
            {
                _engine = engine;
                _expressionEvaluator = expressionEvaluator;
                _typeFinder = typeFinder;
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }

        public IDataValue GetAllInstancesOf(string userInputTypeName)
        {
            string winDbgTypeName = GetWinDbgTypeName(userInputTypeName);
            // An unresolved name produces an invalid value carrying a message rather than an
            // exception.
            if (string.IsNullOrEmpty(winDbgTypeName))
                return new InvalidDataValue(userInputTypeName, "The specified type does not exist", userInputTypeName);

            // This returns false only for an ambiguous type, after a message box has been shown,
            // so the caller receives null. Other failures throw.
            if (!WriteObjectAddressesToFile(userInputTypeName, winDbgTypeName))
                return null;

            return ReadAddressesIntoPseudoVariable(userInputTypeName);
        }

        private IDataValue EvaluatePseudoVariable(string userInputTypeName)
        {
            // For "Foo" this evaluates "((Foo[])showAllInstancesResult)", reading the object
            // variable as an array of Foo.
            IDataValue evaluateExpression = EvaluateExpression(string.Format(
                "(({0}[])showAllInstancesResult)", userInputTypeName));
            var debugValue = evaluateExpression as DebugValue;
            if (debugValue != null)
            {
                // Only a DebugValue result is renamed to "Instances of Type". Any other result is
                // returned unchanged.
                evaluateExpression = debugValue.ChangeDisplayName("Instances of Type");
            }
            return evaluateExpression;
        }

        private IDataValue EvaluateExpression(string expression)
        {
            return _expressionEvaluator.EvaluateExpression(expression);
        }
        
        private IDataValue ReadAddressesIntoPseudoVariable(string userInputTypeName)
        {
            try
            {
                // The flag stays raised only while the declaration runs, and the finally block
                // lowers it even if ExecuteStatement throws.
                Controller.ExceptionInterceptorPreVS15.IsExecutingShowAllInstancesStatement = true;
                // The variable is declared as object and set to null before the assignment below
                // fills it.
                VisualStudioServices.DteDebugger.ExecuteStatement("object showAllInstancesResult = null;");
            }
            finally
            {
                Controller.ExceptionInterceptorPreVS15.IsExecutingShowAllInstancesStatement = false;
            }

            // For type "Foo" and data file path P, this evaluates showAllInstancesResult =
            // global::DebuggerShim.TypeVisualizer.Visualize<Foo>(@"P"). The verbatim string lets
            // backslashes in the path pass through unescaped.
            IDataValue evaluationResult =
                EvaluateExpression(string.Format(
                    "showAllInstancesResult = global::DebuggerShim.TypeVisualizer.Visualize<{0}>(@\"{1}\")",
                    userInputTypeName, _engine.GetBinaryFilePath()));

            // A string result is treated as an error message. A GC collection during enumeration
            // yields a logged, user-facing invalid value, and any other message throws.
            if (evaluationResult.GetConcreteType().Is(typeof (string)))
            {
                string errorMassage = evaluationResult.ToString();
                if (errorMassage.Contains("GCCollectionException"))
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(errorMassage,
                        new Exception("GCCollectionException"));
                    return new InvalidDataValue("Instances of Type",
                        "Unable to show instances of this type because a GC collection occurred during instance enumeration", userInputTypeName);
                }
                else
                    throw new InvalidOperationException(errorMassage);
            }

            if (evaluationResult is InvalidDataValue)
            {
                throw new InvalidOperationException(evaluationResult.ToString());
            }
            return EvaluatePseudoVariable(userInputTypeName);
        }

        private bool WriteObjectAddressesToFile(string expressionText, string winDbgTypeName)
        {
            // The GC snapshot is requested before the engine is launched, and the evaluation
            // result is ignored.
            EvaluateExpression("global::DebuggerShim.TypeVisualizer.TakeGCSnapshot()");

            try
            {
                _engine.LaunchDebugger(winDbgTypeName);
            }
            catch (AmbiguousMatchException)
            {
                // The type name is HTML-escaped before it is placed in the message.
                SolvaVexMessageBoxWindow.ShowHtml("Ambiguous Type Found", 
                    $"Unable to display the instances of type <b>{expressionText.EscapeHtml()}</b>, because it was found in more than one assembly.");
                return false;
            }

            // A data file that is still missing after the engine runs is thrown as an error
            // instead of returning false.
            if (!File.Exists(_engine.GetBinaryFilePath()))
                throw new InvalidOperationException(string.Format("Unable to find the data file {0}",
                    _engine.GetBinaryFilePath()));

            return true;
        }

        private string GetWinDbgTypeName(string expressionText)
        {
            return
                WinDbgHelper.ToWinDbgTypeName(_typeFinder.GetTypeInfo(expressionText).Symbol);
        }

        public void Clear()
        {
            // Resetting the variable to null means it no longer refers to the array of instances.
            EvaluateExpression("showAllInstancesResult = null");
        }
    }
}
