// Stand-in for the outside Core.Framework.Extension assembly: the extension methods the library calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Framework.Extension.Extensions
{
    public static class ActionExtensions
    {
        public static void Raise(this Action action) => action?.Invoke();

        public static void Raise<T>(this Action<T> action, T arg) => action?.Invoke(arg);
    }

    public static class StringExtensions
    {
        public static bool HasChars(this string value) => !string.IsNullOrEmpty(value);
    }

    public static class DictionaryExtensions
    {
        public static TValue GetOrCreateItem<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
        {
            if (!dictionary.TryGetValue(key, out var value))
                dictionary[key] = value = create();
            return value;
        }

        public static TValue GetItemOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }

    public static class ObjectExtensions
    {
        public static void DisposeIfDisposable(this object value) => (value as IDisposable)?.Dispose();
    }

    public static class TimeSpanExtensions
    {
        public static TimeSpan Seconds(this int seconds) => TimeSpan.FromSeconds(seconds);

        public static TimeSpan Second(this int seconds) => TimeSpan.FromSeconds(seconds);
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Observes the task's failure, so it is never reported as unobserved, and returns a task
        /// that ends with the same outcome.
        /// </summary>
        public static Task HandleException(this Task task)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    throw t.Exception;
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Unwraps aggregates that hold a single exception.
        /// </summary>
        public static Exception GetRealException(this Exception exception)
        {
            while (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                exception = aggregate.InnerException;
            return exception;
        }

        /// <summary>
        /// The exception itself or the first of its inner exceptions of type T.
        /// </summary>
        public static T FindInnerException<T>(this Exception exception) where T : Exception
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is T found)
                    return found;
                if (current is AggregateException aggregate)
                    foreach (var inner in aggregate.InnerExceptions)
                        if (inner.FindInnerException<T>() is T innerFound)
                            return innerFound;
            }

            return null;
        }
    }
}
