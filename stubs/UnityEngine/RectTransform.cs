// Stand-in for UnityEngine.RectTransform: anchors, pivot, size and the rect they give (no canvas scaling).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The pivot stays at the centre here because no pivot property is exposed; Unity lets
        /// scripts read and set it.
        /// </summary>
        Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { Vector2 a = anchoredPosition; m_anchorMin = value; anchoredPosition = a; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { Vector2 a = anchoredPosition; m_anchorMax = value; anchoredPosition = a; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { Vector2 a = anchoredPosition; m_sizeDelta = value; anchoredPosition = a; }
        }

        // The point of the parent's rect the anchors refer to, in the parent's local space.
        Vector2 AnchorReference()
        {
            RectTransform p = m_parent as RectTransform;
            if ((object)p == null)
                return new Vector2(0f, 0f);
            Rect pr = p.rect;
            float ax = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
            float ay = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
            return new Vector2(pr.x + ax * pr.width, pr.y + ay * pr.height);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference();
                return new Vector2(m_localPosition.x - r.x, m_localPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                m_localPosition = new Vector3(value.x + r.x, value.y + r.y, m_localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, m_localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); m_localPosition = new Vector3(m_localPosition.x, m_localPosition.y, value.z); }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_sizeDelta.x * m_pivot.x, a.y - m_sizeDelta.y * m_pivot.y);
            }
            set
            {
                Vector2 cur = offsetMin;
                Vector2 off = new Vector2(value.x - cur.x, value.y - cur.y);
                Vector2 a = anchoredPosition;
                m_sizeDelta = new Vector2(m_sizeDelta.x - off.x, m_sizeDelta.y - off.y);
                anchoredPosition = new Vector2(a.x + off.x * (1f - m_pivot.x), a.y + off.y * (1f - m_pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_sizeDelta.x * (1f - m_pivot.x), a.y + m_sizeDelta.y * (1f - m_pivot.y));
            }
            set
            {
                Vector2 cur = offsetMax;
                Vector2 off = new Vector2(value.x - cur.x, value.y - cur.y);
                Vector2 a = anchoredPosition;
                m_sizeDelta = new Vector2(m_sizeDelta.x + off.x, m_sizeDelta.y + off.y);
                anchoredPosition = new Vector2(a.x + off.x * m_pivot.x, a.y + off.y * m_pivot.y);
            }
        }

        // Size = the parent's size times the anchor spread, plus sizeDelta; placed by the pivot.
        public Rect rect
        {
            get
            {
                float w = m_sizeDelta.x, h = m_sizeDelta.y;
                RectTransform p = m_parent as RectTransform;
                if ((object)p != null)
                {
                    Rect pr = p.rect;
                    w += pr.width * (m_anchorMax.x - m_anchorMin.x);
                    h += pr.height * (m_anchorMax.y - m_anchorMin.y);
                }
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            RectTransform r = other as RectTransform;
            if ((object)r == null)
                return;
            m_anchorMin = r.m_anchorMin;
            m_anchorMax = r.m_anchorMax;
            m_pivot = r.m_pivot;
            m_sizeDelta = r.m_sizeDelta;
        }
    }
}
