/*
 * A wrapper that keeps the item's own type, the wrapper it was first made from and a free tag.
 */
namespace GALTEZA
{
    public interface IWrapperWithPart<TPart> : IWrapper
    {
        TPart Part { get; }

        IWrapper FirstSourceWrapper { get; }

        object Tag { get; set; }
    }
}
