/*
 * Keeps distinct items in sorted order so that two sets with the same items compare equal and hash
 * alike. This lets a set act as a dictionary key. Add keeps the list sorted, and equality and
 * hashing both walk that sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HA {
	public class HashableSet<T> {
		private List<T> payload;
		public HashableSet(T firtItemInSet) {
			payload = new List<T>();
			payload.Add(firtItemInSet);
		}
		public HashableSet() {
			payload = new List<T>();
		}

		/// <summary>
		/// BinarySearch needs the list to stay sorted and T to be comparable by the default
		/// comparer. When the item is found, Add returns false and leaves the set unchanged. When
		/// it is not found, the result is the complement of the insertion point: adding 3 to [2,5]
		/// gives -2, ~-2 is 1, and the list becomes [2,3,5].
		/// </summary>
		public bool Add(T addThis) {
			int binaryResult = payload.BinarySearch(addThis);
			if ( binaryResult >= 0 ) return false;
			payload.Insert( ~ binaryResult, addThis );
			return true;
		}

		/// <summary>
		/// The shift and XOR depend on order; two items give (h(a) &lt;&lt; 1) ^ h(b). Sorting
		/// makes equal sets produce the same hash, and an empty set hashes to 0.
		/// </summary>
		public override int GetHashCode() {
			int retVal=0;
			foreach ( var i in payload ) {
				retVal <<= 1;
				retVal ^= i.GetHashCode();
			}
			return retVal;
		}

		public override bool Equals(object obj) {
			if ( obj == null || GetType() != obj.GetType() ) {
				return false;
			}
			HashableSet<T> other = (HashableSet<T>)obj;
			return payload.SequenceEqual(other.payload);
		}

		public bool Equals(HashableSet<T> other ) {
			if ( (object)other == null ) return false;
			return payload.SequenceEqual(other.payload);
		}
		public static bool operator ==(HashableSet<T> x, HashableSet<T> y) {
			if ( (object)x == null && (object)y == null ) return true;
			if ( (object)x == null || (object)y == null ) return false;
			return x.payload.SequenceEqual(y.payload);
    }

		public static bool operator !=(HashableSet<T> x, HashableSet<T> y) {
			if ( (object)x == null && (object)y == null ) return false;
			if ( (object)x == null || (object)y == null ) return true;
			return !x.payload.SequenceEqual(y.payload);
		}



		public bool SetEquals(HashableSet<T> other) {
			return this.Equals(other);
		}
	}
}
