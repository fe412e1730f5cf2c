/*
 * A value tied to a symbol whose evaluation causes side effects. With only a symbol it wraps a
 * shared placeholder that displays a warning text, and IsEvaluated is false. With a symbol and a
 * value it wraps that value, and IsEvaluated is true.
 */
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    public class SideEffectCausingValue : DataValueDecorator
    {
        private class UnevaluatedSideEffectValue : ProfilingServerShared.BlankDataValue
        {
            /// <summary>
            /// A single placeholder shared by all unevaluated instances. IsEvaluated recognizes it
            /// by its type.
            /// </summary>
            public static readonly UnevaluatedSideEffectValue Instance = new UnevaluatedSideEffectValue();

            public override string DisplayName { get { return "Evaluation will cause side effects"; } }

            /// <summary>
            /// Renaming is ignored, so the warning text stays on display.
            /// </summary>
            public override IDataValue ChangeDisplayName(string newName)
            {
                return this;
            }
        }

        public SideEffectCausingValue(ISymbol symbol, IDataValue other) : base(other)
        {
            Symbol = symbol;
        }

        public SideEffectCausingValue(ISymbol symbol) : base(UnevaluatedSideEffectValue.Instance)
        {
            Symbol = symbol;
        }

        public ISymbol Symbol { get; private set; }
        public bool IsEvaluated { get { return !(Other is UnevaluatedSideEffectValue); } }
    }
}
