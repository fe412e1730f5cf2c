/*
 * Search modes: none, plain text search or conditional search.
 */
namespace DebuggerShared.Search
{
  public enum SearchMode
  {
    None,
    TextSearch,
    ConditionalSearch
  }
}
