using System;

namespace ChangeTracked
{
    public class Property<ValueType> where ValueType : IEquatable<ValueType>
    {
        ValueType Val;
        Action BeforePropertChangesCallback; //called before any changed occur. get a chance to save previous state. Also called when a containing collection changes (list like objects).

        public ValueType Get()
        {
            return Val;
        }
        public void Set(ValueType newVal)
        {
            if (Object.Equals(Val, newVal)) return; //do not report a change to the tracking-parent object.
            BeforePropertChangesCallback();
            Val = newVal;
        }

        public Property(ValueType initialVal, Action beforePropertChangesCallback)
        {
            Val = initialVal;
            BeforePropertChangesCallback = beforePropertChangesCallback;
        }
    }
}
