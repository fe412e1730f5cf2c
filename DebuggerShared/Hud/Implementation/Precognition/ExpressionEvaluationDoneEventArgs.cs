/*
 * Event data for a finished expression evaluation, holding a success flag, the semantic model that
 * was used and the resulting statement visualization. All three are set once in the constructor
 * and are read-only afterwards.
 */
using System;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    internal class ExpressionEvaluationDoneEventArgs : EventArgs
    {
        public ExpressionEvaluationDoneEventArgs(bool succeeded, SemanticModel semanticModel, StatementVisualizationResult result)
        {
            Succeeded = succeeded;
            SemanticModel = semanticModel;
            Result = result;
        }

        public bool Succeeded { get; private set; }

        public SemanticModel SemanticModel { get; private set; }

        public StatementVisualizationResult Result { get; private set; }
    }
}
