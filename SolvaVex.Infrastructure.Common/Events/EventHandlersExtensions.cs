/*
 * Wraps event handlers in weak handler objects and attaches them to property, collection and list
 * change events. It also builds cached, compiled delegates that call a handler's method on any
 * owner instance. Each Subscribe method goes through the matching CreateWeakHandler overload,
 * passing a callback that detaches a given handler from the same source, then attaches the
 * returned object and hands it back. The invocation cache is keyed by the handler's method rather
 * than its target, so one compiled delegate serves every owner of that method, and nothing here
 * removes its entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SolvaVex.Infrastructure.Common.Events
{
    public static class EventHandlersExtensions
    {
        /// <summary>
        /// The owner only supplies the type argument and the extension receiver. The handler and
        /// unregister callback reach the weak handler unchanged.
        /// </summary>
        public static WeakEventHandler<THandlerOwner> CreateWeakHandler<THandlerOwner>(this THandlerOwner handlerOwner,
            EventHandler handler,
            Action<EventHandler> unregister)
            where THandlerOwner : class
        {
            if (handler == null) throw new ArgumentNullException("handlerOwner");
            return new WeakEventHandler<THandlerOwner>(handler, unregister);
        }

        public static WeakEventHandler<THandlerOwner, TArgs> CreateWeakHandler<THandlerOwner, TArgs>(
            this THandlerOwner handlerOwner,
            EventHandler<TArgs> handler,
            Action<EventHandler<TArgs>> unregister)
            where THandlerOwner : class
            where TArgs : EventArgs
        {
            return new WeakEventHandler<THandlerOwner, TArgs>(handler, unregister);
        }

        internal static PropertyChangedWeakEventHandler<THandlerOwner> CreateWeakHandler<THandlerOwner>
            (this THandlerOwner handlerOwner,
                PropertyChangedEventHandler handler,
                Action<PropertyChangedEventHandler> unregister)
            where THandlerOwner : class
        {
            return new PropertyChangedWeakEventHandler<THandlerOwner>(handler, unregister);
        }

        internal static NotifyCollectionChangedWeakEventHandler<THandlerOwner> CreateWeakHandler<THandlerOwner>(
            this THandlerOwner handlerOwner,
            NotifyCollectionChangedEventHandler handler,
            Action<NotifyCollectionChangedEventHandler> unregister)
            where THandlerOwner : class
        {
            return new NotifyCollectionChangedWeakEventHandler<THandlerOwner>(handler, unregister);
        }

        internal static ListChangedWeakEventHandler<THandlerOwner> CreateWeakHandler<THandlerOwner>(
            this THandlerOwner handlerOwner,
            ListChangedEventHandler handler,
            Action<ListChangedEventHandler> unregister)
            where THandlerOwner : class
        {
            return new ListChangedWeakEventHandler<THandlerOwner>(handler, unregister);
        }

        public static PropertyChangedWeakEventHandler<THandlerOwner> SubscribeToPropertyChanged<THandlerOwner>(
            this INotifyPropertyChanged @this,
            THandlerOwner handlerOwner,
            PropertyChangedEventHandler handler) where THandlerOwner : class
        {
            // The unregister lambda captures the source, so invoking it later removes h from this
            // same source's PropertyChanged after this method has returned.
            var weakHandler = handlerOwner.CreateWeakHandler(handler, h => @this.PropertyChanged -= h);
            // Attaching relies on the weak handler converting to PropertyChangedEventHandler, and
            // returning it gives the caller the exact object that was attached.
            @this.PropertyChanged += weakHandler;
            return weakHandler;
        }

        public static NotifyCollectionChangedWeakEventHandler<THandlerOwner> SubscribeToCollectionChanged<THandlerOwner>(
            this INotifyCollectionChanged @this,
            THandlerOwner handlerOwner,
            NotifyCollectionChangedEventHandler handler) where THandlerOwner : class
        {
            var weakHandler = handlerOwner.CreateWeakHandler(handler, h => @this.CollectionChanged -= h);
            @this.CollectionChanged += weakHandler;
            return weakHandler;
        }

        public static ListChangedWeakEventHandler<THandlerOwner> SubscribeToListChanged<THandlerOwner>(
            this IBindingList @this,
            THandlerOwner handlerOwner,
            ListChangedEventHandler handler) where THandlerOwner : class
        {
            var weakHandler = handlerOwner.CreateWeakHandler(handler, h => @this.ListChanged -= h);
            @this.ListChanged += weakHandler;
            return weakHandler;
        }

        /// <summary>
        /// Being a static generic class, each combination of type arguments gets its own
        /// dictionary, so a key only has to tell methods apart.
        /// </summary>
        private static class EventHanldersCache<TOwner, THandler, TArgs> where THandler : class where TArgs : EventArgs
        {
            public static readonly ConcurrentDictionary<string, Action<TOwner, object, TArgs>> Values 
                = new ConcurrentDictionary<string, Action<TOwner, object, TArgs>>();
        }

        public static Action<TOwner, object, TArgs> CreateEventHandlerInvocation<TOwner, THandler, TArgs>(this THandler eventHandler)
            where THandler : class
            where TArgs : EventArgs
        {
            var handler = eventHandler as Delegate;
            // The key joins module, declaring type and method signature with "|", for example
            // ending in "Void OnChanged(System.Object, System.EventArgs)". The delegate's Target
            // is left out, so handlers for the same method on different owners share one entry.
            // Under contention GetOrAdd may run the factory more than once, but only one result is
            // stored.
            return EventHanldersCache<TOwner, EventHandler<TArgs>, TArgs>.Values.GetOrAdd(
                handler.Method.Module + "|" + handler.Method.DeclaringType + "|" + handler.Method,
                _ => CreateEventHandlerCompiledLambda<TOwner, TArgs>(handler));
        }
        

        /// <summary>
        /// Builds (owner, sender, args) =&gt; owner.Method(sender, args) and compiles it. The
        /// method must be an instance method callable on TOwner whose parameters accept object and
        /// TArgs, or Expression.Call throws ArgumentException.
        /// </summary>
        private static Action<TOwner, object, TArgs> CreateEventHandlerCompiledLambda<TOwner, TArgs>(Delegate eventHandler) where TArgs : EventArgs
        {
            var @this = Expression.Parameter(typeof(TOwner), "@this");
            var sender = Expression.Parameter(typeof(object), "sender");
            var args = Expression.Parameter(typeof(TArgs), "args");

            var call = Expression.Call(@this, eventHandler.Method, sender, args);
            var lambda = Expression.Lambda<Action<TOwner, object, TArgs>>(call, @this, sender, args);
            return lambda.Compile();
        }
    }
}
