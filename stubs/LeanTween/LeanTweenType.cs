// Stand-in for LeanTween's LeanTweenType: the easing curves a tween can follow.
public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeOutExpo,
    easeOutElastic
}
