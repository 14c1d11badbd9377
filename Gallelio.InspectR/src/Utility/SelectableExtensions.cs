/*
 * Wraps values in Selectable<T>. The sequence form is lazy, so every enumeration creates new
 * wrappers, and selections made on earlier wrappers are not kept.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallelio.InspectR.Utility
{
    public static class SelectableExtensions
    {
        public static Selectable<T> AsSelectable<T>(this T value) => new Selectable<T> { Value = value };

        public static IEnumerable<Selectable<T>> AsSelectableItems<T>(this IEnumerable<T> source) =>
            source.Select(value => value.AsSelectable());
    }
}
