using System;
using System.Collections.Generic;
using System.Linq;

namespace ChangeTracked
{
    /// <summary>
    /// A fixed number of inner lists, all created empty in the constructor, so indexing never
    /// yields a null list.
    /// </summary>
    public class Array1D_List1D<ValueType> where ValueType : IEquatable<ValueType>
    {
        List<ValueType>[] Vals;
        Action BeforePropertChangesCallback; //called before any changed occur. get a chance to save previous state. Also called when a containing collection changes (list like objects).

        public Array1D_List1D(Action beforePropertChangesCallback, int arraySize)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new List<ValueType>[arraySize];
            for (int i = 0; i < arraySize; i++)
            {
                Vals[i] = new List<ValueType>();
            }
        }

        /// <summary>
        /// Each access returns a new wrapper around the same stored list and callback, so the
        /// wrapper holds no state and changes go straight to the stored list.
        /// </summary>
        public SublistWrapper this[int i] { get { return new SublistWrapper(BeforePropertChangesCallback, Vals[i]); } }

        public int Length { get { return Vals.Length; } }

        /// <summary>
        /// Exposes only Clear, Add, indexed read and Count, so every change to an inner list passes
        /// through the callback.
        /// </summary>
        public class SublistWrapper
        {
            List<ValueType> WrappedList;
            Action BeforePropertChangesCallback; //called before any changed occur. get a chance to save previous state. Also called when a containing collection changes (list like objects).

            public SublistWrapper(Action beforePropertChangesCallback, List<ValueType> wrappedList)
            {
                BeforePropertChangesCallback = beforePropertChangesCallback;
                WrappedList = wrappedList;
            }

            public void Clear()
            {
                // Clearing an already empty list is not a change, so the owner is not told.
                if (WrappedList.Count <= 0) return; //do nothing.
                BeforePropertChangesCallback();
                WrappedList.Clear();
            }

            public ValueType this[int i] { get { return WrappedList[i]; } }

            public void Add(ValueType val)
            {
                // Unlike Clear, this always reports, even when the value is already present.
                BeforePropertChangesCallback(); //We have to do this here because we do not know the current object state at the end of Clear().
                WrappedList.Add(val);
            }
            public int Count { get { return WrappedList.Count; } }
        }
    }
}
