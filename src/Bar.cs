/*
 * Scales this transform to draw a bar whose width is val/maxVal of width. Dividing by textureSize
 * converts the sizes to scale; with val 50, maxVal 100, width 16 and textureSize 32, x is 0.25 and
 * y is 0.0625.
 */
using UnityEngine;

public class Bar : MonoBehaviour 
{
	public float textureSize = 32f;
	public float width = 16f;
	public float height = 2f;

    void Awake()
    {
        SetValue(0.0f, 100.0f);
    }

    public void SetValue(float val, float maxVal)
    {
		// A zero maximum gives a zero-width bar instead of dividing by zero.
		if (maxVal == 0f)
		{
			transform.localScale = new Vector3 (0f, height / textureSize, 1f);
		}
		else
		{
	        transform.localScale = new Vector3(val / maxVal * width / textureSize, height / textureSize, 1.0f);
		}
    }
}
