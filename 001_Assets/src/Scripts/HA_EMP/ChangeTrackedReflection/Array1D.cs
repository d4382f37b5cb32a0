using System;

namespace ChangeTracked
{
    /// <summary>
    /// Fixed-size array of two or three elements, set at construction, that calls the owner's
    /// callback before each element change that actually alters a value.
    /// </summary>
    public class Array1D<ValueType> where ValueType : IEquatable<ValueType>
    {
        ValueType[] Vals;
        Action BeforePropertChangesCallback; //called before any changed occur. get a chance to save previous state. Also called when a containing collection changes (list like objects).

        public ValueType this[int i]
        {
            get { return Vals[i]; }
            set
            {
                if (Object.Equals(Vals[i], value)) return; //do not report a change to the tracking-parent object.
                // The callback runs before the write, so if it throws, the element keeps its old
                // value.
                BeforePropertChangesCallback();
                Vals[i] = value;
            }
        }

        public Array1D(Action beforePropertChangesCallback, ValueType a, ValueType b)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new ValueType[2] { a, b };
        }

        public Array1D(Action beforePropertChangesCallback, ValueType a, ValueType b, ValueType c)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new ValueType[3] { a, b, c };
        }

        public int Length { get { return Vals.Length; } }
    }
}
