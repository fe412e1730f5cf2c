/*
 * Holds the data for a predicted exception. ImplicitlyThrownExceptionDataValue is a data value
 * whose display name is the predicted exception type. ExceptionPrecognitionAnalysis bundles the
 * imminent-exception state and semantic model with, when known, the statement result, exception
 * type, throwing syntax node and expression with value.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    public class ImplicitlyThrownExceptionDataValue : BlankDataValue
    {
        public ImplicitlyThrownExceptionDataValue(string exceptionType)
        {
            ExceptionType = exceptionType;
        }

        public override string DisplayName => ExceptionType;

        /// <summary>
        /// Renaming is ignored: the same instance comes back, so DisplayName always stays the
        /// exception type passed to the constructor.
        /// </summary>
        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }

        public string ExceptionType { get; private set; }
    }

    internal class ExceptionPrecognitionAnalysis
    {
        public SafeDebuggerShared.Helpers.StatementVisualizationResult Result { get; set; }
        public ImminentExceptionState State { get; private set; }
        public SemanticModel SemanticModel { get; private set; }
        public string ExceptionType { get; private set; }
        public SyntaxNode ThrowingExpression { get; private set; }
        /// <summary>
        /// Get-only, so only the full constructor can set it; an analysis built with the
        /// two-argument constructor keeps it null.
        /// </summary>
        public ExpressionWithValue ExpressionWithValue { get; }

        /// <summary>
        /// Leaves Result, ExceptionType, ThrowingExpression and ExpressionWithValue null. Only
        /// Result has a public setter, so the other three stay null for the life of such an
        /// instance.
        /// </summary>
        public ExceptionPrecognitionAnalysis(ImminentExceptionState state, SemanticModel semanticModel)
        {
            State = state;
            SemanticModel = semanticModel;
        }

        public ExceptionPrecognitionAnalysis(SafeDebuggerShared.Helpers.StatementVisualizationResult result, ImminentExceptionState state, SemanticModel semanticModel, string exceptionType, SyntaxNode throwingExpression, ExpressionWithValue expressionWithValue)
        {
            ExpressionWithValue = expressionWithValue;
            Result = result;
            State = state;
            SemanticModel = semanticModel;
            ExceptionType = exceptionType;
            ThrowingExpression = throwingExpression;
        }
    }
}
