/*
 * How an operator's results are shown: what it consumes, what it produces and in which order.
 * The viewer's shorter names (ConsumeOnly, ConsumeProduce, ...) stand for the same values as the
 * names the probe records, and NoInfo is the same as NotSet.
 */
namespace GALTEZA
{
    public enum ExtensionRepresentationType
    {
        NotSet = 0,
        Consumed,
        ConsumedProduced,
        ConsumedWithResultsProduced,
        ConsumedProducedWithOrder,
        ConsumedProjectionProduced,
        ValueProviderExtension,
        SingleValueExtension,
        NodesDictionaryExtension,
        EdgesDictionaryExtension,
        OptimizableExtension,

        NoInfo = NotSet,
        ConsumeOnly = Consumed,
        ConsumeProduce = ConsumedProduced,
        ConsumeWithScalarProduction = ConsumedWithResultsProduced,
        ConsumeProduceWithOrder = ConsumedProducedWithOrder,
        ConsumeProduceProjection = ConsumedProjectionProduced
    }
}
