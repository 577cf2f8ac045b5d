// Stand-in for UnityEngine.Transform: parent/children and local/world position, rotation, scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

        protected Transform()
        {
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_parent != null)
                    t = t.m_parent;
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == (object)m_parent)
                return;
            if ((object)parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if ((object)m_parent != null)
                m_parent.m_children.Remove(this);
            m_parent = parent;
            if ((object)parent != null)
                parent.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = (object)parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            PlayerLoop.SyncTree(m_gameObject);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; (object)t != null; t = t.m_parent)
                if ((object)t == (object)parent)
                    return true;
            return false;
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// This is the component-wise product of the local scales up the chain, and it ignores
        /// rotation. Unity derives lossyScale from the world matrix, so the two differ for a
        /// rotated child under a parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if ((object)m_parent == null)
                    return m_localScale;
                Vector3 p = m_parent.lossyScale;
                return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1f, 0f, 0f); }
        }

        // Local point -> parent space (T * R * S), then up the chain.
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 s = new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            Vector3 q = m_localRotation * s + m_localPosition;
            return (object)m_parent == null ? q : m_parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = (object)m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(m_localRotation) * (q - m_localPosition);
            return new Vector3(Div(r.x, m_localScale.x), Div(r.y, m_localScale.y), Div(r.z, m_localScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z)
        {
            return InverseTransformPoint(new Vector3(x, y, z));
        }

        public void Rotate(Vector3 eulerAngles)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        public Transform Find(string name)
        {
            if (name == null)
                return null;
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform c in t.m_children)
                    if (!c.m_destroyed && c.m_gameObject.name == part)
                    {
                        next = c;
                        break;
                    }
                if ((object)next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public int GetSiblingIndex()
        {
            if ((object)m_parent == null)
                return PlayerLoop.RootIndex(m_gameObject);
            return m_parent.m_children.IndexOf(this);
        }

        /// <summary>
        /// A root transform is left where it is in this stub, while Unity moves it to that index
        /// among the scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if ((object)m_parent == null)
                return;
            List<Transform> list = m_parent.m_children;
            list.Remove(this);
            if (index < 0)
                index = 0;
            if (index > list.Count)
                index = list.Count;
            list.Insert(index, this);
        }

        /// <summary>
        /// A root transform does not move here, while Unity makes it the last of the scene's root
        /// objects.
        /// </summary>
        public void SetAsLastSibling()
        {
            if ((object)m_parent != null)
                SetSiblingIndex(m_parent.m_children.Count);
        }

        /// <summary>
        /// This iterates a snapshot of the child list, so children added, removed or reparented
        /// during the loop do not affect it. Unity's enumerator instead reads the live children by
        /// index as it goes.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        // AddComponent<RectTransform>(): the same place in the hierarchy, as a RectTransform.
        internal RectTransform ReplaceWithRect()
        {
            RectTransform r = (RectTransform)m_gameObject.CreateComponent(typeof(RectTransform));
            r.m_parent = m_parent;
            r.m_children = m_children;
            r.m_localPosition = m_localPosition;
            r.m_localRotation = m_localRotation;
            r.m_localScale = m_localScale;
            foreach (Transform c in m_children)
                c.m_parent = r;
            if ((object)m_parent != null)
            {
                int i = m_parent.m_children.IndexOf(this);
                m_parent.m_children[i] = r;
            }
            int k = m_gameObject.m_components.IndexOf(this);
            m_gameObject.m_components[k] = r;
            m_children = new List<Transform>();
            m_parent = null;
            m_destroyed = true;
            return r;
        }

        // Instantiate: the pose and layout values of another transform.
        internal virtual void CopyFrom(Transform other)
        {
            m_localPosition = other.m_localPosition;
            m_localRotation = other.m_localRotation;
            m_localScale = other.m_localScale;
        }
    }
}
