/*
 * Opens a diff viewer for one watch node in compare mode whose two shown values differ. Only
 * compare-mode nodes in the selection count, so other selected rows are ignored; the two values
 * and their internal names go to CompareReporter.ShowDiffViewer.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class OpenCompareWindowCommand : WatchCommand
    {
        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureOpenDiffCompareWindow;
        }

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            if (context == null)
            {
                return false;
            }

            // Exactly one compare-mode node must be selected; e.g. selecting two compare rows
            // disables the command.
            var nodes = context.SelectedNodes.Where(node => node.IsInCompareMode).ToList();
            if (nodes.Count() != 1)
            {
                return false;
            }

            var node = nodes.Single();
            // HasDifferentTextInColumns rules out nodes whose values already read the same, and
            // the count of two matches the viewer's A and B sides.
            return node.HasDifferentTextInColumns && node.GetValuesShownInNode().Count() == 2;
        }

        protected override void ExecuteImpl(WatchContextData context)
        {    
            if (context == null)
            {
                return;
            }
            var node = context.SelectedNodes.First(n => n.IsInCompareMode);
            var values = node.Values;


            var nodeValues = node.GetValuesShownInNode().ToList();

            if (nodeValues.Count != 2)
            {
                throw new ApplicationException($"Cannot compare between {nodeValues.Count} different values.");
            }
           
            string nameA = nodeValues[0].InternalName;
            string nameB = nodeValues[1].InternalName;

            CompareReporter.ShowDiffViewer(nodeValues[0],nodeValues[1],nameA, nameB);
        }
    }
}
