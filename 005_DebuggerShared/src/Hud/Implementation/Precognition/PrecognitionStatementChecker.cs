using Microsoft.CodeAnalysis;
using Simplify = DebuggerShared.Helpers.Simplify;

namespace DebuggerShared.Hud.Implementation.Precognition {
    sealed class PrecognitionStatementChecker : Simplify.CompositeStatementChecker {
        public PrecognitionStatementChecker(SemanticModel semanticModel) : base(semanticModel, new Simplify.ISimplifyStatementChecker[]
        {
            new Simplify.AwaitChecker(),
            new Simplify.DllImportChecker(),
            new Simplify.MultipleRefOrOutParamUsageChecker(),
            new Simplify.NestedAssignmentChecker()
        } )

        {
        }
    }
}
