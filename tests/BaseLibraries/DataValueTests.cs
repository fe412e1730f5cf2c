using System;
using System.Collections.Generic;
using System.Linq;
using DataValueSharedInterfaces;
using ProfilingServerShared;
using Xunit;

namespace Tests.BaseLibraries
{
    /// <summary>
    /// Values that stand in for what the debugger could not give, and the helpers that rebuild
    /// traced primitive values.
    /// </summary>
    public class DataValueTests
    {
        [Fact]
        public void AnInvalidValueKeepsItsErrorWhenRenamed()
        {
            var value = new InvalidDataValue("x", "Evaluation timed out", "internal", hasTimedOut: true, requiresAllThreadsToRun: true, hasThrownException: true);

            var renamed = (InvalidDataValue)value.ChangeDisplayName("y");

            Assert.Equal("y", renamed.DisplayName);
            Assert.Equal("Evaluation timed out", renamed.ToString());
            Assert.Equal("internal", renamed.InternalName);
            Assert.True(renamed.HasTimedOut && renamed.RequiresAllThreadsToRun && renamed.HasThrownException);
        }

        [Fact]
        public void BlankValuesHaveNothingBelowThem()
        {
            IDataValue value = new InvalidDataValue("x", "error", "x");

            Assert.Same(MissingDataValue.Instance, value.GetMemberForComparison("Length"));
            Assert.Same(value, value.CastTo("System.String"));
            Assert.Equal(0, value.DataMembers.Count);
            Assert.Empty(value.DataMembers);
            Assert.False(value.HasDataMembers);
            Assert.Equal("", MissingDataValue.Instance.DisplayName);
        }

        [Fact]
        public void TracedPrimitivesAreRebuiltFromTheirParts()
        {
            var bits = decimal.GetBits(-1234.5678m);
            Assert.Equal(-1234.5678m, PrimitiveTypeTraceHelper.TurnToDecimal(bits[0], bits[1], bits[2], bits[3]));

            var utc = new DateTime(2020, 2, 29, 13, 14, 15, DateTimeKind.Utc);
            var rebuilt = PrimitiveTypeTraceHelper.TurnToDateTime((ulong)utc.ToBinary());
            Assert.Equal(utc, rebuilt);
            Assert.Equal(DateTimeKind.Utc, rebuilt.Kind);
        }

        [Fact]
        public void StringsBecomeCSharpLiterals()
        {
            Assert.Equal("\"a\\\"b\\\\c\\n\\t'\"".Replace("'", "\\'"), Utils.ToLiteral("a\"b\\c\n\t'"));
        }

        [Fact]
        public void DictionaryHelpers()
        {
            var calls = 0;
            var cache = new Dictionary<string, int>();
            Assert.Equal(3, cache.GetOrCreateValue("abc", key => { calls++; return key.Length; }));
            Assert.Equal(3, cache.GetOrCreateValue("abc", key => { calls++; return 0; }));
            Assert.Equal(1, calls);
            Assert.Equal(7, cache.GetValueOrFallback("missing", 7));

            var merged = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }.Merge(new Dictionary<string, int> { { "b", 3 } });
            Assert.Equal(new[] { 1, 3 }, merged.OrderBy(kv => kv.Key).Select(kv => kv.Value));

            Assert.True(DictionaryExtensions.DictionaryEquals(merged, new Dictionary<string, int> { { "b", 3 }, { "a", 1 } }));
            Assert.False(DictionaryExtensions.DictionaryEquals(merged, new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }));
        }
    }
}
