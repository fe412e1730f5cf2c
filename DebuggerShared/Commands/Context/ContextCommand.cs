using System.Diagnostics;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Context
{
    /// <summary>
    /// A command offered on a value (watch tree, data tip, HUD): its context is the expression text and the value.
    /// </summary>
    public abstract class ContextCommand : OzCommand<ExpressionTextAndValue>
    {
        /// <summary>
        /// The expression can be evaluated again later (by a breakpoint condition, a comparison, an export)
        /// only if there is an expression text and it is not a method's return value.
        /// </summary>
        protected static bool CanEvaluateExpressionInTheFuture(ExpressionTextAndValue context)
        {
            if (string.IsNullOrWhiteSpace(context.ExpressionText))
            {
                return false;
            }

            var debugValue = context.Value as DebugValue;
            return debugValue == null || !debugValue.IsMethodReturnValue();
        }

        protected static bool DebugValueDoesNotRepresentType(IDataValue value)
        {
            return value != null && !value.RepresentsType;
        }

        protected static bool HasDebuggerDisplayAttributes(ExpressionTextAndValue context)
        {
            return context.Value?.GetConcreteType().HasOrInheritsAttribute<DebuggerDisplayAttribute>() == true;
        }
    }
}
