/*
 * Extends List<T> with an enumerator that wraps back to the first element after the last, so its
 * MoveNext never reports an end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// A List<> that has a method of getting a cyclic enumerator. This is useful for
// talking texts and cyclic button text, for example.
public class ListWithCyclicEnumerator<T> : List<T>
{
    public IEnumerator<T> GetCyclicEnumerator()
    {
        // Boxing the struct into the interface keeps MoveNext's state changes across calls, and
        // this first MoveNext makes Current the first element at once.
        IEnumerator<T> ce = new CyclicEnumerator(this);
        ce.MoveNext();
        return ce;
    }


    struct CyclicEnumerator : IEnumerator<T>
    {
        IEnumerator<T> wrapped; 
        ListWithCyclicEnumerator<T> parent;


        public bool MoveNext()
        {
            bool res = wrapped.MoveNext();
            if (res)
                return true;

            // restart
            wrapped = parent.GetEnumerator();
            // On an empty list this still returns true and Current stays default(T).
            wrapped.MoveNext();
            return true;
        }
        
        
        public T Current
        {
            get { return wrapped.Current; }
        }

        object IEnumerator.Current
        {
            get { return wrapped.Current; }
        }
        
        public void Dispose() { }
        
        public void Reset()
        {
            // Unlike GetCyclicEnumerator, Reset does not advance, so MoveNext must be called
            // before Current is read again.
            wrapped = parent.GetEnumerator();

        }

        public CyclicEnumerator(ListWithCyclicEnumerator<T> _parent) : this()
        {
            this.parent = _parent;
            wrapped = this.parent.GetEnumerator();
        }
    }
}
