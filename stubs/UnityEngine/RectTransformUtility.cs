// Stand-in for UnityEngine.RectTransformUtility: maps screen points onto a RectTransform's plane and world points to the screen.
namespace UnityEngine
{
    public sealed class RectTransformUtility
    {
        RectTransformUtility()
        {
        }

        // With no camera the screen is the world's XY plane (a screen-space overlay canvas).
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        // Casts the ray through the screen point onto the plane of rect; false if it misses.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                direction = (cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f)) - origin).normalized;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Approximately(along, 0f))
                return false;
            float enter = Vector3.Dot(rect.position - origin, normal) / along;
            if (enter <= 0f)
                return false;
            worldPoint = origin + direction * enter;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 worldPoint;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
                return false;
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
