/*
 * Bridges plain values and options. ToOption decides emptiness by null for reference and interface
 * types, or by a guard when one is given. The Map and MapFromValue helpers lift ordinary functions
 * so their results are wrapped in the same way.
 */
using System;
using System.Diagnostics;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class OptionExtensions
    {
        [DebuggerStepThrough]
        public static Option<U> Map<T, U>(this Option<T> @this, Func<T, U> operationOnValue)
        {
            return @this.Map(t => operationOnValue(t).ToOption());
        }

        [DebuggerStepThrough]
        public static Option<U> MapFromValue<T, U>(this T @this, Func<T, U> operationOnValue) where T:class
        {
            return @this.ToOption().Map(t => operationOnValue(t).ToOption());
        }

        [DebuggerStepThrough]
        public static Option<T> MapFromValue<T>(this T @this, Action<T> operationOnValue) where T : class
        {
            var result = @this.ToOption();

            // The action runs only for a non-null receiver, and the option is returned in either
            // case so the chain can continue.
            if (result.IsNotEmpty)
                operationOnValue(result.ValueOrDefault());

            return result;
        }

        [DebuggerStepThrough]
        public static Option<U> Map<T, U>(this Option<T> @this, Func<T, U> operationOnValue, Func<U, bool> validResultGuard)
        {
            return @this.Map(t => operationOnValue(t).ToOption(validResultGuard));
        }

        [DebuggerStepThrough]
        public static Option<T> ToOption<T>(this T @this)
        {
            // Value types always give Some. This includes Nullable<T>, which is a struct, so a
            // null int? becomes Some rather than None.
            if (typeof(T).IsClass || typeof(T).IsInterface)
                return @this.ToOption(t => t != null);

            return Option<T>.Some(@this);
        }

        [DebuggerStepThrough]
        public static Option<T> ToOption<T>(this T @this, Func<T, bool> validValueGuard)
        {
            return !validValueGuard(@this) ? Option<T>.None() : Option<T>.Some(@this);
        }
    }
}
