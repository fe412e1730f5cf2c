/*
 * Provides an optional value with two private implementations: Some stores a value, which may be
 * null, and None is a single shared instance per T. Callers branch through virtual dispatch rather
 * than explicit tests. Map chains into another option, and the ValueOrDefault overloads choose
 * between the stored value and a fallback.
 */
using System;
using System.Diagnostics;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    [DebuggerStepThrough]
    public abstract class Option<T>
    {
        public abstract T ValueOrDefault();
        public abstract T ValueOrDefault(Func<T> produceDefaultValue);
        public abstract T ValueOrDefault(T defaultValue);
        public abstract Option<U> Map<U>(Func<T, Option<U>> operationOnOption);

        public abstract bool IsNotEmpty { get; }

        /// <summary>
        /// The internal constructor stops other assemblies from subclassing Option; within this
        /// assembly, MatchCase derives from it.
        /// </summary>
        internal Option()
        {
        }
        public static Option<T> Some(T value)
        {
            return new SomeImpl(value);
        }

        public static Option<T> None()
        {
            return NoneImpl.Instance;
        }

        [DebuggerStepThrough]
        private class SomeImpl : Option<T>
        {
            private readonly T _value;

            internal SomeImpl(T value)
            {
                _value = value;
            }

            public override Option<U> Map<U>(Func<T, Option<U>> operationOnOption)
            {
                return operationOnOption(_value);
            }

            public override bool IsNotEmpty
            {
                get { return true; }
            }

            public override T ValueOrDefault()
            {
                return _value;
            }

            /// <summary>
            /// When a value is present, the fallback factory is never called.
            /// </summary>
            public override T ValueOrDefault(Func<T> produceDefaultValue)
            {
                return _value;
            }

            public override T ValueOrDefault(T defaultValue)
            {
                return _value;
            }
        }

        [DebuggerStepThrough]
        private sealed class NoneImpl : Option<T>
        {
            public override Option<U> Map<U>(Func<T, Option<U>> operationOnOption)
            {
                // operationOnOption is never called; the result is the None of the target type.
                return Option<U>.NoneImpl.Instance;
            }

            public override bool IsNotEmpty
            {
                get { return false; }
            }

            public override T ValueOrDefault()
            {
                return default(T);
            }

            public override T ValueOrDefault(Func<T> produceDefaultValue)
            {
                return produceDefaultValue();
            }

            public override T ValueOrDefault(T defaultValue)
            {
                return defaultValue;
            }

            /// <summary>
            /// There is one instance per closed generic type, so every None of the same T is the
            /// same object.
            /// </summary>
            public static readonly Option<T> Instance = new NoneImpl();
        }
    }
}
