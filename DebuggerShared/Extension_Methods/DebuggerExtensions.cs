/*
 * Wraps the automation debugger objects with helpers that evaluate expressions, look up a local
 * process by ID, and find, replace or list source breakpoints. Numeric evaluation goes through the
 * automation GetExpression call. The side-effect variants instead build a new
 * VsSDKExpressionEvaluator for each call and pass it only the text, the function-evaluation flag
 * and the timeout. Breakpoint lookup walks each top-level breakpoint and its children, and the
 * replace helper deletes every matching top-level breakpoint before adding the new one.
 */
using static SolvaVex.Infrastructure.Common.Consts;
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.Linq;
using ProfilingServerShared;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE;
using EnvDTE80;
using EnvDTE90;
using EnvDTE90a;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using Process = EnvDTE.Process;

namespace DebuggerShared.Extension_Methods
{
    public static class DebuggerExtensions
    {
        /// <summary>
        /// These are the types GetNumericExpressionValue accepts for T; Decimal, Char and Boolean
        /// are not among them.
        /// </summary>
        public static readonly Type[] NUMERIC_TYPES = new[]
        {
            typeof (Byte),
            typeof (SByte),
            typeof (Int16),
            typeof (UInt16),
            typeof (Int32),
            typeof (UInt32),
            typeof (Int64),
            typeof (UInt64),
            typeof (Double),
            typeof (Single)
        };

        /// <summary>
        /// Evaluates an expression to a numeric value. The function evaluates the given expression and returns a value of the requested type (if possible).
        /// Supported types:
        /// Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Double, Single
        /// </summary>
        public static T? GetNumericExpressionValue<T>(this Debugger2 debugger, string expressionText) where T : struct
        {
            // Contains compares exact types, so a nullable or enum T fails this check.
            Guard.Assert(NUMERIC_TYPES.Contains(typeof(T)), "T must be a numeric type.");

            // Make sure the expression is evaluated in Decimal format.
            expressionText += ",d";

            // In the automation GetExpression call the false argument is UseAutoExpandRules, and
            // the third argument is the timeout in milliseconds; e.g. "count" is evaluated as
            // "count,d".
            Expression expression = debugger.GetExpression(expressionText, false, DEBUGGER_TIMEOUT_MILISEC);
            if (expression.IsValidValue)
            {
                T result;
                // expression.Value is the debugger's display string, e.g. "42" for an int shown in
                // decimal, and it is converted to T here.
                if (ConvertEx.TryChangeType(expression.Value, out result))
                {
                    return result;
                }
            }
            // Null covers both an invalid value and a value text that cannot be converted to T, so
            // callers cannot tell the two apart.
            return null;
        }

        /// <summary>
        /// Evaluates a given expression and returns its value.
        /// Useful when you know what you're doing (e.g. when evaluating a literal expression).
        /// </summary>
        public static IDataValue EvaluateWithoutSideEffects(this Debugger4 debugger, string expressionText, int timeoutMillisec = DEBUGGER_TIMEOUT_MILISEC)
        {
            return Evaluate(expressionText, false, timeoutMillisec);
        }

        public static IDataValue EvaluateWithSideEffects(this Debugger4 debugger, string expressionText, int timeoutMillisec = DEBUGGER_TIMEOUT_MILISEC)
        {
            return Evaluate(expressionText, true, timeoutMillisec);
        }

        /// <summary>
        /// allowAutoFuncEval is the only difference between the two public wrappers; the debugger
        /// they extend is not passed on, and the timeout is cast to uint.
        /// </summary>
        private static IDataValue Evaluate(string expressionText, bool allowAutoFuncEval, int timeoutMillisec)
        {
            IExpressionEvaluator evaluator = new VsSDKExpressionEvaluator();
            return evaluator.EvaluateExpression(expressionText, allowAutoFuncEval,
                (uint)timeoutMillisec);
        }

        public static Process3 FindLocalProcess(this Debugger4 dteDebugger, int processID)
        {
            // SingleOrDefault yields null when no local process has the ID and throws if more than
            // one does.
            return dteDebugger.LocalProcesses.Cast<Process3>().SingleOrDefault(proc => proc.ProcessID == processID);
        }

        public static System.Collections.Generic.List<EnvDTE90a.Breakpoint3> GetBreakpoints(this Debugger4 debugger, string file, int line, int column)
        {
            // A top-level breakpoint is returned when it or any of its children sits at the
            // location, so the list holds parents rather than the matching children.
            return debugger.Breakpoints.Cast<EnvDTE90a.Breakpoint3>().Where(bp => IsBreakpointAt(bp, file, line, column)).ToList();
        }

        private static bool IsBreakpointAt(Breakpoint3 breakpoint, string file, int line, int column)
        {
            if (breakpoint == null)
            {
                return false;
            }
            // Line, column and file must all match; the file comparison ignores case, so
            // differently cased paths count as the same file.
            if (breakpoint.FileLine == line && breakpoint.FileColumn == column && String.Equals(breakpoint.File, file, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Recurses through child breakpoints to any depth; a breakpoint with no children
            // yields false here.
            return breakpoint.Children.Cast<Breakpoint3>().Any(bpchild => IsBreakpointAt(bpchild, file, line, column));
        }

        public static Breakpoint3 CreateBreakpointOverrideExisting(this Debugger4 debugger, string file, int line, int column, string condition = null, int hitCount = 0, dbgHitCountType hitCountType = dbgHitCountType.dbgHitCountTypeNone)
        {
            // Deleting the matching top-level breakpoints first keeps a second breakpoint from
            // being added at the same spot.
            debugger.GetBreakpoints(file, line, column).ForEach(bp => bp.Delete());

            // Breakpoints.Add returns a collection, and Single throws unless it holds exactly one
            // breakpoint; the condition, if any, breaks when true, with the given hit count and
            // hit-count type.
            return debugger.Breakpoints.Add("",
                file,
                line,
                column, condition,
                dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue, "", "", 1, "", hitCount, hitCountType).Cast<Breakpoint3>().Single();
        }

        public static System.Collections.Generic.IEnumerable<DebuggerPosition> GetBreakpointsLocations(this Debugger4 debugger, string documentFullPath)
        {
            // Unlike IsBreakpointAt, this compares the file with case-sensitive equality and reads
            // only top-level breakpoints, not their children.
            return debugger.Breakpoints.Cast<Breakpoint>().Where((bp) => bp.File == documentFullPath).Select((bp) => new DebuggerPosition(bp.FileLine, bp.FileColumn));
        }
    }
}
