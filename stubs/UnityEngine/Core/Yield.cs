// Stand-in for Unity's yield instructions, Coroutine and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_EndOfFrame;
        internal object m_Wait;
        internal float m_WaitUntil;
        internal int m_YieldFrame;
        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) Arm();
                // The 1e-5 s tolerance ends the wait slightly before the mark, while Unity keeps
                // waiting until realtimeSinceStartup reaches it.
                if (Time.realtimeSinceStartup + 1e-5f < m_Until) return true;
                // This clears the mark directly, where Unity calls Reset(), so a subclass's
                // override of Reset does not run when the wait ends here.
                m_Until = -1; return false;
            }
        }
        internal void Arm() { m_Until = Time.realtimeSinceStartup + waitTime; }
        public override void Reset() { m_Until = -1; }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;
        public virtual bool isDone => m_IsDone;
        public virtual float progress => m_IsDone ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        protected internal void SetProgress(float p) { m_Progress = p; }
        protected internal void SetDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            var c = m_Completed; m_Completed = null;
            try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
    }
}
