using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters
{
    /// <summary>
    /// Hands out a fresh annotation for each lambda a rewriter adds, so its values can be traced back to the code they came from.
    /// </summary>
    public interface ILambdaAnnotationGenerator
    {
        SyntaxAnnotation GenerateLambdaAnnotation();
    }
}
