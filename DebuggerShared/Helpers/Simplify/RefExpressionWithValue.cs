using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Helpers.Simplify
{
    /// <summary>
    /// A ref argument: its value before the call and, as Value, the value the call left in it.
    /// </summary>
    public class RefExpressionWithValue : ExpressionWithValue
    {
        public RefExpressionWithValue(SyntaxNode expression, IDataValue valueBefore, IDataValue valueAfter)
            : base(expression, valueAfter)
        {
            ValueBefore = valueBefore;
        }

        public IDataValue ValueBefore { get; private set; }

        public override string DisplayText()
        {
            return ValueToText(ValueBefore) + " \u2192 " + ValueToText(Value);
        }
    }
}
