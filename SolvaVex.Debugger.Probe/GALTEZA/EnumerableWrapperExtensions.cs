/*
 * Reproduces LINQ operators over sequences of wrappers so that running a query also builds its
 * flow graph. Most methods first declare the operator's shape with AuditOperationRepresentation.
 * They then call the real LINQ operator with delegates that record the wrapper being worked on
 * through AuditLastSourceWrapper, make a new wrapper for each produced item and link it to its
 * source node as a real or fake target. The lambdas of SelectMany, TakeWhile, SkipWhile and Zip
 * run inside try blocks, where a failure becomes an exception edge and is rethrown as
 * HandledOperatorWrapperException. Most methods return lazy LINQ chains, so edges appear only as
 * the result is enumerated. Those written with yield do not even audit until first read, while
 * WrapSequenceEqual, WrapToArray and WrapToList do their work at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using GALTEZA.Properties;

namespace GALTEZA
{
   public static partial class EnumerableWrapperExtensions
   {
       #region Generic functions
       /// <summary>
       /// Core SelectMany that the other three overloads route to. Lambda 0 covers the collection
       /// selector and lambda 1 the result selector, and LINQ's own SelectMany passes wrappers to
       /// both. Example: for source a, b where a's collection is 1, 2, the wrappers of 1 and 2 each
       /// get an edge from a's node under lambda 0. Each result then gets an edge from its
       /// collection item's node under lambda 1.
       /// </summary>
       public static IEnumerable<IWrapperWithPart<TResult>> WrapSelectMany<TSource, TCollection, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int, IEnumerable<TCollection>> collectionSelector, Func<TSource, TCollection, TResult> resultSelector, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProjectionProduced, 2, OperationConnectionType.OneToOneToMany);

           OperatorLambdaMetaData firstOperatorLambdaMetaData = new OperatorLambdaMetaData(lambdaMetaData, 0);
           Func<IWrapperWithPart<TSource>, int, IEnumerable<IWrapperWithPart<TCollection>>> firstSelector =
               delegate (IWrapperWithPart<TSource> wrapper, int i)
               {
                   AuditLastSourceWrapper(firstOperatorLambdaMetaData, wrapper);//wrapping the source wrapper first
                   IEnumerable<TCollection> enumerableItem=null;
                   try
                   {
                       // i is the source position that LINQ's indexed SelectMany passes, starting
                       // at 0.
                       enumerableItem = collectionSelector(wrapper.Part, i);
                   }
                   catch (HandledOperatorWrapperException)
                   {
                       // A HandledOperatorWrapperException is rethrown as it is, with no edge or
                       // node added here.
                       throw;//this is the same exception being propogated
                   }
                   catch (Exception e)
                   {
                       //the exception might have a custom implementation for the function exception behavior
                       FlowNode exceptionLineFlowNode = AddExceptionEdge(wrapper, lambdaMetaData, e);

                       //this is the flownode of the exception object (there is an edge flowing exception into the exception object)
                       OperatorLambdaMetaData exceptionObjectNodeMetaData = new OperatorLambdaMetaData(lambdaMetaData, 1);
                       // The exception object gets a node of its own under lambda index 1. When
                       // AddExceptionEdge returned a node, an edge labelled with the operator
                       // behaviour's ExceptionFullName links that node to it.
                       FlowNode exceptionFlowNode = AddExceptionNode(CreateNewExceptionWrapper(e),exceptionObjectNodeMetaData);
                       if (exceptionLineFlowNode != null)
                       {
                           OperationBehavior operationBehavior=_flowGraphBeingBuilt.GetOperatorBehavior(exceptionObjectNodeMetaData.OperationIndex);
                           AddEdge(exceptionLineFlowNode,exceptionFlowNode, operationBehavior.ExceptionFullName, true);
                       }
                       // The original exception leaves wrapped in HandledOperatorWrapperException,
                       // the type the first catch above passes on untouched.
                       throw new HandledOperatorWrapperException(e);
                   }
                   // The collection is wrapped lazily: an item gets its wrapper and edge only when
                   // SelectMany reads it, and each edge from the source node carries the whole
                   // collection as payload.
                   var result=enumerableItem.Select(delegate(TCollection item)
                       {
                           IWrapperWithPart<TCollection> wrapperNew = Wrap(item, wrapper);
                           AddRealTarget(GetWrapperNode(wrapper), wrapperNew, firstOperatorLambdaMetaData,enumerableItem);
                           return wrapperNew;
                       });
                   return result;
               };

           OperatorLambdaMetaData secondOperatorLambdaMetaData=new OperatorLambdaMetaData(lambdaMetaData, 1);
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TCollection>, IWrapperWithPart<TResult>> secondSelector =
               delegate(IWrapperWithPart<TSource> wrapperSource, IWrapperWithPart<TCollection> wrapperCollection)
               {
                   // Recorded against the collection item's wrapper, not the source item, so a
                   // failing result selector is drawn from the collection item's node.
                   AuditLastSourceWrapper(secondOperatorLambdaMetaData, wrapperCollection);//wrapping the source wrapper first
                   FlowNode wrapperNode = GetWrapperNode(wrapperCollection);

                   try
                   {
                       // The result wrapper is made from the collection wrapper, and its edge
                       // carries the new wrapper's Payload.
                       IWrapperWithPart<TResult> result = Wrap(resultSelector(wrapperSource.Part, wrapperCollection.Part),
                                                               wrapperCollection);
                       AddRealTarget(wrapperNode, result, secondOperatorLambdaMetaData, result.Payload);
                       return result;
                   }
                   catch (Exception e)
                   {
                       // Unlike the collection selector, a failure here adds only an exception
                       // edge under lambda 1, with no separate exception-object node.
                       AddExceptionEdge<TCollection>(wrapperCollection, secondOperatorLambdaMetaData, e);
                       throw new HandledOperatorWrapperException(e);
                   }
               };
           // Neither selector runs until the returned sequence is enumerated.
           return source.SelectMany(firstSelector, secondSelector);
       }
       public static IEnumerable<IWrapperWithPart<TResult>> WrapSelectMany<TSource, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, IEnumerable<TResult>> selector, OperatorLambdaMetaData lambdaMetaData)
       {
           // The collection items are passed through as the results, so each still makes two hops:
           // one from the source node, then one from its own node to the result.
           return source.WrapSelectMany((item, i) => selector(item), (item, result) => result, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TResult>> WrapSelectMany<TSource, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int, IEnumerable<TResult>> selector, OperatorLambdaMetaData lambdaMetaData)
       {
           // Indexed form, with the collection items themselves as the results.
           return source.WrapSelectMany(selector, (item, result) => result, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TResult>> WrapSelectMany<TSource, TCollection, TResult>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, IEnumerable<TCollection>> collectionSelector, Func<TSource, TCollection, TResult> resultSelector, OperatorLambdaMetaData lambdaMetaData)
       {
           // The collection selector ignores the position LINQ passes.
           return source.WrapSelectMany((item, i) => collectionSelector(item), resultSelector, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapTake<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, int count, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,OperationConnectionType.OneToZeroOrOne);

           // audit runs before Take and func after it, so every item Take reads is recorded as the
           // last source. Only the first count items get a new wrapper and a real edge, and a
           // count of zero or less yields no edges.
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> audit =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   return wrapper;
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> func =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   // A new wrapper per kept item keeps the graph a chain: the edge goes from the
                   // incoming wrapper's node to the new one, with true as payload.
                   IWrapperWithPart<TSource> rebrappedWrapper = Wrap(wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapper, lambdaMetaData,true);
                   return rebrappedWrapper;
               };
           return source.Select(audit).Take(count).Select(func);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapTakeWhile<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, bool> predicate, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);

           // A throw from the predicate becomes an exception edge from the item's node before it
           // leaves as HandledOperatorWrapperException.
           Func<IWrapperWithPart<TSource>, bool> newPredicate =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   try
                   {
                       return predicate(wrapper.Part);
                   }
                   catch (Exception e)
                   {
                       AddExceptionEdge<TSource>(wrapper, lambdaMetaData, e);
                       throw new HandledOperatorWrapperException(e);
                   }
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> audit =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   return wrapper;
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> func =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   IWrapperWithPart<TSource> rebrappedWrapper = Wrap(wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapper, lambdaMetaData,true);
                   return rebrappedWrapper;
               };
           // The first item that fails the predicate is recorded by audit but gets no edge, and
           // TakeWhile reads no further.
           return source.Select(audit).TakeWhile(newPredicate).Select(func);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapTakeWhile<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int, bool> predicate, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);

           Func<IWrapperWithPart<TSource>, int, bool> newPredicate =
               delegate(IWrapperWithPart<TSource> wrapper, int index)
               {
                   try
                   {
                   	// index is the position LINQ's indexed TakeWhile passes, starting at 0.
                   	return predicate(wrapper.Part, index);
                   }
                   catch (Exception e)
                   {
                       AddExceptionEdge<TSource>(wrapper, lambdaMetaData, e);
                       throw new HandledOperatorWrapperException(e);
                   }
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> audit =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   return wrapper;
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> func =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   IWrapperWithPart<TSource> rebrappedWrapper = Wrap(wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapper, lambdaMetaData,true);
                   return rebrappedWrapper;
               };
           return source.Select(audit).TakeWhile(newPredicate).Select(func);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapSkip<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, int count, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,OperationConnectionType.OneToZeroOrOne);

           // As in WrapTake, audit sees each item Skip reads, but only items after the first count
           // reach func; the skipped ones get no outgoing edge.
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> audit =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   return wrapper;
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> func =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   IWrapperWithPart<TSource> rebrappedWrapper = Wrap(wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapper, lambdaMetaData,true);
                   return rebrappedWrapper;
               };
           return source.Select(audit).Skip(count).Select(func);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapSkipWhile<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, bool> predicate, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);

           // SkipWhile is built on Where, so every item passes through the delegate and gets an
           // edge: a fake target with false when skipped, a real one with true when kept. This
           // flag is captured and shared by all enumerations of the result, and it stays true
           // until the predicate first returns false.
           bool needToCalculatePredicate = true;
           Func<IWrapperWithPart<TSource>, int, bool> wrappedPredicate =
               delegate(IWrapperWithPart<TSource> wrapper, int index)
               {
				   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   // The new wrapper is made before the predicate runs, so a skipped item also has
                   // one to serve as its fake target.
                   IWrapperWithPart<TSource> wrappedWrapper = Wrap(wrapper);
                   FlowNode start = GetWrapperNode(wrapper);
                   try
                   {
                       // index restarts at 0 when the result is enumerated again, which sets the
                       // predicate running from the start; once it has returned false, later items
                       // are kept without calling it. Example with x < 3 over 1, 2, 5, 1: 1 and 2
                       // get fake targets, 5 stops the skipping, and both 5 and the last 1 are
                       // kept.
                       if (needToCalculatePredicate || index == 0)
                       {
                           needToCalculatePredicate = predicate(wrapper.Part);
                           if (needToCalculatePredicate)
                           {
                               AddFakeTarget(start, wrappedWrapper, lambdaMetaData,false);
                               return false;
                           }
                           else
                           {
                               AddRealTarget(start, wrappedWrapper, lambdaMetaData,true);
                               return true;
                           }
                       }
                       else
                       {
                           AddRealTarget(start, wrappedWrapper, lambdaMetaData,true);
                           return true;
                       }
                   }
                   catch (Exception e)
                   {
                       AddExceptionEdge<TSource>(wrapper, lambdaMetaData, e);
                       throw new HandledOperatorWrapperException(e);
                   }
               };
           return source.Where(wrappedPredicate);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapSkipWhile<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int, bool> predicate, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);

           bool needToCalculatePredicate = true;
           Func<IWrapperWithPart<TSource>, int, bool> wrappedPredicate =
               delegate(IWrapperWithPart<TSource> wrapper, int index)
               {
				   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   IWrapperWithPart<TSource> wrappedWrapper = Wrap(wrapper);
                   FlowNode start = GetWrapperNode(wrapper);
                   try
                   {
                       if (needToCalculatePredicate || index == 0)
                       {
                           // The indexed predicate gets Where's position, which counts every item
                           // read, skipped or not.
                           needToCalculatePredicate = predicate(wrapper.Part, index);
                           if (needToCalculatePredicate)
                           {
                               AddFakeTarget(start, wrappedWrapper, lambdaMetaData,false);
                               return false;
                           }
                           else
                           {
                               AddRealTarget(start, wrappedWrapper, lambdaMetaData,true);
                               return true;
                           }
                       }
                       else
                       {
                           AddRealTarget(start, wrappedWrapper, lambdaMetaData,true);
                           return true;
                       }
                       
                   }
                   catch (Exception e)
                   {
                       AddExceptionEdge<TSource>(wrapper, lambdaMetaData, e);
                       throw new HandledOperatorWrapperException(e);
                   }
               };
           Func<IWrapperWithPart<TSource>, int, bool> func = (wrapper, index) => wrappedPredicate(wrapper, index);

           return source.Where(func);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapConcat<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0,OperationConnectionType.OneOrZeroToOne);

           // Items of first are rewrapped, each with a real edge from its own node.
           IEnumerable<IWrapperWithPart<TSource>> resultFirst = first.Select((Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>>) delegate(IWrapperWithPart<TSource> wrapper)
				   {
                       AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                       FlowNode flownodeSource = GetWrapperNode(wrapper);
                       IWrapperWithPart<TSource> wrapperNew = Wrap(wrapper);
                       AddRealTarget(flownodeSource, wrapperNew, lambdaMetaData,true);
                       return wrapperNew;
                   });
           // Items of second are plain values: each becomes a fresh wrapper with a node of this
           // lambda and no incoming edge. Concat reads them only after first is used up.
           IEnumerable<IWrapperWithPart<TSource>> resultSecond = second.Select(
               delegate(TSource item)
                   {
                   	IWrapperWithPart<TSource> wrapper = Wrap(item);
                   	AddNode(wrapper,lambdaMetaData, true);
	                return wrapper;
                   }
               );
           return resultFirst.Concat(resultSecond);
       }
       public static IEnumerable<IWrapperWithPart<TResult>> WrapZip<TFirst, TSecond, TResult>(this IEnumerable<IWrapperWithPart<TFirst>> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 1,OperationConnectionType.OneToZeroOrOne);

           // second holds plain values, so only the first wrapper's node is the edge source, and
           // the edge carries the selector's result. Zip stops at the shorter sequence, so extra
           // items on either side get no edge.
           Func<IWrapperWithPart<TFirst>, TSecond, IWrapperWithPart<TResult>> func =
               delegate(IWrapperWithPart<TFirst> firstWrapper, TSecond secondPart)
               {
				   AuditLastSourceWrapper(lambdaMetaData, firstWrapper);//wrapping the source wrapper first
                   try
                   {
                       TResult result = resultSelector(firstWrapper.Part, secondPart);
                       IWrapperWithPart<TResult> wrapperNew = Wrap(result, firstWrapper);
                       AddRealTarget(GetWrapperNode(firstWrapper), wrapperNew, lambdaMetaData,result);//we also include the result as the edge payload for those that are interested
                       return wrapperNew;
                   }
                   catch (Exception e)
                   {
                       AddExceptionEdge<TFirst>(firstWrapper, lambdaMetaData, e);
                       throw new HandledOperatorWrapperException(e);
                   }
               };
           return first.Zip(second, func);
       }
       #endregion
       #region Generic functions with no override
       public static IEnumerable<IWrapperWithPart<TSource>> WrapDistinct<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData lambdaMetaData)
       {
           return source.WrapDistinct(null, lambdaMetaData);
           
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapDistinct<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
       {
           // The set operators compare wrappers, so the TSource comparer is handed to
           // WrapperEqualiztyComparer, and WrapSetOperator draws the edges.
           return WrapSetOperator(source, items => items.Distinct(new WrapperEqualiztyComparer<TSource>(comparer)), lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapUnion<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, OperatorLambdaMetaData lambdaMetaData)
       {
           return first.WrapUnion(second, null, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapUnion<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
       {
           // second's values are wrapped here with no source wrapper; func in WrapSetOperator
           // tells them apart by their missing node.
           return WrapSetOperator(first, items => items.Union(second.Select(item => Wrap(item)), new WrapperEqualiztyComparer<TSource>(comparer)), lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapIntersect<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, OperatorLambdaMetaData lambdaMetaData)
       {
           return first.WrapIntersect(second, null, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapIntersect<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
       {
           // Intersect yields items of first only, so second's wrappers serve just as the set
           // compared against.
           return WrapSetOperator(first, items => items.Intersect(second.Select(item => Wrap(item)), new WrapperEqualiztyComparer<TSource>(comparer)), lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapExcept<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, OperatorLambdaMetaData lambdaMetaData)
       {
           return first.WrapExcept(second, null, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapExcept<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
       {
           // Except likewise yields only items of first; second's wrappers are never returned.
           return WrapSetOperator(first, items => items.Except(second.Select(item => Wrap(item)), new WrapperEqualiztyComparer<TSource>(comparer)), lambdaMetaData);
       }
       //runs LINQ's set operator once over the wrappers of first: a kept item of first gets a node with an edge from its own, a kept item of second (Union) a node only
       private static IEnumerable<IWrapperWithPart<TSource>> WrapSetOperator<TSource>(IEnumerable<IWrapperWithPart<TSource>> first, Func<IEnumerable<IWrapperWithPart<TSource>>, IEnumerable<IWrapperWithPart<TSource>>> setOperator, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneToZeroOrOne);

           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> audit =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   return wrapper;
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> func =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   // GetWrapperNode returning null marks a wrapper made from second.
                   if (GetWrapperNode(wrapper) == null)
                   {
                       AddNode(wrapper, lambdaMetaData, true);
                       return wrapper;
                   }
                   IWrapperWithPart<TSource> rebrappedWrapper = Wrap(wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapper, lambdaMetaData,true);
                   return rebrappedWrapper;
               };
           // audit runs on first's items as the set operator reads them, and func runs on what it
           // yields. An item dropped as a duplicate, or by the other set, is recorded as read but
           // gets no edge. Example: Distinct over 1, 2, 1 yields two rewrapped items, and the
           // second 1 has no outgoing edge.
           return setOperator(first.Select(audit)).Select(func);
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapReverse<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneToOne);

           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> audit =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   AuditLastSourceWrapper(lambdaMetaData, wrapper);//wrapping the source wrapper first
                   return wrapper;
               };
           Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>> func =
               delegate(IWrapperWithPart<TSource> wrapper)
               {
                   IWrapperWithPart<TSource> rebrappedWrapper = Wrap(wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapper, lambdaMetaData, null);
                   return rebrappedWrapper;
               };
           // Reverse buffers the whole source before yielding, so audit records every item first;
           // func then rewraps them last to first, with a null edge payload.
           return source.Select(audit).Reverse().Select(func);
       }
       public static IEnumerable<IWrapperWithPart<bool>> WrapSequenceEqual<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, OperatorLambdaMetaData lambdaMetaData)
       {
           return first.WrapSequenceEqual<TSource>(second, null, lambdaMetaData);
       }
       public static IEnumerable<IWrapperWithPart<bool>> WrapSequenceEqual<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.ManyToOne);

           if (comparer == null) { comparer = EqualityComparer<TSource>.Default; }
           if (first == null) throw Error.ArgumentNull("first");
           if (second == null) throw Error.ArgumentNull("second");

           // Runs at once: both sequences are walked in step, and each compared pair is kept in
           // operatorTrace until the answer is known. The first mismatch or length difference ends
           // the walk early, so later items get no edge.
           List<WrapSequenceEqualHelper<TSource>> operatorTrace = new List<WrapSequenceEqualHelper<TSource>>();
           using (IEnumerator<IWrapperWithPart<TSource>> e1 = first.GetEnumerator())
           using (IEnumerator<TSource> e2 = second.GetEnumerator())
           {
               while (e1.MoveNext())
               {
				   AuditLastSourceWrapper(lambdaMetaData, e1.Current);//wrapping the source wrapper first
                   if (!(e2.MoveNext()))
                   {
                       // first is longer: its current item is recorded with no second value and as
                       // not equal.
                       operatorTrace.Add(new WrapSequenceEqualHelper<TSource>(e1.Current, default(TSource),true, false, false));
                       return AuditWrapSequenceEqual(operatorTrace, false, lambdaMetaData);
                   }

                   if (!comparer.Equals(e1.Current.Part, e2.Current))
                   {
                       operatorTrace.Add(new WrapSequenceEqualHelper<TSource>(e1.Current, e2.Current, true, true, false));
                       return AuditWrapSequenceEqual(operatorTrace, false, lambdaMetaData);
                   }
                   else
                   {
                       //same
                       operatorTrace.Add(new WrapSequenceEqualHelper<TSource>(e1.Current, e2.Current, true, true,true));
                   }
               }
               // second is longer: the extra value is recorded with no first wrapper, so
               // AuditWrapSequenceEqual draws no edge for it.
               if (e2.MoveNext())
               {
                   operatorTrace.Add(new WrapSequenceEqualHelper<TSource>(null, e2.Current, false, true,false));
                   return AuditWrapSequenceEqual(operatorTrace, false, lambdaMetaData);
               }
          }
		   
           return AuditWrapSequenceEqual(operatorTrace, true, lambdaMetaData);
       }
       /// <summary>
       /// One bool wrapper holds the answer. Each traced item of first gets a real edge to it,
       /// carrying whether its pair matched, or false when second had run out. Example: first 1, 2,
       /// 3 against second 1, 2 gives false, with edge payloads true, true, false.
       /// </summary>
       private static IEnumerable<IWrapperWithPart<bool>> AuditWrapSequenceEqual<TSource>(List<WrapSequenceEqualHelper<TSource>> operatorTrace,bool result, OperatorLambdaMetaData lambdaMetaData)
       {
       	ConcreteWrapper<bool>[] generatedOperatorWrappers=new []{new ConcreteWrapper<bool>(result)};
           foreach (var item in operatorTrace)
           {
               if (item.FirstInstanceHasValue)
               {
                   FlowNode flowNodeSourceFirstInstance = GetWrapperNode(item.FirstInstanceWrapper);
                   if (item.SecondInstanceHasValue)
                   {
                       AddRealTarget(flowNodeSourceFirstInstance, generatedOperatorWrappers[0], lambdaMetaData, item.IsEqualse);
                   }
                   else
                   {
                       AddRealTarget(flowNodeSourceFirstInstance, generatedOperatorWrappers[0], lambdaMetaData, false);
                   }
               }
           }
           return generatedOperatorWrappers;
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapAsEnumerable<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData operatorLambdaMetaData)
       {
           return source.AsEnumerable_WrapperWithPart(operatorLambdaMetaData);
       }
       public static IWrapperWithPart<TSource>[] WrapToArray<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData operatorLambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneToOne);

           // ToArray reads the whole source while only auditing and rewrapping. Edges are added
           // afterwards, so a failure while reading leaves no edges from this operator.
           IWrapperWithPart<TSource>[] wrapperResult = source.Select(
               delegate(IWrapperWithPart<TSource> wrapper)
                   {
				   	AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);//wrapping the source wrapper first
				       return Wrap(wrapper);
                   }).ToArray();
           foreach (IWrapperWithPart<TSource> wrapper in wrapperResult)
           {
               // The edge starts at the node of the new wrapper's FirstSourceWrapper and carries
               // that wrapper's Payload.
               AddRealTarget(GetWrapperNode(wrapper.FirstSourceWrapper), wrapper, operatorLambdaMetaData, wrapper.Payload);
           }
           return wrapperResult;
       }
       public static List<IWrapperWithPart<TSource>> WrapToList<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData operatorLambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneToOne);

           // Same steps as WrapToArray, collected into a list.
           List<IWrapperWithPart<TSource>> wrapperResult = source.Select(
               delegate(IWrapperWithPart<TSource> wrapper)
                   {
				   	AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);//wrapping the source wrapper first
				       return Wrap(wrapper);
                   }).ToList();
           foreach (IWrapperWithPart<TSource> wrapper in wrapperResult)
           {
               AddRealTarget(GetWrapperNode(wrapper.FirstSourceWrapper), wrapper, operatorLambdaMetaData, wrapper.Payload);
           }
           return wrapperResult;
       }
       public static IEnumerable<IWrapperWithPart<TSource>> WrapDefaultIfEmpty<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, OperatorLambdaMetaData operatorLambdaMetaData)
       {
           return source.WrapDefaultIfEmpty( default(TSource),operatorLambdaMetaData);
       }
       /// <summary>
       /// An iterator: nothing runs, not even the audit, until the result is read. A null source
       /// counts as empty and yields the single default wrapper.
       /// </summary>
       public static IEnumerable<IWrapperWithPart<TSource>> WrapDefaultIfEmpty<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, TSource defaultValue, OperatorLambdaMetaData operatorLambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.ZeroToOne );

           bool isEmpty = true;//the source is read once: an empty one is known at its end
           if (source != null)
           {
			   //declare the operations and wrap the payloads before returning them
               foreach (IWrapperWithPart<TSource> wrapper in source)
               {
                   isEmpty = false;
				   AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);//wrapping the source wrapper first
                   IWrapperWithPart<TSource> rebrappedWrapperNewInstance = Wrap(wrapper);
                   // Source items pass through with a real edge carrying false as payload.
                   AddRealTarget(GetWrapperNode(wrapper), rebrappedWrapperNewInstance, operatorLambdaMetaData,false);
                   yield return rebrappedWrapperNewInstance;
               }
           }
           if (isEmpty)
           {
               //add the default option and return it
               IWrapperWithPart<TSource> defaultWrapper = Wrap(defaultValue);
               // The default value has no source, so it gets a node of this lambda with no
               // incoming edge.
               AddNode(defaultWrapper, operatorLambdaMetaData,true);
               yield return defaultWrapper;
           }
       }
       public static IEnumerable<IWrapperWithPart<TResult>> WrapOfType<TResult>(this System.Collections.IEnumerable source, OperatorLambdaMetaData operatorLambdaMetaData)
       {
           //declare how this extension method operates
           AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.OneToZeroOrOneOfType);

           // The non-generic source is expected to hold wrappers; foreach casts each item to
           // IWrapper and throws InvalidCastException for anything else.
           foreach (IWrapper wrapper in source)//the items are the probe's wrappers: test their payloads
           {
               AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);
               // Items whose payload is a TResult get a real edge with true. The rest get a fake
               // target holding their payload, with false, so the graph still shows them being
               // dropped.
               if (wrapper.Payload is TResult item)
               {
                   var result = Wrap(item, wrapper);
                   AddRealTarget(GetWrapperNode(wrapper), result, operatorLambdaMetaData, true);
                   yield return result;
               }
               else
                   AddFakeTarget(GetWrapperNode(wrapper), Wrap(wrapper.Payload), operatorLambdaMetaData, false);
           }

       }
       public static IEnumerable<IWrapperWithPart<TResult>> WrapCast<TResult>(this System.Collections.IEnumerable source, OperatorLambdaMetaData operatorLambdaMetaData)
       {   
           //declare how this extension method operates
           AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0,OperationConnectionType.OneToZeroOrAllOfType);
		
           foreach (IWrapper sourceWrapper in source)//the items are the probe's wrappers: cast their payloads
           {
               AuditLastSourceWrapper(operatorLambdaMetaData, sourceWrapper);
               // The cast comes after the item is recorded by AuditLastSourceWrapper, so a payload
               // of another type throws InvalidCastException with this item as the last one
               // audited. A null payload also throws when TResult is a non-nullable value type.
               var wrapper=Wrap((TResult)sourceWrapper.Payload, sourceWrapper);
               AddRealTarget(GetWrapperNode(sourceWrapper), wrapper, operatorLambdaMetaData, true);
               yield return wrapper;
           }

       }
       #endregion
   }
}
