/*
 * Defines immutable two- and three-value tuples with value equality, usable as keys in
 * dictionaries or hash sets. Components are set once in the constructor. Equality compares them
 * pairwise with Object.Equals, and hashing mixes their hash codes with shifts and XOR so component
 * order matters. Inside namespace HA these types are found before System.Tuple.
 */
using System;

namespace HA
{
    public class Tuple<A, B, C> : IEquatable<Tuple<A, B, C>>
    {
        public A a { get; private set; }
        public B b { get; private set; }
        public C c { get; private set; }

        public Tuple(A _a, B _b, C _c)
        {
            a = _a;
            b = _b;
            c = _c;
        }

        /// <summary>
        /// &lt;&lt; binds tighter than ^, so this is ((ha &lt;&lt; 1 ^ hb) &lt;&lt; 1) ^ hc, with
        /// null components counted as 0. Hashes 1, 2, 3 give (2 ^ 2) &lt;&lt; 1 ^ 3 = 3, while 2,
        /// 1, 3 give (4 ^ 1) &lt;&lt; 1 ^ 3 = 9, so swapped components usually hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return ((a == null ? 0 : a.GetHashCode()) << 1 ^ (b == null ? 0 : b.GetHashCode())) << 1 ^ (c == null ? 0 : c.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance, even with equal components.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Tuple<A, B, C>)obj;
            // Object.Equals counts two null components as equal and otherwise calls the first
            // component's own Equals.
            return (Object.Equals(a, other.a) && Object.Equals(b, other.b) && Object.Equals(c, other.c));
        }
        public bool Equals(Tuple<A, B, C> other)
        {
            // The cast to object makes this a reference null test instead of a call back into the
            // overloaded == operator.
            if ((object)other == null)
            {
                return false;
            }
            return (Object.Equals(a, other.a) && Object.Equals(b, other.b) && Object.Equals(c, other.c));
        }

        /// <summary>
        /// Gives the same answer as Equals, and also counts two null tuples as equal.
        /// </summary>
        public static bool operator ==(Tuple<A, B, C> x, Tuple<A, B, C> y)
        {
            // If both are null, return true.
            if (((object)x == null) && ((object)y == null))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }
            return (Object.Equals(x.a, y.a) && Object.Equals(x.b, y.b) && Object.Equals(x.c, y.c));
        }

        public static bool operator !=(Tuple<A, B, C> x, Tuple<A, B, C> y)
        {
            // If both are null, return false.
            if (((object)x == null) && ((object)y == null))
            {
                return false;
            }

            // If one is null, but not both, return true.
            if (((object)x == null) || ((object)y == null))
            {
                return true;
            }
            // The exact negation of ==: any differing component makes the tuples unequal.
            return !Object.Equals(x.a, y.a) || !Object.Equals(x.b, y.b) || !Object.Equals(x.c, y.c);
        }
    }

    public class Tuple<A, B> : IEquatable<Tuple<A, B>>
    {
        public A a { get; private set; }
        public B b { get; private set; }

        public Tuple(A _a, B _b)
        {
            a = _a;
            b = _b;
        }

        public override int GetHashCode()
        {
            // Same mixing with one shift: hashes 3 and 5 give (3 << 1) ^ 5 = 6 ^ 5 = 3.
            return (a == null ? 0 : a.GetHashCode()) << 1 ^ (b == null ? 0 : b.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Tuple<A, B>)obj;
            return (Object.Equals(a, other.a) && Object.Equals(b, other.b));
        }
        public bool Equals(Tuple<A, B> other)
        {
            if ((object)other == null)
            {
                return false;
            }
            return (Object.Equals(a, other.a) && Object.Equals(b, other.b));
        }

        public static bool operator ==(Tuple<A, B> x, Tuple<A, B> y)
        {
            // If both are null, return true.
            if (((object)x == null) && ((object)y == null))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }
            return (Object.Equals(x.a, y.a) && Object.Equals(x.b, y.b));
        }

        public static bool operator !=(Tuple<A, B> x, Tuple<A, B> y)
        {
            // If both are null, return false.
            if (((object)x == null) && ((object)y == null))
            {
                return false;
            }

            // If one is null, but not both, return true.
            if (((object)x == null) || ((object)y == null))
            {
                return true;
            }
            return !Object.Equals(x.a, y.a) || !Object.Equals(x.b, y.b);
        }
    }
}
