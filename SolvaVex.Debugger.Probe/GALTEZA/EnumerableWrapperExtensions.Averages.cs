/*
 * Provides WrapAverage overloads for long, float, double and decimal selectors and their nullable
 * forms, each passing the wrapped source, the selector and the operator metadata to
 * WrapProjectedConsumedWithOneResult together with Enumerable.Average and one shared
 * representation type. The generic arguments fix which Enumerable.Average overload the method
 * group binds to, and so the element type of the single result wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
namespace GALTEZA {	
	public static partial class EnumerableWrapperExtensions {
		/// <summary>
		/// Shared by every overload below, so changing it changes how all eight Average forms are
		/// represented in the graph.
		/// </summary>
		const ExtensionRepresentationType AverageRepresentationType = ExtensionRepresentationType.ConsumedWithResultsProduced;

		/// <summary>
		/// Long values average to double, as Enumerable.Average does for long; for example selector
		/// values 1 and 2 give 1.5, not a truncated long.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<double>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int64> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, Int64, double>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		/// <summary>
		/// Enumerable.Average over nullable values skips nulls and yields null when no value
		/// remains, so the result wrapper can hold null.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<double?>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, Int64?> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, Int64?, double?>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		/// <summary>
		/// Float input keeps a float result rather than widening to double.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<float>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, float> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, float, float>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		public static IEnumerable<IWrapperWithPart<float?>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, float?> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, float?, float?>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		public static IEnumerable<IWrapperWithPart<double>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, double> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, double, double>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		public static IEnumerable<IWrapperWithPart<double?>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, double?> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, double?, double?>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		/// <summary>
		/// Decimal input averages in decimal, keeping decimal precision in the single result.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<decimal>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, decimal> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, decimal, decimal>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}

		public static IEnumerable<IWrapperWithPart<decimal?>> WrapAverage<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, decimal?> selector, OperatorLambdaMetaData lambdaMetaData) {
			return WrapProjectedConsumedWithOneResult<TSource, decimal?, decimal?>(source, Enumerable.Average, selector, lambdaMetaData, AverageRepresentationType);
		}
	}	
}
