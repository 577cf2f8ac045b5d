using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box of the corporation-name screens: shows a message until OK is clicked.
/// </summary>
public class NotifyPanel : MonoBehaviour
{
    public Text messageText;

    public void Show(string message)
    {
        messageText.text = message;
        gameObject.SetActive(true);
    }

    public void OkClicked()
    {
        gameObject.SetActive(false);
    }
}
