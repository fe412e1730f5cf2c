/*
 * Context data for one displayed value: its display name, the expression text that produces it and
 * the value itself. FromDebugValue builds one from a DebugValue, using its InternalName as the
 * expression text.
 */
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.Factory;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    public class ExpressionTextAndValue : ContextData
    {
        public ExpressionTextAndValue(SolvaVexContext solvaVexContext, string displayName, string expressionText, IDataValue value) : base(solvaVexContext)
        {
            DisplayName = displayName;
            ExpressionText = expressionText;
            Value = value;
        }

        public string DisplayName { get; private set; }

        public string ExpressionText { get; private set; }

        public IDataValue Value { get; private set; }

        public string GetTypeDisplayName()
        {
            // CSharpErrorMessageFormat gives the C# spelling of the runtime type, not the declared
            // one.
            return Value.GetConcreteType().ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat);
        }

        [CanBeNull]
        public static ExpressionTextAndValue FromDebugValue(IDataValue value, SolvaVexContext solvaVexContext)
        {
            var debugValue = value as DebugValue;
            // Any IDataValue that is not a DebugValue yields null.
            return debugValue == null ? null : new ExpressionTextAndValue(solvaVexContext, debugValue.DisplayName, debugValue.InternalName, debugValue);
        }
    }
}
