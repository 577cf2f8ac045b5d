/*
 * Rescales up to seven background layers on every physics step. Each layer's scale is a base
 * scale, the larger screen side divided by 4096, plus a zoom that grows by that layer's own rate.
 */
using UnityEngine;

public class SpecialOpeningBackground : MonoBehaviour
{
    [System.NonSerialized]
    public float[] zoomRate = { 0.00025f, 0.00031f, 0.00037f, 0.00043f, 0.00049f, 0.00055f, -0.0025f};

    [System.NonSerialized]
    public float[] zoom = {0, 0, 0, 0, 0, 0, 0};

    /// <summary>
    /// Holds at most seven transforms, matching the length of zoom and zoomRate.
    /// </summary>
    public Transform[] images;

    void FixedUpdate()
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        float baseScale;

        // landscape
        if (screenWidth > screenHeight)
        {
            baseScale = (screenWidth / 4096f);
        }
        else
        {
            baseScale = (screenHeight / 4096f);
        }

        int count = 0;
        foreach(Transform image in images)
        {
            float z = zoom[count];
            if(z < 0f)
            {
                z = 0f;
            }

            float s;
            // The last layer starts with a negative rate that rises by 0.000005 per step. Its zoom
            // therefore dips below zero and the layer stays at scale 0 until the zoom turns
            // positive after about 1000 steps. It then grows from a sixteenth of the base scale.
            if (count == 6)
            {
                if(z == 0f)
                {
                    s = 0;
                }
                else
                {
                    s = baseScale / 16f + z;
                }
            }
            else
            {
                s = baseScale + z;
            }
            image.localScale = new Vector3(s, s, 1);
            zoom[count] += zoomRate[count];
            count++;
        }
        zoomRate[6] += 0.000005f;
    }
}
