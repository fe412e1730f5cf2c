/*
 * Builds pattern-matching predicates over Roslyn symbols. Is<T> yields a matcher that succeeds
 * when a symbol is of type T and passes an optional guard, producing the typed symbol as an
 * option. Or and OrNull combine that test with a second type test or a null check, giving an
 * untyped ISymbol matcher. Matching runs through the TryMatch override of the base matcher's hook.
 */
using System;
using System.Diagnostics;
using DebuggerShared.Extension_Methods;
using DotNet_Extensions = DebuggerShared.Extension_Methods.DotNet_Extensions;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class Symbol
    {
        [DebuggerStepThrough]
        public static Matcher<TMatch> Is<TMatch>() where TMatch : ISymbol
        {
            // The guard accepts everything, so only the type test applies.
            return new Matcher<TMatch>(_ => true);
        }
        [DebuggerStepThrough]
        public static Matcher<TMatch> Is<TMatch>(Func<TMatch, bool> guard) where TMatch : ISymbol
        {
            return new Matcher<TMatch>(guard);
        }

        [DebuggerStepThrough]
        public class Matcher<TMatch> : DotNet_Extensions.Matcher<ISymbol, TMatch> where TMatch: ISymbol
        {
            private readonly Func<TMatch, bool> _guard;

            public Matcher(Func<TMatch, bool> guard)
            {
                _guard = guard;
            }

            public Matcher<ISymbol> Or<TAlternative>() where TAlternative : ISymbol
            {
                // The combined matcher is typed as ISymbol, so a successful match yields the
                // symbol only as ISymbol, not as TMatch.
                return new Matcher<ISymbol>(instance => TryMatchImplementation<TMatch>(instance, _guard).IsNotEmpty || instance is TAlternative);
            }

            public Matcher<ISymbol> Or<TAlternative>(Func<TAlternative, bool> guard) where TAlternative : ISymbol
            {
                return new Matcher<ISymbol>(instance => TryMatchImplementation<TMatch>(instance, _guard).IsNotEmpty || TryMatchImplementation<TAlternative>(instance, guard).IsNotEmpty);
            }
            
            public Matcher<ISymbol> OrNull()
            {
                return new Matcher<ISymbol>(instance => TryMatchImplementation<TMatch>(instance, _guard).IsNotEmpty || instance == null);
            }

            protected internal override DotNet_Extensions.Option<TMatch> TryMatch(ISymbol matchedValue)
            {
                return TryMatchImplementation<TMatch>(matchedValue, _guard);

            }

            private static DotNet_Extensions.Option<T> TryMatchImplementation<T>(ISymbol matchedValue, Func<T, bool> guard) where T : ISymbol
            {
                // The guard is invoked only for values that pass the type test; every other value
                // yields None.
                if (matchedValue is T)
                {
                    var value = (T)matchedValue;
                    if (guard(value))
                    {
                        return DotNet_Extensions.Option<T>.Some(value);
                    }
                }
                return DotNet_Extensions.Option<T>.None();
            }
        }
    }
}
