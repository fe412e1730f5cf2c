using System;
using System.Collections.Generic;

namespace DebuggerShared.Extension_Methods.Helpers
{
    public static class Disposable
    {
        /// <summary>
        /// A disposable that does nothing.
        /// </summary>
        public static readonly IDisposable Dummy = new ActionDisposable(() => { });

        /// <summary>
        /// One disposable that disposes all the given ones, in order.
        /// </summary>
        public static IDisposable Combine(params IDisposable[] disposables)
        {
            return new ActionDisposable(() =>
            {
                foreach (var disposable in disposables)
                {
                    disposable?.Dispose();
                }
            });
        }

        private sealed class ActionDisposable : IDisposable
        {
            private Action _dispose;

            public ActionDisposable(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose()
            {
                var dispose = _dispose;
                _dispose = null;
                dispose?.Invoke();
            }
        }
    }

    /// <summary>
    /// A flag that reads as a bool; ToggleIfDefault flips it from its initial value for the span of
    /// a using block and restores it at the end (a nested toggle, finding it already flipped, does nothing).
    /// </summary>
    public class DisposableBooleanFlag
    {
        private readonly bool _defaultValue;

        public DisposableBooleanFlag(bool defaultValue)
        {
            _defaultValue = defaultValue;
            Value = defaultValue;
        }

        public bool Value { get; private set; }

        public IDisposable ToggleIfDefault()
        {
            if (Value != _defaultValue)
            {
                return Disposable.Dummy;
            }
            Value = !_defaultValue;
            return new Restorer(this);
        }

        public static implicit operator bool(DisposableBooleanFlag flag)
        {
            return flag.Value;
        }

        public static implicit operator DisposableBooleanFlag(bool defaultValue)
        {
            return new DisposableBooleanFlag(defaultValue);
        }

        private sealed class Restorer : IDisposable
        {
            private DisposableBooleanFlag _flag;

            public Restorer(DisposableBooleanFlag flag)
            {
                _flag = flag;
            }

            public void Dispose()
            {
                if (_flag != null)
                {
                    _flag.Value = _flag._defaultValue;
                    _flag = null;
                }
            }
        }
    }
}
