// Stand-in for UnityEngine.UI.BaseVertexEffect: the base of effects that change a Graphic's mesh (no mesh is built here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseVertexEffect : UIBehaviour, IVertexModifier
    {
    }
}
