/*
 * Wraps the LINQ Min, Max and Average aggregates for sequences of IWrapperWithPart items, with one
 * overload per element type the Enumerable methods support. Each overload passes the source, the
 * matching Enumerable method group, a representation tag and the operator metadata to a shared
 * helper in the same partial class. Most Min and Max overloads call
 * ConnectFirstMatchItemFromSourceToDestination, while the Average overloads and the Single? form
 * of Max call WrapConsumedWithOneResult or WrapProjectedConsumedWithOneResult. Overloads without a
 * selector pass ConsumedProduced; overloads with a selector pass ConsumedWithResultsProduced and
 * hand the selector on as well. No method keeps state or adds logic of its own, so how empty or
 * null input behaves comes from the chosen Enumerable overload and the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALTEZA
{
    #region Methods
    partial class EnumerableWrapperExtensions
    {
        #region Aggregates
        #region Min
        /// <summary>
        /// The Enumerable.Min method group converts to the delegate the helper expects, which for
        /// Int64? parts is the nullable overload. That overload skips nulls, so {null, 7, 3} gives
        /// 3, and it returns null when the sequence is empty or holds only nulls.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Int64?>> WrapMin(this IEnumerable<IWrapperWithPart<Int64?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            // Every overload in this file that takes no selector passes ConsumedProduced, and
            // every selector overload passes ConsumedWithResultsProduced, so the tag tells the two
            // shapes of call apart.
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// For Double parts, Enumerable.Min throws InvalidOperationException on an empty sequence.
        /// It returns NaN as soon as any element is NaN, so {2.0, NaN, 1.0} gives NaN rather than
        /// 1.0.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double>> WrapMin(this IEnumerable<IWrapperWithPart<Double>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// The nullable Double form skips null parts, so {null, 2.5} gives 2.5. An empty or
        /// all-null source gives null instead of throwing.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double?>> WrapMin(this IEnumerable<IWrapperWithPart<Double?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single>> WrapMin(this IEnumerable<IWrapperWithPart<Single>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single?>> WrapMin(this IEnumerable<IWrapperWithPart<Single?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// Decimal has no NaN, so the smallest value is returned as it is. An empty source still
        /// throws InvalidOperationException because this element type is not nullable.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Decimal>> WrapMin(this IEnumerable<IWrapperWithPart<Decimal>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Decimal?>> WrapMin(this IEnumerable<IWrapperWithPart<Decimal?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// This generic form binds for part types without a dedicated overload, such as String.
        /// Ordering uses Comparer&lt;TSource&gt;.Default, so a type that implements neither
        /// IComparable&lt;T&gt; nor IComparable fails with an exception once two elements are
        /// compared. For a reference type, an empty source gives null instead of throwing.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// Selector overloads accept parts of any type and compare the projected Int32 values, so
        /// the returned wrapper's type follows the selector rather than TSource. For example, parts
        /// "ab" and "c" with s =&gt; s.Length give 1.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Int32>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int32> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        /// <summary>
        /// Null projections are skipped, so selector results null, 5, 2 give 2. If every projection
        /// is null, or the source is empty, the result is null.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Int32?>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int32?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int64>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int64> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int64?>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int64?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Single> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single?>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Single?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Double>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Double> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Double?>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Double?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Decimal>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Decimal> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        /// <summary>
        /// With Decimal? projections, nulls are skipped and an empty source yields null, whereas
        /// the non-nullable Decimal selector overload above it throws on empty.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Decimal?>> WrapMin<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource,
            Decimal?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        /// <summary>
        /// This generic selector form binds when the projection type has no dedicated overload.
        /// Projected values are ordered by Comparer&lt;TResult&gt;.Default, so selecting a DateTime
        /// field returns the earliest date, not the part that held it.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TResult>> WrapMin<TSource, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TResult> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Min, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }
        #endregion

        #region Max
        
        /// <summary>
        /// Max follows the same pattern as Min, with Enumerable.Max as the method group. For Int32
        /// parts, {4, 9, 1} gives 9, and an empty source throws InvalidOperationException.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Int32>> WrapMax(this IEnumerable<IWrapperWithPart<Int32>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int32?>> WrapMax(this IEnumerable<IWrapperWithPart<Int32?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int64>> WrapMax(this IEnumerable<IWrapperWithPart<Int64>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int64?>> WrapMax(this IEnumerable<IWrapperWithPart<Int64?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// For Double, Enumerable.Max treats NaN as smaller than every number, so {NaN, 3.0} gives
        /// 3.0 and only an all-NaN source gives NaN. Min handles NaN the opposite way.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double>> WrapMax(this IEnumerable<IWrapperWithPart<Double>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Double?>> WrapMax(this IEnumerable<IWrapperWithPart<Double?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single>> WrapMax(this IEnumerable<IWrapperWithPart<Single>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// Unlike the other Max overloads, this one calls WrapConsumedWithOneResult, the helper the
        /// selector-free Average overloads use. That call takes the metadata before the
        /// representation tag, so the argument order differs from the neighbouring calls. Nulls are
        /// skipped, and an empty or all-null source gives null.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Single?>> WrapMax(this IEnumerable<IWrapperWithPart<Single?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Max, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        public static IEnumerable<IWrapperWithPart<Decimal>> WrapMax(this IEnumerable<IWrapperWithPart<Decimal>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Decimal?>> WrapMax(this IEnumerable<IWrapperWithPart<Decimal?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        /// <summary>
        /// This is the generic Max fallback, ordered by Comparer&lt;TSource&gt;.Default. For
        /// reference types, null elements are skipped, so {null, "b", "a"} gives "b".
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int32>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int32> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int32?>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int32?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int64>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int64> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Int64?>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int64?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Single> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Single?>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Single?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Double>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Double> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Double?>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Double?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Decimal>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Decimal> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<Decimal?>> WrapMax<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Decimal?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }

        /// <summary>
        /// Projected values are compared with Comparer&lt;TResult&gt;.Default, and the result is
        /// the largest projection rather than the part that produced it: parts "ab" and "c" with s
        /// =&gt; s.Length give 2, not "ab".
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TResult>> WrapMax<TSource, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TResult> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return ConnectFirstMatchItemFromSourceToDestination(source, Enumerable.Max, selector, ExtensionRepresentationType.ConsumedWithResultsProduced, lambdaMetaData);
        }
        #endregion

        #region Average
        /// <summary>
        /// Average uses WrapConsumedWithOneResult rather than the helper most Min and Max overloads
        /// use. An average is often a value absent from the source: Int32 parts 1 and 2 give 1.5,
        /// typed Double. An empty source throws InvalidOperationException.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double>> WrapAverage(this IEnumerable<IWrapperWithPart<Int32>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        /// <summary>
        /// Int32? parts skip nulls, so {1, null, 4} averages only 1 and 4, giving 2.5. An empty or
        /// all-null source gives null.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double?>> WrapAverage(this IEnumerable<IWrapperWithPart<Int32?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        /// <summary>
        /// Int64 parts are summed with overflow checking before the division, so two values of
        /// Int64.MaxValue throw OverflowException instead of averaging to Int64.MaxValue.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double>> WrapAverage(this IEnumerable<IWrapperWithPart<Int64>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        public static IEnumerable<IWrapperWithPart<Double?>> WrapAverage(this IEnumerable<IWrapperWithPart<Int64?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        /// <summary>
        /// Single parts average to Single, while the integer overloads widen to Double, so {1f, 2f}
        /// gives 1.5f.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Single>> WrapAverage(this IEnumerable<IWrapperWithPart<Single>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        public static IEnumerable<IWrapperWithPart<Single?>> WrapAverage(this IEnumerable<IWrapperWithPart<Single?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        public static IEnumerable<IWrapperWithPart<Double>> WrapAverage(this IEnumerable<IWrapperWithPart<Double>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        public static IEnumerable<IWrapperWithPart<Double?>> WrapAverage(this IEnumerable<IWrapperWithPart<Double?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        /// <summary>
        /// Decimal averages stay Decimal and keep exact decimal digits, so {0.1m, 0.2m} gives 0.15m
        /// with no binary rounding.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Decimal>> WrapAverage(this IEnumerable<IWrapperWithPart<Decimal>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        public static IEnumerable<IWrapperWithPart<Decimal?>> WrapAverage(this IEnumerable<IWrapperWithPart<Decimal?>> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapConsumedWithOneResult(source, Enumerable.Average, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced);
        }

        /// <summary>
        /// Each part is projected to Int32 and the projections are averaged to Double, so parts
        /// "ab" and "c" with s =&gt; s.Length give 1.5. WrapProjectedConsumedWithOneResult receives
        /// the selector along with the Enumerable.Average method group, which
        /// WrapConsumedWithOneResult does not.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int32> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapProjectedConsumedWithOneResult(source, Enumerable.Average, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced);
        }

        /// <summary>
        /// Null projections are left out of both the sum and the count, so results 4, null, 2 give
        /// 3.0. A source whose projections are all null, or an empty source, gives null.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<Double?>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int32?> selector, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapProjectedConsumedWithOneResult(source, Enumerable.Average, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced);
        }
        #endregion
        #endregion
    }
    #endregion
}
