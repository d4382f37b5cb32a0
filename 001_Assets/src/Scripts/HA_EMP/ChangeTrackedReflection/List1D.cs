using System;
using System.Collections.Generic;
using System.Linq;

namespace ChangeTracked
{
    /// <summary>
    /// Growable list that notifies the owner before Clear, Add, RemoveAt and any element write that
    /// alters a value. Reading and enumeration never call the callback.
    /// </summary>
    public class List1D<ValueType> : IEnumerable<ValueType> where ValueType : IEquatable<ValueType>
    {
        List<ValueType> Vals;
        Action BeforePropertChangesCallback; //called before any changed occur. get a chance to save previous state. Also called when a containing collection changes (list like objects).

        public List1D(Action beforePropertChangesCallback)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new List<ValueType>();
        }
        public void Clear()
        {
            if (Vals.Count <= 0) return; //do nothing.
            BeforePropertChangesCallback();
            Vals.Clear();
        }
        public void Add(ValueType val)
        {
            BeforePropertChangesCallback(); //We have to do this here because we do not know the current object state at the end of Clear().
            Vals.Add(val);
        }
        public int Count { get { return Vals.Count; } }

        public ValueType this[int i]
        {
            get { return Vals[i]; }
            set
            {
                // Equals is called on the stored element, so that element must not be null for
                // reference types.
                if (!Vals[i].Equals(value))
                {
                    BeforePropertChangesCallback();
                    Vals[i] = value;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Enumerates the live list, so calling Add or RemoveAt during a foreach makes List
            // throw InvalidOperationException.
            foreach (var e in Vals)
                yield return e;
        }

        System.Collections.Generic.IEnumerator<ValueType> System.Collections.Generic.IEnumerable<ValueType>.GetEnumerator()
        {
            foreach (var e in Vals)
                yield return e;
        }

        public void RemoveAt(int index)
        {
            // Reports before every removal, with no check on the index first.
            BeforePropertChangesCallback();
            Vals.RemoveAt(index);
        }
    }
}
