/*
 * Requires and Assert have empty bodies, so they never check their condition; being Conditional on
 * ASSERT_ON, calls to them and their argument expressions are dropped unless that symbol is
 * defined.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ilrun
{
    internal static class Contract
    {
        [Conditional("ASSERT_ON")]
        [DebuggerHidden, DebuggerStepThrough]
        internal static void Requires(bool condition) { 
            return;
        }

        [Conditional("ASSERT_ON")]
        [DebuggerHidden, DebuggerStepThrough]
        internal static void Assert(bool condition) { 
            return;
        }
    }
}
