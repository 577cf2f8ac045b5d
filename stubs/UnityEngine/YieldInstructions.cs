// Stand-in for UnityEngine's yield instructions: YieldInstruction, WaitForEndOfFrame, Coroutine, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // An object a coroutine waits on while keepWaiting is true (WWW implements it).
    public interface IYieldWait
    {
        bool keepWaiting { get; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_lastStepFrame = -1;
        internal bool m_done;

        internal Coroutine()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_isDone;
        internal bool m_allowSceneActivation = true;
        internal string m_sceneName;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        public bool allowSceneActivation
        {
            get { return m_allowSceneActivation; }
            set { m_allowSceneActivation = value; }
        }
    }
}
