// Stands in for the Realm package's Realms.RealmInteger<T>, the integer type the woven models read and write.
using System;

namespace Realms
{
    public struct RealmInteger<T> where T : struct, IComparable<T>, IFormattable
    {
        private readonly T value;

        private RealmInteger(T value) => this.value = value;

        public static implicit operator T(RealmInteger<T> integer) => integer.value;

        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);

        public override string ToString() => value.ToString();
    }
}
