// Stand-in for the UnityEngine.UI interfaces of the canvas, layout, masking and mesh systems (nothing draws, so they are empty).
namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
    }

    public interface ILayoutController
    {
    }

    public interface ILayoutElement
    {
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface IMaskable
    {
    }

    public interface IVertexModifier
    {
    }
}
