/*
 * Runs LINQ Count, LongCount, Contains, Aggregate, Sum and Min over sequences of IWrapperWithPart
 * items, computing each answer from the items' Part values while recording a graph that links the
 * consumed items to the result. A typical method first registers how the operation is shown
 * through AuditOperationRepresentation. It then enumerates the source and builds the result with
 * Wrap. Finally it connects each source item's node, found through GetWrapperNode, to the result
 * with AddEdge or AddRealTarget. The plainer overloads pass their Enumerable operator to the
 * shared helpers WrapConsumedWithOneResult, WrapProjectedConsumedWithOneResult or
 * ConnectFirstMatchItemFromSourceToDestination, and the methods here return a one-element
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
	public static partial class EnumerableWrapperExtensions
	{
		/// <summary>
		/// Connects every wrapper in trueWrappersSource to one shared node for trueWrapper, with
		/// the edge flag set to true. The target node is only fetched or created when the first
		/// item arrives, so an empty list adds no node and no edge. The realEdges value is passed
		/// to both AddOrGetNode and AddEdge.
		/// </summary>
		static void AddWrapAllWithPredicateTrueWrappers<TSource>(System.Collections.Generic.List<IWrapper> trueWrappersSource, global::GALTEZA.IWrapper trueWrapper, bool realEdges, OperatorLambdaMetaData operatorLambdaMetaData)
		{
			FlowNode trueNode = null;
			foreach (var wrapper in trueWrappersSource)
			{
				if (trueNode == null)
					trueNode = AddOrGetNode(trueWrapper, operatorLambdaMetaData, realEdges);
				// Every edge points at the same trueNode, so n source wrappers give n edges into a
				// single node.
				AddEdge(GetWrapperNode(wrapper), trueNode, true, realEdges);
			}
		}
		/// <summary>
		/// Plain Count needs no per-item lambda, so the work goes to WrapConsumedWithOneResult with
		/// Enumerable.Count as the reducing function and null as the last argument.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<int>> WrapCount<TSource>(this System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<TSource>> source, global::GALTEZA.OperatorLambdaMetaData lambdaMetaData)
		{
#line 15668 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<TSource, int>(source, Enumerable.Count<TSource>, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// Count with a predicate evaluates the predicate once per item and counts the true
		/// results. It then links every consumed item to the count node, with edge flags that tell
		/// matches apart from non-matches.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<int>> WrapCount<TSource>(this System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<TSource>> source, System.Func<TSource, bool> predicate, global::GALTEZA.OperatorLambdaMetaData lambdaMetaData)
		{
#line 15678 "EnumerableWrapperExtensions.cs"
			      // The value 1 and ManyToOne describe the operation's shape, since many inputs
			      // feed one result. PreferDisplayConsumedItems is set on the object that
			      // AuditOperationRepresentation returns.
			      AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
			      AuditLastLambdaMetaData(lambdaMetaData);
			      // These checks run after the two audit calls, so the metadata is already
			      // recorded when a null argument makes the method throw.
			      if (source == null) throw Error.ArgumentNull(nameof(source));
			      if (predicate == null) throw Error.ArgumentNull(nameof(predicate));
			      // Adapts the user's predicate, which takes TSource, to wrappers by applying it
			      // to each wrapper's Part.
			      var wrappedLambda = new Func<IWrapperWithPart<TSource>, bool>(w => predicate(w.Part));
			      // ToArray forces a single pass, so the predicate and AuditLastSourceWrapper run
			      // once per item, in source order. Both the count and the edge loop below reuse
			      // the stored flag instead of enumerating the source a second time.
			      var allLambdas = source.Select(w => { AuditLastSourceWrapper(lambdaMetaData, w); return new { Wrapper = w, Lambda = wrappedLambda(w) }; }).ToArray();
			      // Example: for parts 3, 8 and 5 with predicate x > 4, the stored flags are
			      // false, true and true, so result is 2.
			      var result = allLambdas.Count(s => s.Lambda);
			      var lambdaWrapper = Wrap(result);
			      // The count node is always created, so an empty source still gets a node for the
			      // value 0, with no incoming edges.
			      var lambdaNode = AddNode(lambdaWrapper, lambdaMetaData, true);
			      foreach (var lambda in allLambdas)
			      {
			          var wrapperNode = GetWrapperNode(lambda.Wrapper);
			          // Items that matched get an edge with both flags true. Items that did not
			          // still get an edge, with both flags false, so every consumed item is
			          // connected to the count.
			          if (lambda.Lambda)
			              AddEdge(wrapperNode, lambdaNode, true, true);
			          else
			              AddEdge(wrapperNode, lambdaNode, false, false);
			      }
			      // The single result is returned as a one-element array so it can feed further
			      // wrapped operators.
			      return new[] { lambdaWrapper };
#line default
		}
		/// <summary>
		/// This has the same shape as the predicate-free Count, using Enumerable.LongCount so the
		/// result is typed long.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<long>> WrapLongCount<TSource>(this System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<TSource>> source, global::GALTEZA.OperatorLambdaMetaData lambdaMetaData)
		{
#line 15701 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<TSource, long>(source, Enumerable.LongCount<TSource>, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// This follows the predicate Count overload step for step, but the result is typed long.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<long>> WrapLongCount<TSource>(this System.Collections.Generic.IEnumerable<global::GALTEZA.IWrapperWithPart<TSource>> source, System.Func<TSource, bool> predicate, global::GALTEZA.OperatorLambdaMetaData lambdaMetaData)
		{
#line 15711 "EnumerableWrapperExtensions.cs"
			      AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
			      AuditLastLambdaMetaData(lambdaMetaData);
			      if (source == null) throw Error.ArgumentNull(nameof(source));
			      if (predicate == null) throw Error.ArgumentNull(nameof(predicate));
			      var wrappedLambda = new Func<IWrapperWithPart<TSource>, bool>(w => predicate(w.Part));
			      var allLambdas = source.Select(w => { AuditLastSourceWrapper(lambdaMetaData, w); return new { Wrapper = w, Lambda = wrappedLambda(w) }; }).ToArray();
			      // Count yields an int, which widens implicitly to long here so that Wrap
			      // produces an IWrapperWithPart<long> matching the return type.
			      long result = allLambdas.Count(s => s.Lambda);
			      var lambdaWrapper = Wrap(result);
			      var lambdaNode = AddNode(lambdaWrapper, lambdaMetaData, true);
			      foreach (var lambda in allLambdas)
			      {
			          var wrapperNode = GetWrapperNode(lambda.Wrapper);
			          if (lambda.Lambda)
			              AddEdge(wrapperNode, lambdaNode, true, true);
			          else
			              AddEdge(wrapperNode, lambdaNode, false, false);
			      }
			      return new[] { lambdaWrapper };
#line default
		}
		/// <summary>
		/// Contains stops at the first item whose Part equals value. Items scanned before that
		/// point are recorded as leading to false.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<bool>> WrapContains<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, TSource value, OperatorLambdaMetaData operatorLambdaMetaData)
		{
#line 15752 "EnumerableWrapperExtensions.cs"
			      // This overload registers ConsumedProduced with 0, while the comparer overload
			      // registers ConsumedWithResultsProduced with 1.
			      AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;
			      if (source == null)
			          throw new ArgumentNullException(nameof(source));
			      // falseWrapper is built before the scan because the passed-over items are handed
			      // to AddNodesForFalseWrappers with it in both outcomes.
			      var falseWrapper = Wrap(false);
			      var falseWrappersSource = new List<IWrapper>();
			      foreach (var w in source)
			      {
			          // Unqualified Equals resolves to the static object.Equals. It treats two
			          // nulls as equal and otherwise calls the item's own Equals, boxing value
			          // types.
			          if (Equals(w.Part, value))
			          {
			              // On a match, the earlier items are handed over with the flag false.
			              // Example: searching parts 1, 2 and 3 for 2, item 1 is listed, item 2
			              // matches and becomes the true result, and item 3 is never enumerated.
			              AddNodesForFalseWrappers<TSource>(falseWrappersSource, falseWrapper, false, operatorLambdaMetaData);
			              // The true wrapper is built with w as its second argument, tying the
			              // result to the matching item before AddRealTarget links them.
			              var trueWrapper = Wrap(true, w);
			              AddRealTarget(GetWrapperNode(w), trueWrapper, operatorLambdaMetaData, true);
			              return new[] { trueWrapper };
			          }
			          falseWrappersSource.Add(w);
			      }
			      // When nothing matches, every scanned item is passed with the flag true, and
			      // false is returned. For an empty source the list is empty and falseWrapper is
			      // returned as is.
			      AddNodesForFalseWrappers<TSource>(falseWrappersSource, falseWrapper, true, operatorLambdaMetaData);
			      return new[] { falseWrapper };
#line default
		}
		/// <summary>
		/// This works like the overload above, except that equality comes from the given comparer.
		/// A null comparer falls back to EqualityComparer&lt;TSource&gt;.Default before the source
		/// is checked.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<bool>> WrapContains<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, TSource value, IEqualityComparer<TSource> comparer, OperatorLambdaMetaData operatorLambdaMetaData)
		{
#line 15777 "EnumerableWrapperExtensions.cs"
			      AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;
			      if (comparer == null)
			          comparer = EqualityComparer<TSource>.Default;
			      if (source == null)
			          throw new ArgumentNullException(nameof(source));
			      var falseWrapper = Wrap(false);
			      var falseWrappersSource = new List<IWrapper>();
			      foreach (var w in source)
			      {
			          if (comparer.Equals(w.Part, value))
			          {
			              AddNodesForFalseWrappers<TSource>(falseWrappersSource, falseWrapper, false, operatorLambdaMetaData);
			              var trueWrapper = Wrap(true, w);
			              AddRealTarget(GetWrapperNode(w), trueWrapper, operatorLambdaMetaData, true);
			              return new[] { trueWrapper };
			          }
			          falseWrappersSource.Add(w);
			      }
			      AddNodesForFalseWrappers<TSource>(falseWrappersSource, falseWrapper, true, operatorLambdaMetaData);
			      return new[] { falseWrapper };
#line default
		}
		/// <summary>
		/// Aggregate without a seed wraps func so that every combining step records the consumed
		/// item and the running value. The graph is built once Enumerable.Aggregate returns.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<TSource>> WrapAggregate<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TSource, TSource> func, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15809 "EnumerableWrapperExtensions.cs"
			      AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
			      // Each entry pairs a consumed item with the accumulated value just after that
			      // item was folded in.
			      var sourceWithResult = new List<Tuple<IWrapperWithPart<TSource>, TSource>>();
			      Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> wrappedFunc = (w1, w2) =>
			      {
			          AuditLastSourceWrapper(lambdaMetaData, w2);
			          // The first call receives elements one and two, so element one never appears
			          // as w2. It is added once here with default(TSource) as its value. Example:
			          // for parts 1, 2 and 3 with addition, the entries are (item1, 0), (item2, 3)
			          // and (item3, 6).
			          if (!sourceWithResult.Any())
			              sourceWithResult.Add(new Tuple<IWrapperWithPart<TSource>, TSource>(w1, default(TSource)));
			          // The combined wrapper takes w2, the item just consumed, as its second Wrap
			          // argument.
			          var combined = Wrap(func(w1.Part, w2.Part), w2);
			          sourceWithResult.Add(new Tuple<IWrapperWithPart<TSource>, TSource>(w2, combined.Part));
			          return combined;
			      };
			      // Enumerable.Aggregate without a seed throws InvalidOperationException on an
			      // empty source. With one element func is never called, so that element's wrapper
			      // is returned and sourceWithResult stays empty.
			      var result = source.Aggregate(wrappedFunc);
			      // Targets are added only after aggregation, since the final result wrapper
			      // exists only then. Each target carries that step's intermediate value.
			      foreach (var tuple in sourceWithResult)
			          AddRealTarget(GetWrapperNode(tuple.Item1), result, lambdaMetaData, tuple.Item2);
			      return new[] { result };
#line default
		}
		/// <summary>
		/// Seeded Aggregate records each step the same way. The seed is wrapped with no source
		/// wrapper, so it forms the starting accumulator.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<TAccumulate>> WrapAggregate<TSource, TAccumulate>(this IEnumerable<IWrapperWithPart<TSource>> source, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> func, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15831 "EnumerableWrapperExtensions.cs"
			      AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
			      var sourceWithResult = new List<Tuple<IWrapperWithPart<TSource>, TAccumulate>>();
			      Func<IWrapperWithPart<TAccumulate>, IWrapperWithPart<TSource>, IWrapperWithPart<TAccumulate>> wrappedFunc = (accumulate, s) =>
			      {
			          AuditLastSourceWrapper(lambdaMetaData, s);
			          // Example: with seed 10 and parts 1 and 2 under addition, the entries are
			          // (item1, 11) and (item2, 13), and result.Part is 13.
			          var combine = Wrap(func(accumulate.Part, s.Part), s);
			          sourceWithResult.Add(new Tuple<IWrapperWithPart<TSource>, TAccumulate>(s, combine.Part));
			          return combine;
			      };
			      var wrappedSeed = Wrap(seed);
			      // On an empty source, Aggregate returns wrappedSeed unchanged and the loop below
			      // adds no targets.
			      var result = source.Aggregate(wrappedSeed, wrappedFunc);
			      foreach (var tuple in sourceWithResult)
			          AddRealTarget(GetWrapperNode(tuple.Item1), result, lambdaMetaData, tuple.Item2);
			      return new[] { result };
#line default
		}
		/// <summary>
		/// This is seeded Aggregate followed by a result selector. Edges from the func steps use
		/// lambda index 0 and the selector's edge uses index 1, each through a new
		/// OperatorLambdaMetaData.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<TAccumulate>> WrapAggregate<TSource, TAccumulate, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> func, Func<TAccumulate, TResult> resultSelector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15853 "EnumerableWrapperExtensions.cs"
			      AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 2, OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
			      var sourceWithResult = new List<Tuple<IWrapperWithPart<TSource>, TAccumulate>>();
			      Func<IWrapperWithPart<TAccumulate>, IWrapperWithPart<TSource>, IWrapperWithPart<TAccumulate>> wrappedFunc = (a, s) =>
			      {
			          AuditLastSourceWrapper(lambdaMetaData, s);
			          var combine = Wrap(func(a.Part, s.Part), s);
			          sourceWithResult.Add(new Tuple<IWrapperWithPart<TSource>, TAccumulate>(s, combine.Part));
			          return combine;
			      };
			      // The seed is wrapped without a source wrapper, as in the seeded overload above.
			      var wrappedSeed = Wrap(seed);
			      var result = source.Aggregate(wrappedSeed, wrappedFunc);
			      foreach (var tuple in sourceWithResult)
			          AddRealTarget(GetWrapperNode(tuple.Item1), result, new OperatorLambdaMetaData(lambdaMetaData, 0), tuple.Item2);
			      var resultNode = AddOrGetNode(result, new OperatorLambdaMetaData(lambdaMetaData, 0), true);//an empty source leaves the seed with no node yet
			      // Example: with seed 0, parts 2 and 3 under addition and selector x => x * 10,
			      // result.Part is 5 and projected.Part is 50, linked from the accumulator node.
			      var projected = Wrap(resultSelector(result.Part), result);
			      AddRealTarget(resultNode, projected, new OperatorLambdaMetaData(lambdaMetaData, 1), projected.Part);
			      // The returned sequence holds the accumulator wrapper result. The selector's
			      // output appears only as projected in the graph.
			      return new[] { result };
#line default
		}
		/// <summary>
		/// Each predicate-free Sum hands its element type's Enumerable.Sum overload to
		/// WrapConsumedWithOneResult. For int, Enumerable.Sum throws OverflowException when the
		/// total leaves the type's range.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<int>> WrapSum(this IEnumerable<IWrapperWithPart<int>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15919 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<int, int>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// The nullable Enumerable.Sum overloads skip null elements, so an empty or all-null source
		/// sums to 0 rather than null.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<int?>> WrapSum(this IEnumerable<IWrapperWithPart<int?>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15929 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<int?, int?>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// As with int, the long Enumerable.Sum runs checked and throws OverflowException on
		/// overflow.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<long>> WrapSum(this IEnumerable<IWrapperWithPart<long>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15939 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<long, long>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<long?>> WrapSum(this IEnumerable<IWrapperWithPart<long?>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15949 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<long?, long?>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// Float and double sums do not throw on overflow; they reach infinity instead.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<float>> WrapSum(this IEnumerable<IWrapperWithPart<float>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15959 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<float, float>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<float?>> WrapSum(this IEnumerable<IWrapperWithPart<float?>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15969 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<float?, float?>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<double>> WrapSum(this IEnumerable<IWrapperWithPart<double>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15979 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<double, double>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<double?>> WrapSum(this IEnumerable<IWrapperWithPart<double?>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15989 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<double?, double?>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// The decimal Enumerable.Sum throws OverflowException when the total exceeds decimal's
		/// range.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<decimal>> WrapSum(this IEnumerable<IWrapperWithPart<decimal>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 15999 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<decimal, decimal>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<decimal?>> WrapSum(this IEnumerable<IWrapperWithPart<decimal?>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16009 "EnumerableWrapperExtensions.cs"
			return WrapConsumedWithOneResult<decimal?, decimal?>(source, Enumerable.Sum, lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, null);
#line default
		}
		/// <summary>
		/// Sum with a selector projects each item through selector before summing, using
		/// WrapProjectedConsumedWithOneResult with ConsumedWithResultsProduced. The cast gives the
		/// null final argument a concrete delegate type.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<int>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16049 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, int>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		/// <summary>
		/// Nullable selector results follow Enumerable.Sum's rule: nulls are skipped and an
		/// all-null projection sums to 0.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<int?>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int?> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16059 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, int?>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<long>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, long> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16069 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, long>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<long?>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, long?> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16079 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, long?>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<float>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, float> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16089 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, float>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<float?>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, float?> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16099 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, float?>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		/// <summary>
		/// The double and float selector overloads share the same pattern. Only the selector's
		/// return type and the matching Sum overload differ.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<double>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, double> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16109 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, double>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<double?>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, double?> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16119 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, double?>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<decimal>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, decimal> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16129 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, decimal>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		public static IEnumerable<IWrapperWithPart<decimal?>> WrapSum<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, decimal?> selector, OperatorLambdaMetaData lambdaMetaData)
		{
#line 16139 "EnumerableWrapperExtensions.RepetitiveArgumentTypes.cs"
			return WrapProjectedConsumedWithOneResult<TSource, decimal?>(source, Enumerable.Sum, selector, lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, (Func<IEnumerable<IWrapperWithPart<TSource>>>)null);
#line default
		}
		/// <summary>
		/// Min passes a lambda that calls Min on what the helper supplies, and the helper returns
		/// the wrapped result.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<int>> WrapMin(this IEnumerable<IWrapperWithPart<int>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 18595 "EnumerableWrapperExtensions.cs"
			return ConnectFirstMatchItemFromSourceToDestination<int>(source, s => s.Min(), ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
#line default
		}
		/// <summary>
		/// This is the nullable int variant of the same call, with int? as the helper's type
		/// argument.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<int?>> WrapMin(this IEnumerable<IWrapperWithPart<int?>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 18605 "EnumerableWrapperExtensions.cs"
			return ConnectFirstMatchItemFromSourceToDestination<int?>(source, s => s.Min(), ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
#line default
		}
		/// <summary>
		/// This is the long variant, following the same pattern as the int overload.
		/// </summary>
		public static IEnumerable<IWrapperWithPart<long>> WrapMin(this IEnumerable<IWrapperWithPart<long>> source, OperatorLambdaMetaData lambdaMetaData)
		{
#line 18615 "EnumerableWrapperExtensions.cs"
			return ConnectFirstMatchItemFromSourceToDestination<long>(source, s => s.Min(), ExtensionRepresentationType.ConsumedProduced, lambdaMetaData);
#line default
		}
	}
}
