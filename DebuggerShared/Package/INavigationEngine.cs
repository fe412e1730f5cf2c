/*
 * Contract for jumping to a class definition or a member definition by name.
 */
namespace DebuggerShared.Package
{
  public interface INavigationEngine
  {
    void GoToClassDefinition(string typeName);

    void GoToMemberDefinition(string className, string memeberNmae);
  }
}
