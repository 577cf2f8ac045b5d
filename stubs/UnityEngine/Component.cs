// Stand-in for UnityEngine.Component: a part of a GameObject, with the GetComponent family.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public Component()
        {
            // AddComponent sets the owner before construction, so a constructor may reach it.
            m_gameObject = GameObject.s_pendingOwner;
        }

        public GameObject gameObject
        {
            // A destroyed component still returns its object here, unlike Unity, where reading
            // gameObject from a destroyed component throws a MissingReferenceException.
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return (object)m_gameObject == null ? null : m_gameObject.transform; }
        }

        public override string name
        {
            get { return (object)m_gameObject == null ? base.name : m_gameObject.name; }
            set { if ((object)m_gameObject == null) base.name = value; else m_gameObject.name = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
                return;
            if (this is Transform && (object)m_gameObject != null && !m_gameObject.m_destroyed && m_gameObject.m_transform == this)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            Behaviour b = this as Behaviour;
            if (b != null)
                b.SendDestroyMessages();
            if ((object)m_gameObject != null)
                m_gameObject.m_components.Remove(this);
            m_destroyed = true;
        }
    }
}
