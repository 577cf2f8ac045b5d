using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows its text in a UI Text one character at a time, like typing. FadeOut fades the shown text
/// away; Reset brings it back.
/// </summary>
public class TypedText : MonoBehaviour
{
    public Text uiText;
    public float charactersPerSecond = 60f;
    public float fadeSeconds = 0.5f;

    private string _text = "";
    private float shownCount = 0;
    private bool fading = false;

    public string text
    {
        get { return _text; }
        set
        {
            _text = value ?? "";
            if (shownCount > _text.Length)
            {
                shownCount = _text.Length;
            }
            uiText.text = _text.Substring(0, (int)shownCount);
        }
    }

    /// <summary>
    /// Starts typing the text again from its first character, or shows it all at once.
    /// </summary>
    public void Reset(bool showImmediately)
    {
        fading = false;
        SetAlpha(1f);
        shownCount = showImmediately ? _text.Length : 0;
        uiText.text = _text.Substring(0, (int)shownCount);
    }

    public void FadeOut()
    {
        fading = true;
    }

    void SetAlpha(float a)
    {
        Color c = uiText.color;
        c.a = a;
        uiText.color = c;
    }

    void Update()
    {
        if (fading)
        {
            float a = uiText.color.a - (fadeSeconds > 0 ? Time.deltaTime / fadeSeconds : 1f);
            if (a <= 0)
            {
                a = 0;
                fading = false;
            }
            SetAlpha(a);
            return;
        }
        if (shownCount >= _text.Length)
        {
            return;
        }
        shownCount = Mathf.Min(shownCount + charactersPerSecond * Time.deltaTime, _text.Length);
        uiText.text = _text.Substring(0, (int)shownCount);
    }
}
