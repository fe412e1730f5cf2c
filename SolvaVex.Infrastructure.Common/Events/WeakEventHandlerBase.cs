/*
 * Lets an object subscribe to an event while holding it only through a weak reference, so the
 * subscription alone does not keep it alive. Derived classes supply ConcreteHandler, the delegate
 * attached to the event, and WrappingHandler, which invokes the real handler on the recovered
 * target. Each raised event enters HandleEvent; once the target has been collected, the unregister
 * callback is called once with ConcreteHandler and then dropped. Dispose runs the same
 * unregistration.
 */
using System;

namespace SolvaVex.Infrastructure.Common.Events
{
    public abstract class WeakEventHandlerBase<T, E, H> : IDisposable
        where T : class
        where E : EventArgs
        where H : class
    {
        #region Private & Protected Members

        private readonly WeakReference _targetReference;
        private Action<H> _unregister;

        protected WeakEventHandlerBase(object eventHandlerOwner, Action<H> unregister)
        {
            _unregister = unregister;
            _targetReference = new WeakReference(eventHandlerOwner);
        }

        protected abstract Action<T, object, E> WrappingHandler { get; }
        protected abstract H ConcreteHandler { get; }

        protected void HandleEvent(object sender, E e)
        {
            HandleEventOrUnregister(sender, e, false);
        }

        private void HandleEventOrUnregister(object sender, E e, bool unregisterOnly)
        {
            // A collected target reads back as null, so the event is not delivered and the branch
            // below unregisters instead.
            var target = (T)_targetReference.Target;
            if (target != null && !unregisterOnly)
            {
                WrappingHandler(target, sender, e);
            }
            else if (!IsAlive)
            {
                Unregister();
            }
        }

        #endregion


        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsAlive
        {
            get { return _targetReference.IsAlive; }
        }


        private void Unregister()
        {
            if (_unregister != null)
            {
                _unregister(ConcreteHandler);
                // Clearing the callback makes later Unregister calls, from further events or
                // Dispose, do nothing.
                _unregister = null;
            }
        }

        public static implicit operator H(WeakEventHandlerBase<T, E, H> weakHandler)
        {
            return weakHandler.ConcreteHandler;
        }

        public void Dispose()
        {
            DisposeManaged();
        }

        protected virtual void DisposeManaged()
        {
            Unregister();
        }

        public override string ToString()
        {
            return $"WeakEventHandler (Hash = {GetHashCode()}) [[ Handler owner = {typeof (T).FullName}, EventArgs = {typeof (E).FullName}, Handler type = {typeof (H).FullName} ]]";
        }
    }
}
