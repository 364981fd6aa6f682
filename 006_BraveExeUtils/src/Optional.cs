/*
 * Holds a value or nothing. The constructor treats null as nothing, so Some(null), the implicit
 * conversion from null and a Map function that returns null all produce an empty Optional. Value
 * and Unwrap throw NullReferenceException when it is empty, while GetValueOr, Map, FlatMap, When
 * and Unless run the matching branch without throwing.
 */
using System;

namespace Utils
{
    public class Optional<T>
    {
        public static Optional<T> None()
        {
            return new Optional<T>();
        }

        public static Optional<T> Some(T value)
        {
            return new Optional<T>(value);
        }

        /// <summary>
        /// Returns the same instance rather than wrapping it, so Some never nests one Optional
        /// inside another.
        /// </summary>
        public static Optional<T> Some(Optional<T> value)
        {
            return value;
        }

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        public Optional() { }

        public Optional(T value)
        {
            this.value = value;
            hasValue = value != null;
        }

        public Boolean HasValue
        {
            get
            {
                return hasValue;
            }
        }

        public T Value
        {
            get
            {
                if (!hasValue)
                {
                    throw new NullReferenceException();
                }
                return value;
            }
        }

        public T GetValueOr(T defaultValue)
        {
            if (hasValue)
            {
                return value;
            }
            return defaultValue;
        }

        public Optional<U> Map<U>(Func<T, U> map)
        {
            if (hasValue)
            {
                // The result is converted to Optional<U> implicitly, so a null returned by map
                // gives None.
                return map(value);
            }
            return Optional<U>.None();
        }

        /// <summary>
        /// Unlike Map, the function's Optional is returned as it is, so it may be empty.
        /// </summary>
        public Optional<U> FlatMap<U>(Func<T, Optional<U>> map)
        {
            if (hasValue)
            {
                return map(value);
            }
            return Optional<U>.None();
        }

        public void When(Action<T> action)
        {
            if (hasValue)
            {
                action(value);
            }
        }

        public void Unless(Action action)
        {
            if (!hasValue)
            {
                action();
            }
        }

        /// <summary>
        /// Example: an empty Optional returns the result of func(), while a filled one returns
        /// itself without calling func.
        /// </summary>
        public Optional<T> Unless(Func<Optional<T>> func)
        {
            if (!hasValue)
            {
                return func();
            }
            return this;
        }

        public T Unwrap()
        {
            return Value;
        }

        private readonly T value;
        private readonly Boolean hasValue;
    }
}
