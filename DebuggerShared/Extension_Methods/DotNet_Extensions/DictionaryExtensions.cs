/*
 * Wraps TryGetValue so that a dictionary lookup yields an Option: Some with the value when the key
 * exists, None otherwise.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class DictionaryExtensions
    {
        public static Option<TValue> GetIfAny<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key)
        {
            TValue value;
            return @this.TryGetValue(key, out value) ? Option<TValue>.Some(value) : Option<TValue>.None();
        }
    }
}
