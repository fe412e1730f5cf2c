/*
 * Implements a first-match-wins case chain that is itself an Option of the result. Test starts in
 * the unmatched MatchTest state, and each Case runs its matcher. On a hit, the returned
 * processor's Then turns the outcome into a MatchedCase; on a miss, Then hands back the same
 * MatchTest. After a MatchedCase exists, later Case calls pass it through without running their
 * matchers, and Default returns the stored result instead of calling its function.
 */
using System;
using System.Diagnostics;
using DebuggerShared.Extension_Methods.DotNet_Extensions;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    [DebuggerStepThrough]
    public abstract class MatchCase<T, TResult> : Option<TResult>
    {
        public abstract ICaseProcessor<TMatch> Case<TMatch>(Matcher<T,TMatch> matcher);
        public abstract Option<TResult> Default(Func<T, Option<TResult>> func);

        /// <summary>
        /// With a private constructor only the nested classes can derive, so MatchTest and
        /// MatchedCase are the only states a chain can be in.
        /// </summary>
        private MatchCase()
        {
        }

        internal static MatchCase<T, TResult> Test(T matchedValue)
        {
            return new MatchTest(matchedValue);
        }

        /// <summary>
        /// Returned by Case; one of its Then overloads must be called to get the chain back for the
        /// next Case or for Default.
        /// </summary>
        public interface ICaseProcessor<out TMatch>
        {
            MatchCase<T, TResult> Then(Func<TMatch, Option<TResult>> processMatch);
            MatchCase<T, TResult> Then(Option<TResult> result);
        }
        
        [DebuggerStepThrough]
        private class MatchedCaseProcessor<TMatch> : ICaseProcessor<TMatch>
        {
            private readonly TMatch _matchingValue;

            internal MatchedCaseProcessor(TMatch matchingValue)
            {
                _matchingValue = matchingValue;
            }

            public MatchCase<T,TResult> Then(Func<TMatch, Option<TResult>> processMatch)
            {
                return new MatchedCase(processMatch(_matchingValue));
            }

            public MatchCase<T,TResult> Then(Option<TResult> result)
            {
                return new MatchedCase(result);
            }
        }

        /// <summary>
        /// Used for a missed case and for every case after a match. Both Then overloads ignore
        /// their argument, so processMatch is never called here.
        /// </summary>
        [DebuggerStepThrough]
        private class PassThroughCaseProcessor<TMatch> : ICaseProcessor<TMatch>
        {
            private readonly MatchCase<T,TResult> _matchCase;

            public PassThroughCaseProcessor(MatchCase<T,TResult> matchCase)
            {
                _matchCase = matchCase;
            }

            public MatchCase<T, TResult> Then(Func<TMatch, Option<TResult>> processMatch)
            {
                return _matchCase;
            }

            public MatchCase<T, TResult> Then(Option<TResult> result)
            {
                return _matchCase;
            }
        }

        [DebuggerStepThrough]
        private class MatchTest : MatchCase<T, TResult>
        {
            private readonly T _matchedValue;

            public MatchTest(T matchedValue)
            {
                _matchedValue = matchedValue;
            }

            public override ICaseProcessor<TMatch> Case<TMatch>(Matcher<T, TMatch> matcher)
            {

                // Example: matching 5 with IsNull misses and returns this unchanged; IsAny then
                // hits, and its Then creates the MatchedCase that all later cases skip over.
                var match = matcher.TryMatch(_matchedValue);

                if (match.IsNotEmpty)
                    return new MatchedCaseProcessor<TMatch>(match.ValueOrDefault());

                return new PassThroughCaseProcessor<TMatch>(this);
            }

            public override Option<TResult> Default(Func<T, Option<TResult>> processDefaultCase)
            {
                return processDefaultCase(_matchedValue);
            }

            /// <summary>
            /// An unmatched chain reads as an empty option, giving the default, the fallback, or
            /// None from Map.
            /// </summary>
            public override TResult ValueOrDefault()
            {
                return default(TResult);
            }

            public override TResult ValueOrDefault(Func<TResult> produceDefaultValue)
            {
                return produceDefaultValue();
            }

            public override TResult ValueOrDefault(TResult defaultValue)
            {
                return defaultValue;   
            }

            public override Option<U> Map<U>(Func<TResult, Option<U>> operationOnOption)
            {
                return Option<U>.None();
            }

            public override bool IsNotEmpty
            {
                get { return false; }
            }
        }

        [DebuggerStepThrough]
        private class MatchedCase : MatchCase<T, TResult>
        {
            /// <summary>
            /// This may be None when Then produced None. The chain still counts as matched, so
            /// later cases stay skipped, but IsNotEmpty is false.
            /// </summary>
            private readonly Option<TResult> _result;

            public MatchedCase(Option<TResult> result)
            {
                _result = result;
            }

            public override ICaseProcessor<TMatch> Case<TMatch>(Matcher<T, TMatch> matcher)
            {
                return new PassThroughCaseProcessor<TMatch>(this);
            }

            public override Option<TResult> Default(Func<T, Option<TResult>> processDefaultCase)
            {
                return _result;
            }

            public override TResult ValueOrDefault()
            {
                return _result.ValueOrDefault();
            }

            public override TResult ValueOrDefault(Func<TResult> produceDefaultValue)
            {
                return _result.ValueOrDefault(produceDefaultValue);
            }

            public override TResult ValueOrDefault(TResult defaultValue)
            {
                return _result.ValueOrDefault(defaultValue);
            }

            public override Option<U> Map<U>(Func<TResult, Option<U>> operationOnOption)
            {
                return _result.Map(operationOnOption);
            }

            public override bool IsNotEmpty
            {
                get { return _result.IsNotEmpty; }
            }
        }
    }
}
