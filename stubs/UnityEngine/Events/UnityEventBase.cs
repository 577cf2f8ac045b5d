// Stand-in for UnityEngine.Events.UnityEventBase: the listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase : ISerializationCallbackReceiver
    {
        internal List<Delegate> m_Calls = new List<Delegate>();

        protected UnityEventBase()
        {
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
                m_Calls.Add(call);
        }

        // Listeners added while an Invoke runs are called from the next Invoke on.
        internal Delegate[] Calls()
        {
            return m_Calls.ToArray();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }
    }
}
