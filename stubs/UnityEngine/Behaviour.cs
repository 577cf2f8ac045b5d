// Stand-in for UnityEngine.Behaviour: a component that can be enabled; holds the engine's message state.
using System;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool m_awoken;      // Awake was sent
        internal bool m_live;        // OnEnable was sent and OnDisable not since
        internal bool m_started;     // Start was sent

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                PlayerLoop.Sync(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_live; }
        }

        internal void SetEnabledRaw(bool value)
        {
            m_enabled = value;
        }

        // OnDisable (if live) and OnDestroy (if awoken), then forget coroutines and invokes.
        internal void SendDestroyMessages()
        {
            if (m_live)
            {
                m_live = false;
                PlayerLoop.SendMessage(this, PlayerLoop.Msg.OnDisable);
            }
            if (m_awoken)
            {
                m_awoken = false;
                PlayerLoop.SendMessage(this, PlayerLoop.Msg.OnDestroy);
            }
            PlayerLoop.Forget(this);
        }
    }
}
