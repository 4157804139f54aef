using System;

namespace PowerLanguage.VolumeProfile {
    public struct Price : IEquatable<Price>
    {
        public Price(decimal value) : this()
        {
            Value = value;
        }

        public decimal Value { get; private set; }

        public bool Equals(Price other)
        {
            return Value == other.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct Pair<T>
    {
        public Pair(T first, T second) : this()
        {
            First = first;
            Second = second;
        }

        public T First { get; private set; }
        public T Second { get; private set; }
    }
}
