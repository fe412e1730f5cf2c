using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    [Export(typeof(IExpressionEvaluator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VsSDKExpressionEvaluator : IExpressionEvaluator
    {
        [Flags]
        public enum enum_EVALFLAGS110
        {
            EVAL110_RETURNVALUE = 0x00000002, // return IDebugProperty for evaluation result
            EVAL110_NOSIDEEFFECTS = 0x00000004, // error if evaluation has side effects
            EVAL110_ALLOWBPS = 0x00000008, // allow bps and tracepoints to fire while evaluating
            EVAL110_ALLOWERRORREPORT = 0x00000010, // display dialog on semantic error
            EVAL110_FUNCTION_AS_ADDRESS = 0x00000040, // format function name as if address
            EVAL110_NOFUNCEVAL = 0x00000080, // fail to evaluate expression if function evaluation is required // EEs should resubmit that request with EVAL_ALLOW_IMPLICIT_FUNCEVAL or EVAL_FORCE_REAL_FUNCEVAL.
            EVAL110_NOEVENTS = 0x00001000, // suppress events while evaluating 
            EVAL110_DESIGN_TIME_EXPR_EVAL = 0x00002000, // expression evaluated in design time (breakpoint condition etc). Debugger does not run side-effecting code on background threads for this evaluator
            EVAL110_ALLOW_IMPLICIT_VARS = 0x00004000, // this evaluation allows implicit variable declarations (only valid in managed codecontexts right now)
            EVAL110_FORCE_EVALUATION_NOW = 0x00008000, // this evaluation must be forced to happen even if we are currently stopped...needed mostly for SENDMESSAGES
            EVAL110_NO_IL_INTERPRETER_DEPRECATED = 0x00010000, // obsolete flag which is no longer supported - CLR no longer does "IL Interpretation" (ever) but IL Stepping is a legacy name that now means something else
            EVAL110_ALLOW_FUNC_EVALS_EVEN_IF_NO_SIDE_EFFECTS = 0x00020000, // allow function evaluation even if the codecontext claims it has no side-effects
            EVAL110_ALLOW_THREADSLIPPING = 0x00040000, // allow thread slipping to complete the func eval
            EVAL110_SHOW_VALUERAW = 0x00080000, // Show unformatted value of expression on the hover tip
            EVAL110_FORCE_REAL_FUNCEVAL = 0x00100000, // allow func evals even in places the debugger doesn't support (condition eval on remote debugger for example)
            EVAL110_ILINTERPRETER_BEING_USED = 0x00200000, // All expression evaluations now are if the ENC_BEING_USED flag is set -- the actual IL interpreter was not used.  The flag name is now obsolete, but new flags are directly incompatible with our currently shipping first pary clients.
        }

        Action<IDataValue> _onCompleted;
        public IDataValue EvaluateExpression(string expressionText, bool allowAutoFuncEval = true, uint timeoutMillisec = Consts.DEBUGGER_TIMEOUT_MILISEC, bool allowThreadSlipping = false, bool evalFromInnerMostFrame = false)
        {
            using (new TraceStopWatch("Evaluating " + expressionText.RemoveNewLines()))
            {
                IDebugExpression2 expr;
                string errorMessage;

                if (!TryParseExpression(expressionText, evalFromInnerMostFrame, out expr, out errorMessage))
                {
                    return new InvalidDataValue(expressionText, errorMessage, expressionText);
                }

                IDebugProperty2 debugProperty;

                Marshal.ThrowExceptionForHR(
                    expr.EvaluateSync(GetEvalFlags(allowThreadSlipping), timeoutMillisec, null, out debugProperty));

                return CreateValue(debugProperty, timeoutMillisec);
            }
        }

        public void EvaluateExpressionAsync(string expressionText, bool allowThreadSlipping, Action<IDataValue> onCompleted)
        {
            IDebugExpression2 expr;
            string errorMessage;

            if (!TryParseExpression(expressionText, false, out expr, out errorMessage))
            {
                onCompleted(new InvalidDataValue(expressionText, errorMessage, expressionText));
                return;
            }

            Marshal.ThrowExceptionForHR(expr.EvaluateAsync(GetEvalFlags(allowThreadSlipping), null));

            _onCompleted = onCompleted;
            VisualStudioEvents.DebuggerAsyncEvalCompleted += OnAsyncEvalCompleted;
        }

        static enum_EVALFLAGS GetEvalFlags(bool allowThreadSlipping)
        {
            var flags = (uint) (enum_EVALFLAGS110.EVAL110_ALLOWERRORREPORT | enum_EVALFLAGS110.EVAL110_NOEVENTS |
                                enum_EVALFLAGS110.EVAL110_ALLOW_IMPLICIT_VARS |
                                enum_EVALFLAGS110.EVAL110_FORCE_EVALUATION_NOW |
                                // EVAL_RETURNVALUE returns strings with double quotes. Can't use that
                                enum_EVALFLAGS110.EVAL110_FORCE_REAL_FUNCEVAL);
            
            // Don't add AUTOFUNCEVAL when called from the debugger, it changes the evaluation result. Instead we don't use EVAL_NOFUNCEVAL
            //ToString() returns empty instead of override result (only when returning with string quotes, so we care about that)

            if (allowThreadSlipping)
            {
                flags |= (uint) enum_EVALFLAGS110.EVAL110_ALLOW_THREADSLIPPING;
            }

            return (enum_EVALFLAGS) flags;
        }

        private static bool TryParseExpression(string expressionText, bool evalFromInnerMostFrame,
            out IDebugExpression2 expr, out string failureReason)
        {
            var debugStackFrame2 = evalFromInnerMostFrame
                ? DebuggerShared.Package.VisualizerShared.DebugController.CurrentStackFrameFinder.TopMostVsSdkFrame
                : DebuggerShared.Package.VisualizerShared.DebugController.CurrentStackFrameFinder.CurrentVsSdkFrame;
            
            if (debugStackFrame2 == null)
            {
                expr = null;
                failureReason = "Expression stack frame could not be determined.";
                return false;
            }

            IDebugExpressionContext2 exprContext;
            Marshal.ThrowExceptionForHR(debugStackFrame2.GetExpressionContext(out exprContext));
            string err;
            uint errorCode;

            uint radix = VsSdkDebugProperty.GetDisplayRadix();

            var hResult = exprContext.ParseText(expressionText, enum_PARSEFLAGS.PARSE_EXPRESSION,
                radix, out expr, out err, out errorCode);

            failureReason = string.IsNullOrEmpty(err) ? SolvaVex.Infrastructure.Common.Consts.ExpressionCouldNotBeParsed : err;

            return HResult.Succeeded(hResult) && string.IsNullOrEmpty(err);
        }

        public static void Release(Object o)
        {
            if (o != null && Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
            }
        }

        private void OnAsyncEvalCompleted(object sender, ExpressionEvaluationEventArgs args)
        {
            VisualStudioEvents.DebuggerAsyncEvalCompleted -= OnAsyncEvalCompleted;
            var value = CreateValue(args.Result, Consts.DEBUGGER_TIMEOUT_MILISEC);
            _onCompleted(value);
        }

        [NotNull]
        private static IDataValue CreateValue(IDebugProperty2 property, uint timeoutMillisec)
        {
            var debugProperty = new VsSdkDebugProperty((IDebugProperty3)property, timeoutMillisec);

            if (debugProperty.RequiresAllThreadsToRun)
            {
                return new RequiresAllThreadsToRunValue(debugProperty.DisplayName, debugProperty.InternalName);
            }

            // check for an error
            if (debugProperty.HasError)
            {
                Logger.SolvaVex.WarnFormat("Evaluation failed - error flags were: " + debugProperty.PrintFlags() + string.Format(" Value: {0}", debugProperty.Value));

                if (debugProperty.HasThrownException)
                {
                    return new DebugValue(debugProperty);
                }

                return new InvalidDataValue(debugProperty.DisplayName, debugProperty.Value,
                    debugProperty.InternalName, debugProperty.HasTimedOut,
                    debugProperty.RequiresAllThreadsToRun);
            }

            return new DebugValue(debugProperty);
        }

        public static bool CanEvaluateExpression(string expressionText)
        {
            if (string.IsNullOrWhiteSpace(expressionText))
            {
                return false;
            }

            ExpressionSyntax expression = SyntaxFactory.ParseExpression(expressionText, consumeFullText: true);

            return expression.GetDiagnostics().Any() == false && CanEvaluateExpression(expression);
        }

        public static bool CanEvaluateExpression(SyntaxNode expression)
        {
            return expression != null && expression.DescendantNodesAndSelf(null, false).All(NodeIsSupportedByDebugger);
        }

        private static bool NodeIsSupportedByDebugger(SyntaxNode node)
        {
            return VisualStudioServices.GetVisualStudioVersion().Major >= 14 || 
                node is QueryExpressionSyntax == false &&
                node is ParenthesizedLambdaExpressionSyntax == false &&
                node is SimpleLambdaExpressionSyntax == false &&
                node is AnonymousMethodExpressionSyntax == false &&
                node is InitializerExpressionSyntax == false &&
                node is AnonymousObjectCreationExpressionSyntax == false;
        }
    }

    public class ParseFailedException : Exception
    {
        public ParseFailedException(string what, string expression)
            : base(string.Format("Could not parse {0}: {1}", what, expression))
        {
        }
    }
}
