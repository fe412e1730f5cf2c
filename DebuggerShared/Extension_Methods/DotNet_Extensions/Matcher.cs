/*
 * Base matcher: TryMatch gives Some holding the extracted value on a match, and None otherwise.
 */
using System.Diagnostics;
using DebuggerShared.Extension_Methods.DotNet_Extensions;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    [DebuggerStepThrough]
    public abstract class Matcher<T, TMatch>
    {
        protected internal abstract Option<TMatch> TryMatch(T matchedValue);
    }
}
