// Stand-in for UnityEngine.EventSystems.PointerEventData: a pointer event's button, position and objects.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }

        public GameObject pointerEnter { get; set; }

        public GameObject pointerDrag { get; set; }

        // The camera of the canvas the press hit; null for a screen-space overlay canvas.
        public Camera pressEventCamera { get; set; }
    }
}
