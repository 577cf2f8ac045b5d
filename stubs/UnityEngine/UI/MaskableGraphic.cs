// Stand-in for UnityEngine.UI.MaskableGraphic: a Graphic that a mask could clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic, IMaskable
    {
    }
}
