using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SolvaVex.Infrastructure.Common.Events
{
    /// <summary>
    /// A strongly-typed weak event handler, that auto-unregisters itself when the owner
    /// object is garbage collected.
    /// </summary>
    /// <typeparam name="T">The type of the object receiving the event.</typeparam>
    public class ListChangedWeakEventHandler<T> : WeakEventHandlerBase<T, ListChangedEventArgs, ListChangedEventHandler> where T : class
    {
        #region Initialization

        private readonly Action<T, object, ListChangedEventArgs> _wrappingHandler;

        public ListChangedWeakEventHandler(ListChangedEventHandler eventHandler, Action<ListChangedEventHandler> unregister)
            : base(eventHandler.Target, unregister)
        {
            _wrappingHandler = eventHandler.CreateEventHandlerInvocation<T, ListChangedEventHandler, ListChangedEventArgs>();
        }

        #endregion

        #region Overriden - WeakEventHandlerBase

        protected override Action<T, object, ListChangedEventArgs> WrappingHandler
        {
            get { return _wrappingHandler; }
        }

        protected override ListChangedEventHandler ConcreteHandler
        {
            get { return HandleEvent; }
        }
        #endregion
    }
    /// <summary>
    /// A strongly-typed weak event handler, that auto-unregisters itself when the owner
    /// object is garbage collected.
    /// </summary>
    /// <typeparam name="T">The type of the object receiving the event.</typeparam>
    public class NotifyCollectionChangedWeakEventHandler<T> : WeakEventHandlerBase<T, NotifyCollectionChangedEventArgs, NotifyCollectionChangedEventHandler> where T : class
    {
        #region Initialization

        private readonly Action<T, object, NotifyCollectionChangedEventArgs> _wrappingHandler;

        public NotifyCollectionChangedWeakEventHandler(NotifyCollectionChangedEventHandler eventHandler, Action<NotifyCollectionChangedEventHandler> unregister)
            : base(eventHandler.Target, unregister)
        {
            _wrappingHandler = eventHandler.CreateEventHandlerInvocation<T, NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>();
        }

        #endregion

        #region Overriden - WeakEventHandlerBase

        protected override Action<T, object, NotifyCollectionChangedEventArgs> WrappingHandler
        {
            get { return _wrappingHandler; }
        }

        protected override NotifyCollectionChangedEventHandler ConcreteHandler
        {
            get { return HandleEvent; }
        }
        #endregion
    }
    /// <summary>
    /// A strongly-typed weak event handler, that auto-unregisters itself when the owner
    /// object is garbage collected.
    /// </summary>
    /// <typeparam name="T">The type of the object receiving the event.</typeparam>
    public class PropertyChangedWeakEventHandler<T> : WeakEventHandlerBase<T, PropertyChangedEventArgs, PropertyChangedEventHandler> where T : class
    {
        #region Initialization

        private readonly Action<T, object, PropertyChangedEventArgs> _wrappingHandler;

        public PropertyChangedWeakEventHandler(PropertyChangedEventHandler eventHandler, Action<PropertyChangedEventHandler> unregister)
            : base(eventHandler.Target, unregister)
        {
            _wrappingHandler = eventHandler.CreateEventHandlerInvocation<T, PropertyChangedEventHandler, PropertyChangedEventArgs>();
        }

        #endregion

        #region Overriden - WeakEventHandlerBase

        protected override Action<T, object, PropertyChangedEventArgs> WrappingHandler
        {
            get { return _wrappingHandler; }
        }

        protected override PropertyChangedEventHandler ConcreteHandler
        {
            get { return HandleEvent; }
        }
        #endregion
    }

    /// <summary>
    /// A strongly-typed weak event handler, that auto-unregisters itself when the owner
    /// object is garbage collected.
    /// </summary>
    /// <typeparam name="T">The type of the object receiving the event.</typeparam>
    public class WeakEventHandler<T> : WeakEventHandlerBase<T, EventArgs, EventHandler> where T : class
    {
        #region Initialization

        private readonly Action<T, object, EventArgs> _wrappingHandler;

        public WeakEventHandler(EventHandler eventHandler, Action<EventHandler> unregister)
            : base(eventHandler.Target, unregister)
        {
            _wrappingHandler = eventHandler.CreateEventHandlerInvocation<T, EventHandler, EventArgs>();
        }

        #endregion

        #region Overriden - WeakEventHandlerBase

        protected override Action<T, object, EventArgs> WrappingHandler
        {
            get { return _wrappingHandler; }
        }

        protected override EventHandler ConcreteHandler
        {
            get { return HandleEvent; }
        }
        #endregion
    }

    /// <summary>
    /// A strongly-typed weak event handler, that auto-unregisters itself when the owner
    /// object is garbage collected.
    /// </summary>
    /// <typeparam name="T">The type of the object receiving the event.</typeparam>
    /// <typeparam name="E">Type derived from <see cref="EventArgs"/> indicating the type
    /// of the "event arguments"</typeparam>
    public class WeakEventHandler<T, E> : WeakEventHandlerBase<T, E, EventHandler<E>> where T : class where E : EventArgs
    {
        #region Initialization

        private readonly Action<T, object, E> _wrappingHandler;

        public WeakEventHandler(EventHandler<E> eventHandler, Action<EventHandler<E>> unregister)
            : base(eventHandler.Target, unregister)
        {
            _wrappingHandler = eventHandler.CreateEventHandlerInvocation<T, EventHandler<E>, E>();
        }

        #endregion

        #region Overriden - WeakEventHandlerBase

        protected override Action<T, object, E> WrappingHandler
        {
            get { return _wrappingHandler; }
        }

        protected override EventHandler<E> ConcreteHandler
        {
            get { return HandleEvent; }
        }
        #endregion
    }
}
