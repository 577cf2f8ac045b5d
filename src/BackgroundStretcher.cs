/*
 * Every LateUpdate, stretches x by the screen aspect relative to 4:3 (16:9 gives about 1.33) and
 * keeps y at 0.77.
 */
using UnityEngine;

public class BackgroundStretcher : MonoBehaviour {

    private void LateUpdate()
    {
        float aspect = (float)Screen.width / (float)Screen.height;
        aspect = aspect / 1.33333334f;

        this.transform.localScale = new Vector3(aspect, 0.77f, 1f);    
    }
}
