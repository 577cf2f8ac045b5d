// Stand-in for UnityEngine's Camera: projection settings and the real screen/viewport/world mappings (orthographic, or perspective at the given distance); renders nothing.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float m_Aspect;
        private bool m_AspectSet;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            // Unity's Camera.main gives null when no enabled camera is tagged MainCamera; this
            // getter falls back to the first enabled one instead.
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled)
                        continue;
                    if (c.CompareTag("MainCamera"))
                        return c;
                    if (first == null)
                        first = c;
                }
                return first;
            }
        }

        /// <summary>
        /// The whole target's size; Unity's pixelWidth and pixelHeight follow the camera's viewport
        /// rect, which this stub has no way to set.
        /// </summary>
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        // Width over height of the target, unless set.
        public float aspect
        {
            get
            {
                if (m_AspectSet)
                    return m_Aspect;
                return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;
            }
            set
            {
                m_Aspect = value;
                m_AspectSet = true;
            }
        }

        public void ResetAspect()
        {
            m_AspectSet = false;
        }

        // Nothing is drawn: the target keeps its size and (blank) pixels.
        public void Render()
        {
        }

        // Half the view's height and width at distance z in front of the camera.
        private Vector2 HalfExtents(float z)
        {
            float halfHeight = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            if (half.x == 0f || half.y == 0f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }
    }
}
