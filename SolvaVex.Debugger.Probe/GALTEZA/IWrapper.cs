/*
 * One item travelling through an analysed query: it knows the flow node that stands for it in the
 * graph, hands out the item it carries, and is told about the wrappers made from it.
 */
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
    public interface IWrapper
    {
        FlowNode FlowNode { get; set; }

        object Payload { get; }

        void AddDestination(IWrapper destination);
    }
}
