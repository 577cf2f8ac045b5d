/*
 * Validates a new map's name and size from the create-map form, then starts the editor for it, and
 * fills the size fields from six preset buttons. CreateMapButtonClicked checks width, height and
 * name in turn and stops at the first failure with a message in errorText. On success it writes
 * the scaled size and the name into GameSpace statics before LoadingScreen.LoadGame opens the
 * editor. Both AspectRatioButtonClicked and the button labels read presetAspectRatio: 16:9 sizes
 * when it is on, square sizes when it is off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;


public class CreateMapMenuManager : MonoBehaviour {
    
    public InputField nameInput;
    public InputField widthInput;
    public InputField heightInput;
    public Text errorText;

    public Toggle presetAspectRatio;
    public Text button0Text;
    public Text button1Text;
    public Text button2Text;
    public Text button3Text;
    public Text button4Text;
    public Text button5Text;

    /// <summary>
    /// Each failed check corrects only the offending field and returns, so the user sees one error
    /// per click. The order is width too low, height too low, width too high, height too high, then
    /// name.
    /// </summary>
    public void CreateMapButtonClicked() {
        int width = 0;
        int height = 0;
        
        // A non-numeric or empty field leaves the value at 0, which the first range check reports
        // as too small and resets to 32.
        int.TryParse(widthInput.text, out width);
        int.TryParse(heightInput.text, out height);

        

        if (width < 32) {
            widthInput.text = "32";
            errorText.text = "Width must be >= 32";
            return;
        }

        if (height < 32) {
            heightInput.text = "32";
            errorText.text = "Height must be >= 32";
            return;
        }

        if (width > 500) {
            widthInput.text = "500";
            errorText.text = "Width must be <= 500";
            return;
        }

        if (height > 500) {
            heightInput.text = "500";
            errorText.text = "Height must be <= 500";
            return;
        }

        
        
        string name = nameInput.text;

        // Length is counted in characters, so names of 1 to 32 characters pass.
        if (name.Length <= 0 || name.Length > 32) {
            errorText.text = "Name length must be between 1 and 32";
            return;
        }

        

        // A folder with this name under the editor base directory counts as an existing map and
        // blocks creation.
        string path = FileManager.GetEditorBaseDir() + name;

        


        if (Directory.Exists(path)) {
            errorText.text = "Map already exists.";
            return;
        }


        // Sizes are stored four times larger in GameSpace, so the 160x90 preset becomes 640x360.
        GameSpace.GAMESPACE_WIDTH = width*4;
        GameSpace.GAMESPACE_HEIGHT = height*4;
        GameSpace.editorDirName = name;
      
        
        LoadingScreen.LoadGame(null, false, true, GameSpace.CATEGORY.EDITOR, -1); 
    }

    /// <summary>
    /// button is the preset index 0 to 5, and any other value leaves the fields unchanged. Every
    /// preset lies within the 32 to 500 range that CreateMapButtonClicked accepts.
    /// </summary>
    public void AspectRatioButtonClicked(int button) {
        if (presetAspectRatio.isOn) {
            switch (button) {
                case 0:
                    widthInput.text = "160";
                    heightInput.text = "90";
                    break;
                case 1:
                    widthInput.text = "256";
                    heightInput.text = "144";
                    break;
                case 2:
                    widthInput.text = "320";
                    heightInput.text = "180";
                    break;
                case 3:
                    widthInput.text = "384";
                    heightInput.text = "216";
                    break;
                case 4:
                    widthInput.text = "448";
                    heightInput.text = "252";
                    break;
                case 5:
                    widthInput.text = "480";
                    heightInput.text = "270";
                    break;
            }
        } else {
            switch (button) {
                case 0:
                    widthInput.text = "160";
                    heightInput.text = "160";
                    break;
                case 1:
                    widthInput.text = "256";
                    heightInput.text = "256";
                    break;
                case 2:
                    widthInput.text = "320";
                    heightInput.text = "320";
                    break;
                case 3:
                    widthInput.text = "384";
                    heightInput.text = "384";
                    break;
                case 4:
                    widthInput.text = "448";
                    heightInput.text = "448";
                    break;
                case 5:
                    widthInput.text = "480";
                    heightInput.text = "480";
                    break;
            }
        }
    }

    /// <summary>
    /// val is ignored because the labels are rebuilt from presetAspectRatio.isOn, which the toggle
    /// has already updated when this handler runs.
    /// </summary>
    public void AspectRatioToggled(bool val) {
        SetAspectRationTexts();
    }

    /// <summary>
    /// Each label matches the size AspectRatioButtonClicked writes for the same index and toggle
    /// state, so the two tables must change together.
    /// </summary>
    private void SetAspectRationTexts() {
        if (presetAspectRatio.isOn) {
            button0Text.text = "160x90";
            button1Text.text = "256x144";
            button2Text.text = "320x180";
            button3Text.text = "384x216";
            button4Text.text = "448x252";
            button5Text.text = "480x270";
        } else {
            button0Text.text = "160x160";
            button1Text.text = "256x256";
            button2Text.text = "320x320";
            button3Text.text = "384x384";
            button4Text.text = "448x448";
            button5Text.text = "480x480";
        }

    }

}
