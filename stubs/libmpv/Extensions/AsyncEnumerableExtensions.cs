// Stand-in for the outside mpv wrapper library: its enumerable helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }

        public static void ForEachEnumerable(this IEnumerable source, Action<object> action)
        {
            foreach (object item in source)
                action(item);
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int startIndex)
        {
            int index = startIndex;
            foreach (T item in source)
                action(item, index++);
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action, CancellationToken token)
        {
            foreach (T item in source)
            {
                if (token.IsCancellationRequested) return;
                action(item);
            }
        }

        public static async Task ForEachAsync<T>(IList source, Func<T, int, Task> body, int startIndex, CancellationToken token)
        {
            int index = startIndex;
            foreach (T item in source)
            {
                if (token.IsCancellationRequested) return;
                await body(item, index++);
            }
        }

        public static bool AnyEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (T item in source)
                if (predicate(item)) return true;
            return false;
        }

        public static int IndexOfEnumerable<T>(this IEnumerable source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }
    }
}
