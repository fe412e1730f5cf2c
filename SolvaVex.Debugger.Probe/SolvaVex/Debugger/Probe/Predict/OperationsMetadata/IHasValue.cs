/*
 * A recorded operation that carries the id of a value captured while the code ran.
 */
namespace SolvaVex.Debugger.Probe.Predict.OperationsMetadata
{
    public interface IHasValue
    {
        int ValueId { get; }
    }
}
