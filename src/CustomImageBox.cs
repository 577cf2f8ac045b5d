/*
 * Shows one of 326 numbered custom unit image slots, with a title and a preview. It can clear the
 * slot or fill it from a PNG chosen in a file browser. The image itself is stored and loaded by
 * GameSpace.instance.customImages, keyed by the slot number; this box only forwards the number and
 * repaints. Setting imageNumber updates the title and the preview together.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SkywardRay.FileBrowser;

public class CustomImageBox : MonoBehaviour
{
    public Text titleText;
    public RawImage image;

    private int _imageNumber;
    public int imageNumber {
        get {
            return _imageNumber;
        }
        set {
            _imageNumber = value;
            string imageName = String.Empty;
            // The slot numbers fall into six consecutive bands, each numbered from 0 with its own
            // suffix: 0–89, 90–134 "_128", 135–162 "_256", 163–252 "pp", 253–297 "_128pp", 298–325
            // "_256pp". For example, 140 gives "Custom5_256". From 326 upward the title is empty.
            if (_imageNumber < 90) {
                imageName = "Custom" + _imageNumber;
            } else if (_imageNumber < 135) {
                imageName = "Custom" + (_imageNumber - 90) + "_128";
            } else if (_imageNumber < 163) {
                imageName = "Custom" + (_imageNumber - 135) + "_256";
            } else if (_imageNumber < 253) {
                imageName = "Custom" + (_imageNumber - 163) + "pp";
            } else if (_imageNumber < 298) {
                imageName = "Custom" + (_imageNumber - 253) + "_128pp";
            } else if (_imageNumber < 326) {
                imageName = "Custom" + (_imageNumber - 298) + "_256pp";
            }
            titleText.text = imageName;
            RefreshImage();
        }
    }

    public void RefreshImage()
    {
        Texture2D texture = GameSpace.instance.customImages.GetUnitImage(imageNumber);
        if (texture != null) {
            image.texture = texture;
            // White shows the texture untinted. Black with no texture marks an empty slot.
            image.color = Color.white;
        } else {
            image.texture = null;
            image.color = Color.black;
        }
    }

    public void ClearButtonClicked()
    {
        GameSpace.instance.customImages.RemoveUnitImage(imageNumber);
        RefreshImage();
    }

    public void SelectButtonClicked()
    {
        SkywardFileBrowser fileBrowser = GameObject.Instantiate(GameSpace.instance.fileBrowserPanelPrefab).GetComponent<SkywardFileBrowser>();
        // The browser starts in the base data directory and lists only "png" files.
        fileBrowser.Settings.RestrictOutputToOneFile = true;
        fileBrowser.Settings.AllowFolderAsOutput = false;
        fileBrowser.OpenFile(FileManager.GetBaseDataDir(), this.FileBrowserOutput, this.FileBrowserWindowClosed, new string[] { "png" });
        fileBrowser.ShowWindow();
    }

    void FileBrowserOutput(string[] paths)
    {
        if (paths != null && paths.Length > 0) {
            // Only the first returned path is used.
            GameSpace.instance.customImages.LoadUnitImage(imageNumber, paths[0]);
            RefreshImage();
        }
    }

    void FileBrowserWindowClosed()
    {
        
    }

}
