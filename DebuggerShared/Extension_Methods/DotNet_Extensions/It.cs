/*
 * Builds basic matchers for the match-case chain. IsNull and IsAny take a receiver whose value
 * only fixes T, and Filter narrows an existing matcher with a predicate. Each wraps a lambda in
 * DelegatingMatcher, whose TryMatch simply calls it.
 */
using System;
using System.Diagnostics;
using DebuggerShared.Extension_Methods.DotNet_Extensions;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class It
    {
        [DebuggerStepThrough]
        public static Matcher<T, T> IsNull<T>(this T @this)
        {
            // A hit is Some holding null, so the option is non-empty even though its value is
            // null.
            return new DelegatingMatcher<T,T>(value => value.ToOption(v => v == null));
        }

        [DebuggerStepThrough]
        public static Matcher<T,T> IsAny<T>(this T @this)
        {
            return new DelegatingMatcher<T, T>(value => Option<T>.Some(value));
        }

        [DebuggerStepThrough]
        public static Matcher<T, TMatch> Filter<T, TMatch>(this Matcher<T, TMatch> @this, Func<TMatch, bool> filter)
        {
            // The inner matcher runs first, and the predicate sees only its matched value; an
            // inner miss or a false predicate both give None.
            return new DelegatingMatcher<T, TMatch>(value => @this.TryMatch(value).Map(matchingValue => matchingValue.ToOption(filter)));
        }

        [DebuggerStepThrough]
        private class DelegatingMatcher<T, TMatch> : Matcher<T, TMatch>
        {
            private readonly Func<T, Option<TMatch>> _matchFunc;

            public DelegatingMatcher(Func<T, Option<TMatch>> matchFunc)
            {
                _matchFunc = matchFunc;
            }

            protected internal override Option<TMatch> TryMatch(T matchedValue)
            {
                return _matchFunc(matchedValue);
            }
        }
    }
}
