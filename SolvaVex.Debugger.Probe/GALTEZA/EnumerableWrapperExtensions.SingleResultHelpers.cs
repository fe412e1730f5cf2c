/*
 * Turns a LINQ operator that folds a whole sequence into one value into graph edges. That value is
 * a found item, an aggregate or a projection of one. Each helper audits the operation as
 * many-to-one, reads the wrappers once into an array, runs the operator over their parts and
 * returns a one-element sequence holding the result's wrapper. Edges run from the matching
 * wrapper's node, or from every source node, to that wrapper. When nothing matches, the result
 * becomes a lone node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
namespace GALTEZA {	
	public static partial class EnumerableWrapperExtensions {
		/// <summary>
		/// Used where the operator returns one of the source's own items: the first wrapper whose
		/// part equals what was found is taken as its origin and gets the only edge.
		/// </summary>
		private static IEnumerable<IWrapperWithPart<TItem>> ConnectFirstMatchItemFromSourceToDestination<TItem>(this IEnumerable<IWrapperWithPart<TItem>> source, Func<IEnumerable<TItem>, TItem> findItemFromCollection, ExtensionRepresentationType extensionRepresentationType, OperatorLambdaMetaData lambdaMetaData) {
			AuditOperationRepresentation(lambdaMetaData, extensionRepresentationType, operationConnectionType : OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;

			// The source is read once, so the finder and the match search below see the same
			// wrappers and a lazy source is not run twice.
			var sourceArray = source.ToArray();
			var foundItem = findItemFromCollection(sourceArray.Select(s => s.Part));
			// object.Equals picks the first equal part: for parts 3, 7, 7 and a found maximum of
			// 7, the wrapper at index 1 is chosen and the later 7 gets no edge.
			var maximumSource = sourceArray.FirstOrDefault(w => object.Equals(w.Part, foundItem));
			if (maximumSource == null) {
				//an empty source: LINQ gives null (of a nullable or reference item), drawn from no item
				var nullWrapper = Wrap(foundItem);
				AddNode(nullWrapper, lambdaMetaData, true);
				return new[] { nullWrapper };
			}
			
			var sourceNode = GetWrapperNode(maximumSource);
			var wrapper = Wrap(maximumSource);
			AddRealTarget(sourceNode, wrapper, lambdaMetaData);
			
			return new[] { wrapper };
		}

		/// <summary>
		/// Selector form: the operator returns a projected value, so the match is the first wrapper
		/// whose projection equals it, and the other wrappers are shown as fake targets.
		/// </summary>
		private static IEnumerable<IWrapperWithPart<TItem>> ConnectFirstMatchItemFromSourceToDestination<TSource, TItem>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<IEnumerable<TSource>, Func<TSource, TItem>, TItem> findItemFromCollection, Func<TSource, TItem> selector, ExtensionRepresentationType extensionRepresentationType, OperatorLambdaMetaData lambdaMetaData) {
			AuditOperationRepresentation(lambdaMetaData, extensionRepresentationType, 1, operationConnectionType : OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;

			var sourceQueue = source.ToArray();
			var parts = sourceQueue.Select(w => w.Part);
			var calculatedItem = findItemFromCollection(parts, selector);
			// The selector runs again here on each part up to the match, after
			// findItemFromCollection was already handed it.
			var matchWrapper = sourceQueue.FirstOrDefault(sourceItem => object.Equals(selector(sourceItem.Part), calculatedItem));
			if (matchWrapper == null) {
				//an empty source: LINQ gives null (of a nullable or reference item), drawn from no item
				var nullWrapper = Wrap(calculatedItem);
				AddNode(nullWrapper, lambdaMetaData, true);
				return new[] { nullWrapper };
			}
			
			var matchWrapperNode = GetWrapperNode(matchWrapper);
			var targetWrapper = Wrap(calculatedItem, matchWrapper);
			AddRealTarget(matchWrapperNode, targetWrapper, lambdaMetaData, calculatedItem);

			// Every wrapper but the match gets its own projection as a fake target with that
			// projection as payload, so the graph shows each value that lost. The selector runs
			// once more for each.
			foreach (var sourceItem in sourceQueue.Where(w => !w.Equals(matchWrapper))) {
				var node = GetWrapperNode(sourceItem);
				var item = selector(sourceItem.Part);
				var wrapper = Wrap(item, sourceItem);
				AddFakeTarget(node, wrapper, lambdaMetaData, item);
			}
			
			return new[] { targetWrapper };
		} 

		private static IEnumerable<IWrapperWithPart<TResult>> WrapConsumedWithOneResult<TSource, TResult>(IEnumerable<IWrapperWithPart<TSource>> source, Func<IEnumerable<TSource>, TResult> originalOperation, OperatorLambdaMetaData lambdaMetaData, ExtensionRepresentationType extensionRepresentationType, Func<IEnumerable<IWrapperWithPart<TSource>>> sourceFinders = null) {
			AuditOperationRepresentation(lambdaMetaData, extensionRepresentationType, operationConnectionType : OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;

			var sourceArray = source.ToArray();

			// The one result lists every source wrapper as its source. An exception from
			// originalOperation, such as Average over no items, leaves before any edge is drawn.
			var result = new ConcreteWrapper<TResult>(originalOperation(sourceArray.Select(w => w.Part)), sourceArray.Select(w => w as IWrapper));

			// Each source node gets a real edge to the same result, so an empty source gives a
			// result with no incoming edge.
			foreach (var item in sourceArray) {
				AddRealTarget(GetWrapperNode(item), result, lambdaMetaData);
			}

			return new[] { result };
		}

		private static IEnumerable<IWrapperWithPart<TResult>> WrapProjectedConsumedWithOneResult<TSource, TResult>(IEnumerable<IWrapperWithPart<TSource>> source, Func<IEnumerable<TSource>, Func<TSource, TResult>, TResult> originalOperation, Func<TSource, TResult> selector, OperatorLambdaMetaData lambdaMetaData, ExtensionRepresentationType extensionRepresentationType, Func<IEnumerable<IWrapperWithPart<TSource>>> sourceFinders = null) {
			AuditOperationRepresentation(lambdaMetaData, extensionRepresentationType, 1, operationConnectionType : OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;

			// Each projection is computed once here and kept as that item's edge payload;
			// originalOperation is handed the selector as well.
			var sourceArray = source.Select(w => new { SourceWrapper = w, Projection = selector(w.Part) }).ToArray();

			var result = new ConcreteWrapper<TResult>(originalOperation(sourceArray.Select(w => w.SourceWrapper.Part), selector), sourceArray.Select(w => w.SourceWrapper));

			foreach (var item in sourceArray) {
				AddRealTarget(GetWrapperNode(item.SourceWrapper), result, lambdaMetaData, item.Projection);
			}

			return new[] { result };
		}
	}
}
