/*
 * Generic handler contract. Because the type parameter is contravariant, a handler for a base type
 * can serve derived commands.
 */
namespace DebuggerShared.Visualizer.Exceptions
{
  public interface ICommandHandler<in TCommand>
  {
    void Handle(TCommand command);
  }
}
