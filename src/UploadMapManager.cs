/*
 * Show turns the mission bytes into Base64, fills the name fields from the history entry and saved
 * settings, and activates the dialog. OnUploadClicked checks both names, saves a changed user
 * name, and starts UploadCo, which posts the form. The uploading flag blocks a second upload and
 * Cancel until the reply arrives. On success the name and uploaded flag are recorded in history
 * and the dialog hides itself; otherwise the status line shows the error or the server's message.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// The dialog that shares a Simulacrum mission: shows the mission's name and the player's name,
/// posts the mission code to the server, marks the mission uploaded in SimulacrumHistory and
/// closes itself. HistoryPanel waits for it to become inactive.
/// </summary>
public class UploadMapManager : MonoBehaviour
{
    public InputField mapNameInput;
    public InputField userNameInput;
    public Text statusText;

    string missionCode;
    bool uploading = false;

    public void Show(byte[] missionCode)
    {
        // This Base64 string is both the history key and the posted code; UploadCo decodes it back
        // to bytes to compute the GUID.
        this.missionCode = Convert.ToBase64String(missionCode);
        SimulacrumHistory.SimulacrumHistoryData data = SimulacrumHistory.GetData(this.missionCode);
        mapNameInput.text = data != null ? data.name : string.Empty;
        userNameInput.text = GameSettings.userName != null ? GameSettings.userName : string.Empty;
        statusText.text = string.Empty;
        uploading = false;
        gameObject.SetActive(true);
    }

    public void OnUploadClicked()
    {
        if (uploading)
            return;
        string name = mapNameInput.text.Trim();
        string user = userNameInput.text.Trim();
        if (name.Length == 0)
        {
            statusText.text = "Enter a mission name.";
            return;
        }
        if (user.Length == 0)
        {
            statusText.text = "Enter a user name.";
            return;
        }
        // Settings are written only when the name differs, so an unchanged name costs no save.
        if (user != GameSettings.userName)
        {
            GameSettings.userName = user;
            GameSettings.Write();
        }
        // Set before the coroutine starts, so further clicks and Cancel are ignored until the
        // reply.
        uploading = true;
        statusText.text = "Uploading...";
        StartCoroutine(UploadCo(name, user));
    }

    public void OnCancelClicked()
    {
        if (uploading)
            return;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The server replies "0" when it stored the mission; anything else is "1 message".
    /// </summary>
    IEnumerator UploadCo(string name, string user)
    {
        string url = "http://games.example/game/simulacrumUpload.php";
        WWWForm form = new WWWForm();
        form.AddField("code", missionCode);
        form.AddField("guid", ProceduralMap.CalculateMissionGUID(Convert.FromBase64String(missionCode)));
        form.AddField("name", name);
        form.AddField("user", user);
        form.AddField("group", GameSettings.groupName != null ? GameSettings.groupName : string.Empty);
        form.AddField("key", SimpleMD5.Hash(FileManager.GetKey()));

        WWW www = new WWW(url, form);
        yield return www;

        // Cleared before the result is checked, so after an error the player can retry or cancel.
        uploading = false;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("WWW Error: " + www.error);
            statusText.text = "Error: " + www.error;
            yield break;
        }
        string reply = www.text.Trim();
        // Only the first character is checked, so both "0" and "0 stored" count as success.
        if (reply.StartsWith("0"))
        {
            SimulacrumHistory.SetName(missionCode, name);
            SimulacrumHistory.SetUploaded(missionCode, true);
            gameObject.SetActive(false);
        }
        else
        {
            // For a reply like "1 Name taken", Substring(2) drops the code and space and shows
            // "Name taken"; a bare "1" shows the generic text.
            statusText.text = reply.Length > 2 ? reply.Substring(2) : "Upload failed.";
        }
    }
}
