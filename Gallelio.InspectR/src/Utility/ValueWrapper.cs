/*
 * Holds a struct value in a reference type so it can be shared and changed in place; casting back
 * reads Value.
 */
namespace Gallelio.InspectR.Utility
{
    public class ValueWrapper<T> where T : struct
    {
        public ValueWrapper()
        {

        }

        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static explicit operator T(ValueWrapper<T> wrapper)
        {
            return wrapper.Value;
        }
    }
}
