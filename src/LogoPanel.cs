/*
 * When enabled, squeezes both bone objects to zero width at once. After half a second it tweens
 * them back to full width over two seconds with an elastic ease.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// The panel that shows the game logo animation
/// </summary>
public class LogoPanel : MonoBehaviour
{
    LTDescr tween;

    public GameObject bone0;
    public GameObject bone1;


    public void OnEnable()
    {
        Invoke("Show", 0.5f);
        bone0.transform.localScale = new Vector3(0, 1, 1);
        bone1.transform.localScale = new Vector3(0, 1, 1);
    }


    void Show() {
        LeanTween.scaleX(bone0, 1, 2).setEase(LeanTweenType.easeOutElastic);
        LeanTween.scaleX(bone1, 1, 2).setEase(LeanTweenType.easeOutElastic);
    }
}
