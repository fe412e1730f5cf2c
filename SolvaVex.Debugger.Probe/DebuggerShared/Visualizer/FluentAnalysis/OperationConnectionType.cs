/*
 * How the items an operator consumes are tied to the items it produces, e.g. OneToZeroOrOne for a
 * filter, ManyToOne for an aggregate.
 */
namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public enum OperationConnectionType
    {
        NotSet = 0,
        None,
        OneToOne,
        OneToZeroOrOne,
        OneOrZeroToOne,
        OneToOneToMany,
        OneToZeroOrOneOfType,
        OneToZeroOrAllOfType,
        ManyToOne,
        ZeroToOne,
        ConsumeNothing,
        ProduceFromConsumeEachUsingCount,
        ProduceFromConsumeOrderedByCount,
        ProduceFromConsumeCacheAll,
        ProduceOnceFromMultipleConsume,
        ProduceMultipleItemFromConsumeOnce
    }
}
