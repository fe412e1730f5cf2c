/*
 * Answers whether an expression string falls within a tracepoint's lexical scope.
 */
namespace DebuggerShared.Services
{
    public interface ITracepointLexicalScopeAnalyzer
    {
        bool IsExpressionInScope(string expression);
    }
}
