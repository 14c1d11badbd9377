/*
 * General object helpers: run an action and return the same object, map a non-null object, test
 * membership in a set of choices, and turn an object's properties into multipart form content.
 */
using System;
using System.Linq;
using System.Net.Http;

namespace Gallelio.InspectR.Extensions {
    public static class ObjectExtensions {
        /// <summary>
        /// Used to invoke onto an object, with it treated as it's exact type and returned
        /// </summary>
        public static T With<T>(this T obj, System.Action<T> action) where T : class {
            action(obj);
            return obj;
        }

        public static T Map<T>(this object obj, System.Func<object, T> mapper) {
            // A null object short-circuits to default(T), and the mapper is not called.
            if (obj == null) {
                return default;
            }
            return mapper(obj);
        }

        public static bool IsOneOf<T>(this T obj, params T[] choices) => choices.Contains(obj);

        /// <summary>
        /// Each public property with a non-null value becomes a string part named after the
        /// property, with its content taken from ToString; properties holding null are left out.
        /// </summary>
        public static MultipartFormDataContent ToMultipartForm(this object o) {
            if (o == null) {
                throw new ArgumentNullException(nameof(o));
            }

            var result = new MultipartFormDataContent();
            var properties = o.GetType().GetProperties();
            foreach (var property in properties) {
                var value = property.GetValue(o);
                if (value == null) {
                    continue;
                }
                result.Add(new StringContent(value.ToString()), property.Name);
            }
            return result;
        }
    }
}
