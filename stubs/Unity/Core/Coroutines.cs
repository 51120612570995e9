// Stand-in for Unity's yield instructions: YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// Coroutine and AsyncOperation (Engine.cs resumes coroutines that wait on them).
using System;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal System.Collections.IEnumerator m_Routine;
        internal readonly System.Collections.Generic.Stack<System.Collections.IEnumerator> m_Stack = new System.Collections.Generic.Stack<System.Collections.IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;           // what the coroutine waits on (null: the next frame)
        internal float m_ResumeTime;
        internal int m_SteppedFrame = -1;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        public bool isDone => m_IsDone;
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }
        Action<AsyncOperation> m_Completed;

        // The stand-in's own hook: marks the operation done and tells the listeners.
        internal void Complete()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            m_Completed?.Invoke(this);
        }
    }
}
