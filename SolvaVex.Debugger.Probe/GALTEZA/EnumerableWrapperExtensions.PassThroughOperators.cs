using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
    public static partial class EnumerableWrapperExtensions
    {
        /// <summary>
        /// Assures that there is always at least one wrapper in the output. Same as DefaultIfEmpty, but the argument
        /// is wrapped when the source is empty.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> DefaultIfEmptyPart<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, TSource defaultValue, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneOrZeroToOne);

            // When source is empty, this will yield a new Wrapper optionally with the parts defaultValue
            // This operation is the equivalent of DefaultIfEmpty, but instead of a new value we create a TraceableWrapper
            // wrapping the default value. So the main point of the operation is ALWAYS to produce an output
            bool isEmpty = true;
            foreach (var wrapper in source)
            {
                isEmpty = false;

                AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);

                var wrapperNode = wrapper.GetWrapperNode();

                // Create the fake target from the actual item
                var fakeTarget = wrapper.Wrap<TSource>();

                // Add it as a real target to the flow node of the last wrapper in the sources sequence
                AddRealTarget(wrapperNode, fakeTarget, operatorLambdaMetaData, null);

                // Yield it to the enumeration
                yield return fakeTarget;
            }
            if (isEmpty)
            {
                var defaultWrapper = new ConcreteWrapper<TSource>(defaultValue);
                AddNode(defaultWrapper, operatorLambdaMetaData, true);
                yield return defaultWrapper;
            }
        }

        /// <summary>
        /// This operation simply passes the wrapper to the resultSelector. any call to a method of Part in resulting wrapper
        /// will be call pass through that method
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TResult>> SelectWeak<TResult>(this IEnumerable source, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.OneToZeroOrOne);

            if (source == null) throw new ArgumentNullException("source");
            foreach (IWrapper wrapper in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);

                if (wrapper.Payload is TResult)
                {
                    var realTarget = ((TResult)wrapper.Payload).Wrap<TResult>();

                    AddRealTarget(wrapper.GetWrapperNode(), realTarget, operatorLambdaMetaData, true);

                    yield return realTarget;
                }
                else
                {
                    var fakeTarget = wrapper.Wrap<IWrapper>();

                    AddFakeTarget(wrapper.GetWrapperNode(), fakeTarget, operatorLambdaMetaData, false);
                }
            }
        }

        /// <summary>
        /// This operation simply passes the wrapper to the resultSelector. any call to a method of Part in resulting wrapper
        /// will be call pass through that method
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TResult>> Select2<TResult>(this IEnumerable source, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.OneToZeroOrOne);

            if (source == null) throw new ArgumentNullException("source");
            foreach (IWrapper wrapper in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);

                if (wrapper.Payload is TResult)
                {
                    var realTarget = ((TResult)wrapper.Payload).Wrap<TResult>();

                    AddRealTarget(wrapper.GetWrapperNode(), realTarget, operatorLambdaMetaData, true);

                    yield return realTarget;
                }
                else
                {
                    var originalFake = (TResult)wrapper.Payload;

                    yield break;
                }
            }
        }

        /// <summary>
        /// This operation simply passes the wrapper to the operatorResultSelectorFunc. any call to a method of Part in resulting wrapper
        /// will be call pass through that method
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TResult>> SelectWithOperatorResult<TSource, TResult>(
            this IEnumerable<IWrapperWithPart<TSource>> sources,
            Func<IEnumerable<TSource>, IEnumerable<TResult>> operatorFunc,
            OperatorLambdaMetaData lambdaMetaData)
        {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.None)
                //Any opertion that receives only a sequence of TResult as input (this is not strictly true, but works on LINQ at the moment) do not generate first
                //level navigation input because there is no wrapper like FirstNavigationPart to wrap this input
                .CanNavigateBack = false;

            var strippedParts = sources.Select(w => w.Part);

            var result = operatorFunc(strippedParts);

            using (var e = result.ToSafeEnumerable(lambdaMetaData).GetEnumerator())
            {
                while (e.MoveNext())
                {
                    var resultWrapper = e.Current.Wrap<TResult>();
                    AddNode(resultWrapper, lambdaMetaData, true);
                    yield return resultWrapper;
                }
            }
        }

        internal interface IWrapperOrderedEnumerable<TElement> : IOrderedEnumerable<TElement>
        {
            IWrapperOrderedEnumerable<TElement> CreateOrderedEnumerable<TKey>(Func<TElement, TKey> keySelector, IComparer<TKey> comparer, bool descending, OperatorLambdaMetaData lambdaMetaData);
        }
    }
}
