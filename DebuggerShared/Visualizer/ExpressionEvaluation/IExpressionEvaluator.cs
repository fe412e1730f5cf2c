/*
 * Evaluates expression text to an IDataValue. Auto function evaluation defaults to allowed, the
 * timeout to 10000 ms, which is ten seconds, and thread slipping and innermost-frame evaluation
 * are off by default.
 */
using ProfilingServerShared;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    public interface IExpressionEvaluator
    {
        IDataValue EvaluateExpression(string expressionText, bool allowAutoFuncEval = true, uint timeoutMillisec = Consts.DEBUGGER_TIMEOUT_MILISEC, bool allowThreadSlipping = false, bool evalFromInnerMostFrame = false);
    }
}
