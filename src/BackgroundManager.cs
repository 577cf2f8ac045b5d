/*
 * Sets the background sprite. A background.png in the base data directory takes precedence, and
 * when it loads, the requested index is ignored and selectedBackground is left unchanged.
 * Otherwise a built-in sprite is chosen by index.
 */
using UnityEngine;
using System.IO;

public class BackgroundManager : MonoBehaviour 
{
	public Sprite[] backgrounds;
    [System.NonSerialized]
	public int selectedBackground = 0;
    Sprite diskSprite;

    /// <summary>
    /// Destroys the sprite built from the file when this component is disabled.
    /// </summary>
    void OnDisable()
    {
        if (diskSprite != null)
        {
            Destroy(diskSprite);
        }
    }
    
    public void SetBackground(int number)
    {
        if (SetFromDisk())
            return;

        // An out-of-range number leaves both the sprite and selectedBackground unchanged.
        if (number >= 0 && number < backgrounds.Length)
        {
            selectedBackground = number;
            this.GetComponent<SpriteRenderer>().sprite = backgrounds[number];
        }
    }

    bool SetFromDisk()
    {
        try
        {
            string fileName = FileManager.GetBaseDataDir() + "background.png";

            if (System.IO.File.Exists(fileName))
            {
                byte[] fileData = System.IO.File.ReadAllBytes(fileName);
                // LoadImage resizes this 2 by 2 placeholder to the file's image size.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(fileData);
                // The sprite rect is fixed at 2048 by 2048 pixels, with a centre pivot and 1 pixel
                // per unit.
                Sprite s = Sprite.Create(tex, new Rect(0f, 0f, 2048f, 2048f), new Vector2(0.5f, 0.5f), 1f);
                this.GetComponent<SpriteRenderer>().sprite = s;
                diskSprite = s;

                return true;
            }
            else
            {
                return false;
            }
        }
        catch (System.Exception e)
        {
            // Any error reading or loading the file falls back to the built-in backgrounds.
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
            return false;
        }
    }
}
