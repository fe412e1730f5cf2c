/*
 * Extension helpers that look up parts in an IFluentPartState, either by the syntax or target a
 * part was built from or by its position next to the selected part. Neighbours are found only by
 * an OperationIndex that differs by one, and the next and previous lookups search only
 * SelectedInvocationParts.
 */
using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    public static class FluentPartNavigationExtensions
    {
        public static FluentPart GetPart(this IFluentPartState fluentPartState, SyntaxNode extensionNode)
        {
            // Returns the first part whose original target wraps extensionNode, or null when no
            // part does.
            return fluentPartState.Parts.FirstOrDefault(p => p.OriginalPartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode().Equals(extensionNode));
        }

        public static FluentPart GetPart(this IFluentPartState fluentPartState, VisualizationTarget visualizationTarget)
        {
            return fluentPartState.Parts.FirstOrDefault(p => p.OriginalPartVisualizationTargetWithEndTextSpan.Equals(visualizationTarget));
        }

        public static FluentPart GetNextPart(this IFluentPartState fluentPartState, FluentPart part = null)
        {
            if (part == null)
            {
                part = fluentPartState.SelectedPart;
            }

            if (part == null)
            {
                return null;
            }

            // Example: a selected part with OperationIndex 2 gives the part with index 3, or null
            // if index 2 is the last step.
            return fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.OperationIndex == part.OperationIndex + 1);
        }

        public static bool IsNextPart(this IFluentPartState fluentPartState, FluentPart fluentPart)
        {
            if (fluentPartState.SelectedPart == null)
            {
                return false;
            }

            // A selected index of 2 and a fluentPart index of 3 gives true; unlike GetNextPart,
            // this does not check whether fluentPart is in SelectedInvocationParts.
            return fluentPartState.SelectedPart.OperationIndex == fluentPart.OperationIndex - 1;
        }

        public static bool IsPreviousPart(this IFluentPartState fluentPartState, FluentPart fluentPart)
        {
            if (fluentPartState.SelectedPart == null)
            {
                return false;
            }

            // The mirror of IsNextPart: a selected index of 3 and a fluentPart index of 2 gives
            // true.
            return fluentPartState.SelectedPart.OperationIndex == fluentPart.OperationIndex + 1;
        }

        public static FluentPart GetPreviousPart(this IFluentPartState fluentPartState, FluentPart part = null)
        {
            if (part == null)
            {
                part = fluentPartState.SelectedPart;
            }

            if (part == null)
            {
                return null;
            }

            return fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.OperationIndex == part.OperationIndex - 1);
        }
    }
}
