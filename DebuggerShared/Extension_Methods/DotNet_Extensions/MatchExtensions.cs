/*
 * Entry point and shortcuts for the match-case chain: value.Match().For<TResult>() starts a
 * MatchCase. The Then and Default overloads accept plain results and wrap them through ToOption,
 * so a null reference result becomes None. The tuple Case overload pairs two matchers into a
 * PairMatcher so that both items of a Tuple are tested at once. PairMatcher.Or adds a second pair
 * that is tried only when the first pair fails.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class MatchExtensions
    {
        [DebuggerStepThrough]
        public static MatchPurpose<T> Match<T>(this T @this)
        {
            return new MatchPurpose<T>(@this);
        }

        [DebuggerStepThrough]
        public static MatchCase<T, TResult> Then<T, TMatch, TResult>(this MatchCase<T, TResult>.ICaseProcessor<TMatch> @this, Func<TMatch, TResult> processMatch)
        {
            return @this.Then(matcher => processMatch(matcher).ToOption());
        }

        [DebuggerStepThrough]
        public static MatchCase<T, TResult> Then<T, TMatch, TResult>(this MatchCase<T, TResult>.ICaseProcessor<TMatch> @this, Func<TResult> getResult)
        {
            return @this.Then(_ => getResult().ToOption());
        }

        [DebuggerStepThrough]
        public static Option<TResult> Default<T, TResult>(this MatchCase<T, TResult> @this, Func<T, TResult> defaultResultProducer)
        {
            return @this.Default(t => defaultResultProducer(t).ToOption());
        }

        [DebuggerStepThrough]
        public static MatchCase<T, TResult> Then<T, TMatch, TResult>(this MatchCase<T, TResult>.ICaseProcessor<TMatch> @this, TResult result)
        {
            // The result is wrapped as soon as this is called, so it is computed even when this
            // case is skipped.
            return @this.Then(result.ToOption());
        }

        [DebuggerStepThrough]
        public static MatchCase<Tuple<T1, T2>, TResult>.ICaseProcessor<Tuple<T1Match, T2Match>> Case<T1, T1Match, T2, T2Match, TResult>(this MatchCase<Tuple<T1, T2>, TResult> @this, Matcher<T1, T1Match> firstMatcher, Matcher<T2, T2Match> secondMatcher)
        {
            return @this.Case(new PairMatcher<T1, T1Match, T2, T2Match>(firstMatcher, secondMatcher));
        }

        [DebuggerStepThrough]
        public struct MatchPurpose<T>
        {
            private readonly T _matchedValue;

            public MatchPurpose(T matchedValue)
            {
                _matchedValue = matchedValue;
            }

            public MatchCase<T, TResult> For<TResult>()
            {
                return MatchCase<T, TResult>.Test(_matchedValue);
            }
        }

        [DebuggerStepThrough]
        public class PairMatcher<T1, T1Match, T2, T2Match> : Matcher<Tuple<T1,T2>, Tuple<T1Match, T2Match>>
        {
            /// <summary>
            /// Holds the whole match test, so Or can build a new PairMatcher from a lambda wrapped
            /// around this one.
            /// </summary>
            private readonly Func<Tuple<T1, T2>, Option<Tuple<T1Match, T2Match>>> _tryMatch;

            internal PairMatcher(Matcher<T1, T1Match> firstMatcher, Matcher<T2, T2Match> secondMatcher)
                : this(value => TryMatch(value, firstMatcher, secondMatcher))
            {
            }

            private PairMatcher(Func<Tuple<T1,T2>, Option<Tuple<T1Match,T2Match>>> tryMatch)
            {
                _tryMatch = tryMatch;
            }

            public Matcher<Tuple<T1, T2>, Tuple<T1Match, T2Match>> Or(Matcher<T1, T1Match> firstAltMatcher, Matcher<T2, T2Match> secondAltMatcher)
            {
                return new PairMatcher<T1, T1Match, T2, T2Match>(value =>
                {
                    // Example: for (null, "a") with the primary pair (IsNull, IsAny), the primary
                    // hits and the alternative is never tried; for ("x", "a") the primary misses
                    // and the alternative pair decides.
                    var match = TryMatch(value);
                    if (match.IsNotEmpty)
                        return match;

                    return TryMatch(value, firstAltMatcher, secondAltMatcher);
                });
            }

            protected internal override Option<Tuple<T1Match, T2Match>> TryMatch(Tuple<T1, T2> matchedValue)
            {
                return _tryMatch(matchedValue);
            }

            private static Option<Tuple<T1Match,T2Match>> TryMatch(Tuple<T1,T2> valueToMatch, Matcher<T1, T1Match> firstMatcher, Matcher<T2, T2Match> secondMatcher)
            {
                // Both matchers always run, even when the first misses. The pair matches only when
                // both hit, and the result tuple holds each matcher's own matched value.
                var firstMatch = firstMatcher.TryMatch(valueToMatch.Item1);
                var secondMatch = secondMatcher.TryMatch(valueToMatch.Item2);

                if (firstMatch.IsNotEmpty && secondMatch.IsNotEmpty)
                    return Option<Tuple<T1Match, T2Match>>.Some(Tuple.Create(firstMatch.ValueOrDefault(), secondMatch.ValueOrDefault()));

                return Option<Tuple<T1Match, T2Match>>.None();
            }
        }
    }
}
