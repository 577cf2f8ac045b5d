using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Manages a 'script item' in a unit's editor. The item simply displays the script name
/// and the provided up, down and delete buttons.
/// </summary>
public class ScriptListOnUnitItem : MonoBehaviour, IPointerClickHandler
{

    /// <summary>
    /// The specified text component that is to display the script name
    /// </summary>
    public Text text;

    /// <summary>
    /// The index in the parent unit-editor's list of scripts.
    /// </summary>
    public int index;
    
    /// <summary>
    /// The common unit editor
    /// </summary>
    public CommonUnitEditor commonUnitEditor;

    /// <summary>
    /// Indicates whether or not this item is currently selected
    /// </summary>
    private bool _selected = false;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ScriptListOnUnitItem"/> is selected.
    /// </summary>
    /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Selection changes only the alpha, 1 when selected and 100/255 (about 0.39)
            // otherwise, keeping the RGB. An Image must be on this object.
            _selected = value;
            Image image = this.GetComponent<Image>();
            if (_selected)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, 255 / 255.0f);
            }
            else
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, 100 / 255.0f);
            }
        }
    }
    
    /// <summary>
    /// Implementation for IPointerClickhandler. This raises the commoneditor selected
    /// </summary>
    /// <param name="data">Data.</param>
    public void OnPointerClick(PointerEventData data)
    {   // this means the TEXT has been clicked ( weird ), so the best thing we can do is call this method with ourselves
        // raised when the item has been selected by clicking it.
        commonUnitEditor.SelectedScript(this.index);
    }


    /// <summary>
    /// Raised when the parent component would like this item deleted.
    /// </summary>
    public void DeleteButtonClicked()
    {
        // index is only as current as whatever last assigned it; this item never updates it after
        // Delete, MoveUp or MoveDown.
        commonUnitEditor.Delete(this.index);
    }

    /// <summary>
    /// Raised when the parent component would like this item moved up in its parent list.
    /// </summary>
    public void MoveUpButtonClicked()
    {
        commonUnitEditor.MoveUp(this.index);
    }

    /// <summary>
    /// Raised when the user would like this item moved down in the list
    /// </summary>
    public void MoveDownButtonClicked()
    {
        commonUnitEditor.MoveDown(this.index);
    }
}
