// Stand-in for 2D Toolkit's tk2dBaseSprite: keeps the sprite's tint colour and own scale (nothing is drawn).
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]   // as 2D Toolkit: a sprite is a mesh the renderer draws
public class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField] Color _color = Color.white;
    [SerializeField] Vector3 _scale = Vector3.one;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    public void SetSprite(string spriteName)
    {
    }
}
