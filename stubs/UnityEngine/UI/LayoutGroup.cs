// Stand-in for UnityEngine.UI.LayoutGroup: the base of the layout components (children are not moved).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
    }
}
