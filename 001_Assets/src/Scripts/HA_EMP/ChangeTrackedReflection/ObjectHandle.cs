using System;

namespace ChangeTracked
{
    /// <summary>
    /// Tracks one owning object: Unchanged until the first reported change, then IsChanged, then
    /// Saved after MarkAsSaved. Every property and collection created here shares
    /// BeforePropertyChangesCallback.
    /// </summary>
    public class ObjectHandle //this is the corresponding state object for a state-object-child.
    {
        public State ParentObjectChangedState { get; private set; }
        public DateTime LastChangedTime { get; private set; } //last time any change to any property was made

        /// <summary>
        /// After this is called, the .ParentObjectChangedState is State.Saved
        /// After this is called, changes to the object are no longer allowed.
        /// </summary>
        public void MarkAsSaved()
        {
            ParentObjectChangedState = State.Saved;
        }

        /// <summary>
        /// All tracked members call this before their write. Throwing here for a saved object
        /// aborts the write before any value or state changes.
        /// </summary>
        void BeforePropertyChangesCallback()
        {
            if (ParentObjectChangedState == State.Saved)
            {
                throw new Exception("Changing a saved object is not allowed.");
            }
            ParentObjectChangedState = State.IsChanged;
            LastChangedTime = DateTime.Now;
        }

        ///<summary>
        /// Create a modification tracked property. Returns the property object. 
        /// </summary>
        public Property<ValueType> CreateProperty<ValueType>(ValueType initialVal) where ValueType : IEquatable<ValueType>
        {
            // Members can only be created before the first change. Once the object is changed or
            // saved, creation throws.
            if (ParentObjectChangedState != State.Unchanged) throw new Exception("Creating properties for a changed object is not allowed.");
            return new Property<ValueType>(initialVal, BeforePropertyChangesCallback);
        }

        ///<summary>
        /// Create a modification tracking list-object with two elements. 
        /// 
        /// </summary>
        public Array1D<ValueType> CreateArray1D<ValueType>(ValueType a, ValueType b) where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged) throw new Exception("Creating properties for a changed object is not allowed.");
            return new Array1D<ValueType>(BeforePropertyChangesCallback, a, b);
        }

        ///<summary>
        /// Create a modification tracking list-object with three elements. 
        /// 
        /// </summary>
        public Array1D<ValueType> CreateArray1D<ValueType>(ValueType a, ValueType b, ValueType c) where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged) throw new Exception("Creating properties for a changed object is not allowed.");
            return new Array1D<ValueType>(BeforePropertyChangesCallback, a, b, c);
        }

        /// <summary>
        /// Create a modification tracking list-object with an empty list. 
        /// </summary>
        public List1D<ValueType> CreateList1D<ValueType>() where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged) throw new Exception("Creating properties for a changed object is not allowed.");
            return new List1D<ValueType>(BeforePropertyChangesCallback);
        }

        ///<summary>
        /// Create a modification tracking list-object with a list of lists with size 'listSize'. 
        /// 
        /// WARNING: We cant' return the actual list because we had to return a list-object of modification-tracked objects.
        /// </summary>
        public Array1D_List1D<ValueType> CreateArray1D_List1D<ValueType>(int arraySize) where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged) throw new Exception("Creating properties for a changed object is not allowed.");
            return new Array1D_List1D<ValueType>(BeforePropertyChangesCallback, arraySize);
        }

        public ObjectHandle()
        {
            ParentObjectChangedState = State.Unchanged;
            // MinValue means no change has been reported yet.
            LastChangedTime = DateTime.MinValue;
        }

        /// <summary>
        /// Public entry to the private callback. It marks the object changed and stamps the time,
        /// and it throws if the object is already saved.
        /// </summary>
        public void SetLastChangedTimeToNow()
        {
            // This fixes a bug where doing changes deep down the object hierarchy
            // did not set LastChangedTime to a current time because this function
            // did not exist, and BeforePropertyChangesCallback is private (not inherited).
            BeforePropertyChangesCallback();
        }
    }
}
