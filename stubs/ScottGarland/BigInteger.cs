// Stand-in for ScottGarland's BigInteger, over System.Numerics.BigInteger.
using System;
using System.Globalization;
using N = System.Numerics.BigInteger;

namespace ScottGarland
{
    public partial struct BigInteger : IComparable, IComparable<BigInteger>, IEquatable<BigInteger>
    {
        readonly N v;

        BigInteger(N value) { v = value; }
        public BigInteger(long value) { v = new N(value); }
        public BigInteger(string digits) { v = N.Parse(digits.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture); }

        public bool IsZero => v.IsZero;
        public bool IsEven => v.IsEven;

        public static implicit operator BigInteger(long value) { return new BigInteger(value); }
        public static explicit operator long(BigInteger value) { return (long)value.v; }
        public static explicit operator int(BigInteger value) { return (int)value.v; }

        public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.v + b.v); }
        public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.v - b.v); }
        public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.v * b.v); }
        public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(a.v / b.v); }
        public static BigInteger operator %(BigInteger a, BigInteger b) { return new BigInteger(a.v % b.v); }
        public static BigInteger operator -(BigInteger a) { return new BigInteger(-a.v); }
        public static BigInteger operator ++(BigInteger a) { return new BigInteger(a.v + 1); }
        public static BigInteger operator --(BigInteger a) { return new BigInteger(a.v - 1); }
        public static bool operator ==(BigInteger a, BigInteger b) { return a.v == b.v; }
        public static bool operator !=(BigInteger a, BigInteger b) { return a.v != b.v; }
        public static bool operator <(BigInteger a, BigInteger b) { return a.v < b.v; }
        public static bool operator <=(BigInteger a, BigInteger b) { return a.v <= b.v; }
        public static bool operator >(BigInteger a, BigInteger b) { return a.v > b.v; }
        public static bool operator >=(BigInteger a, BigInteger b) { return a.v >= b.v; }

        public int CompareTo(BigInteger other) { return v.CompareTo(other.v); }
        public int CompareTo(object obj) { return obj is BigInteger b ? CompareTo(b) : 1; }
        public bool Equals(BigInteger other) { return v == other.v; }
        public override bool Equals(object obj) { return obj is BigInteger b && Equals(b); }
        public override int GetHashCode() { return v.GetHashCode(); }
        public override string ToString() { return v.ToString(CultureInfo.InvariantCulture); }
    }
}
