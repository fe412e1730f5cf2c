/*
 * Builds the statement checker for precognition from four checkers: AwaitChecker,
 * DllImportChecker, MultipleRefOrOutParamUsageChecker and NestedAssignmentChecker. The composite
 * base applies them against the given semantic model, and the evaluator uses the result to turn
 * down statements.
 */
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition {
    using Simplify = DebuggerShared.Helpers.Simplify;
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
