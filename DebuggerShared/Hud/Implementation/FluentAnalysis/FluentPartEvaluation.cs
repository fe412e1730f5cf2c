/*
 * Holds the result of evaluating one part of a fluent chain: an evaluation kind and an optional
 * message, both fixed at construction.
 */
namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    public class FluentPartEvaluation
    {
        public FluentPartEvaluation(FluentPartEvaluationType evaluationType, string message)
        {
            EvaluationType = evaluationType;
            Message = message;
        }

        public FluentPartEvaluationType EvaluationType { get; }
        public string Message { get; }

        /// <summary>
        /// These are shared instances with no message, one for each of the three kinds; Empty
        /// carries NotSet.
        /// </summary>
        public static readonly FluentPartEvaluation Empty = new FluentPartEvaluation(FluentPartEvaluationType.NotSet, null);
        public static readonly FluentPartEvaluation TimeOut = new FluentPartEvaluation(FluentPartEvaluationType.TimeOut, null);
        public static readonly FluentPartEvaluation Ok = new FluentPartEvaluation(FluentPartEvaluationType.Calculated, null);
    }
}
