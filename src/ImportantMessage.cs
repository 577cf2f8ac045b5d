using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message that stays in the middle of the screen until hidden.
/// </summary>
public class ImportantMessage : MonoBehaviour
{
    public Text messageText;

    public void Show(string text)
    {
        messageText.text = text;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
