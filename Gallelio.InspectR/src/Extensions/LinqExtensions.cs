/*
 * Collection helpers layered on LINQ: Min and Max with a fallback for empty input, list mutation
 * helpers, an indexed and null-checked ForEach, unbounded and bounded async ForEach, and small
 * membership and index queries. Pairs supplies the index used by the indexed ForEach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Extensions {
    public static class LinqExtensions {
        /// <summary>
        /// Any is checked first because Enumerable.Min and Max throw on an empty sequence of a
        /// non-nullable value type; empty input returns defaultValue instead.
        /// </summary>
        public static TResult MinOrDefault<TSource, TResult>(this ICollection<TSource> source, System.Func<TSource, TResult> selector,
                                                             TResult defaultValue)
            => source.Any()
                ? source.Min(selector)
                : defaultValue;

        /// <summary>
        /// With a Func selector, Min binds to Enumerable.Min. The query therefore runs once for Any
        /// and is then enumerated in memory for Min.
        /// </summary>
        public static TResult MinOrDefault<TSource, TResult>(this IQueryable<TSource> source, System.Func<TSource, TResult> selector,
                                                             TResult defaultValue)
            => source.Any()
                ? source.Min(selector)
                : defaultValue;

        public static TResult MaxOrDefault<TSource, TResult>(this ICollection<TSource> source, System.Func<TSource, TResult> selector,
                                                             TResult defaultValue)
            => source.Any()
                ? source.Max(selector)
                : defaultValue;

        public static TResult MaxOrDefault<TSource, TResult>(this IQueryable<TSource> source, System.Func<TSource, TResult> selector,
                                                             TResult defaultValue)
            => source.Any()
                ? source.Max(selector)
                : defaultValue;

        /// <summary>
        /// Returns the same list after clearing it, so the call can be chained.
        /// </summary>
        public static IList<T> ClearAnd<T>(this IList<T> list) {
            list.Clear();
            return list;
        }

        /// <summary>
        /// Elements are added one at a time through Add, so an observable list raises a change for
        /// each element.
        /// </summary>
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> source) {
            foreach (var element in source) {
                list.Add(element);
            }
        }

        /// <summary>
        /// Lazy: the index counts from 0 in enumeration order, so [a, b] yields (0, a), (1, b).
        /// </summary>
        public static IEnumerable<(int, T)> Pairs<T>(this IEnumerable<T> source) {
            int i = 0;
            foreach (T element in source) {
                yield return (i++, element);
            }
        }

        /// <summary>
        /// Copies into a new list before reversing, so the source is left untouched and is
        /// enumerated in full at the call.
        /// </summary>
        public static IEnumerable<T> AsReverse<T>(this IEnumerable<T> source) {
            var temp = source.ToList();
            temp.Reverse();
            return temp;
        }

        public static void ForEach<T>(this IEnumerable<T> source, System.Action<T> action) {
            // Unlike List<T>.ForEach, this works on any sequence; a null argument throws before
            // any element is visited.
            if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            foreach (var element in source) {
                action(element);
            }
        }

        /// <summary>
        /// The action receives the element first and its zero-based index second.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, System.Action<T, int> action) {
            if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            foreach (var (i, element) in source.Pairs()) {
                action(element, i);
            }
        }

        /// <summary>
        /// Starts the body for every element at once and completes when all have completed.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, System.Func<T, Task> body)
            => Task.WhenAll(source.Select(body));

        /// <summary>
        /// The source is split into degreeOfParallelism chunks, each worked through in order on
        /// its own thread-pool task.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, int degreeOfParallelism, System.Func<T, Task> body)
            => Task.WhenAll(Partitioner.Create(source).GetPartitions(degreeOfParallelism).Select(partition => Task.Run(async () => {
                // Partitions pull elements from the shared source as they go, and each partition
                // awaits its body before taking the next element. At most degreeOfParallelism
                // bodies therefore run at once. Disposing the partition releases its enumerator.
                using (partition) {
                    while (partition.MoveNext()) {
                        await body(partition.Current);
                    }
                }
            })));

        /// <summary>
        /// True when any of values occurs in source. The source is searched again for each value,
        /// and an empty values array gives false.
        /// </summary>
        public static bool ContainsOneOf<T>(this IEnumerable<T> source, params T[] values) => values.Any(source.Contains);

        /// <summary>
        /// Returns the zero-based position of the first match in enumeration order, or -1 when
        /// nothing matches.
        /// </summary>
        public static int FindIndex<T>(this ICollection<T> collection, System.Func<T, bool> predicate) {
            int i = 0;
            foreach (T item in collection) {
                if (predicate(item)) {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Null-safe: a null source counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
        /// <summary>
        /// Copies the elements into a new ObservableCollection, so later changes to source are not
        /// reflected.
        /// </summary>
        public static ObservableCollection<T> AsObservable<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}
