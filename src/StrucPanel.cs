/*
 * Tool panel for choosing structures or armor. While the panel is enabled, it sets the game
 * controls' editStruc flag. It shows the enemy and built toggles only in edit mode. The struc and
 * armor buttons switch mode by outlining the chosen button, and armor mode disables the nine
 * direction buttons. SetDirection stores a direction and outlines the button that matches it. The
 * public armor and direction fields hold the current choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class StrucPanel : MonoBehaviour {
    public Toggle enemyToggle;
    public Toggle builtToggle;
    public Button strucButton;
    public Button armorButton;
    public Button rightToggle;
    public Button topRightToggle;
    public Button topToggle;
    public Button topLeftToggle;
    public Button leftToggle;
    public Button bottomLeftToggle;
    public Button bottomToggle;
    public Button bottomRightToggle;
    public Button centerToggle;

    public bool armor = false;
    public int direction = 8;

    void OnEnable()
    {
        // The null checks let the panel be enabled before GameSpace or its controls exist. The
        // edit mode toggles are still set either way.
        if (GameSpace.instance != null && GameSpace.instance.gameControls != null) {
            GameSpace.instance.gameControls.editStruc = true;
        }
        // The enemy and built toggles are visible only while GameSpace.editMode is set.
        enemyToggle.gameObject.SetActive(GameSpace.editMode);
        builtToggle.gameObject.SetActive(GameSpace.editMode);
    }

    void OnDisable()
    {
        // Clears the flag that OnEnable set.
        if (GameSpace.instance != null && GameSpace.instance.gameControls != null) {
            GameSpace.instance.gameControls.editStruc = false;
        }
    }

    public void StrucButtonClicked()
    {
        strucButton.GetComponent<Outline>().enabled = true;
        armorButton.GetComponent<Outline>().enabled = false;
        // Structure mode re-enables the direction buttons but keeps the stored direction.
        armor = false;

        rightToggle.interactable = true;
        topRightToggle.interactable = true;
        topToggle.interactable = true;
        topLeftToggle.interactable = true;
        leftToggle.interactable = true;
        bottomLeftToggle.interactable = true;
        bottomToggle.interactable = true;
        bottomRightToggle.interactable = true;
        centerToggle.interactable = true;
    }

    public void ArmorButtonClicked()
    {
        strucButton.GetComponent<Outline>().enabled = false;
        armorButton.GetComponent<Outline>().enabled = true;
        // Armor mode blocks direction choice, but direction keeps its last value.
        armor = true;

        rightToggle.interactable = false;
        topRightToggle.interactable = false;
        topToggle.interactable = false;
        topLeftToggle.interactable = false;
        leftToggle.interactable = false;
        bottomLeftToggle.interactable = false;
        bottomToggle.interactable = false;
        bottomRightToggle.interactable = false;
        centerToggle.interactable = false;
    }

    public void SetDirection(int dir)
    {
        // The direction is stored even when it matches no button; in that case every outline stays
        // off.
        direction = dir;

        // All outlines are cleared first, so at most one button stays highlighted.
        rightToggle.GetComponent<Outline>().enabled = false;
        topRightToggle.GetComponent<Outline>().enabled = false;
        topToggle.GetComponent<Outline>().enabled = false;
        topLeftToggle.GetComponent<Outline>().enabled = false;
        leftToggle.GetComponent<Outline>().enabled = false;
        bottomLeftToggle.GetComponent<Outline>().enabled = false;
        bottomToggle.GetComponent<Outline>().enabled = false;
        bottomRightToggle.GetComponent<Outline>().enabled = false;
        centerToggle.GetComponent<Outline>().enabled = false;

        // The chain compares dir against CDirection values cast to int, so dir must follow that
        // enum's numbering.
        if (dir == (int)CDirection.RIGHT) {
            rightToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.UP_RIGHT) {
            topRightToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.UP) {
            topToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.UP_LEFT) {
            topLeftToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.LEFT) {
            leftToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.DOWN_LEFT) {
            bottomLeftToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.DOWN) {
            bottomToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.DOWN_RIGHT) {
            bottomRightToggle.GetComponent<Outline>().enabled = true;
        }
        else if (dir == (int)CDirection.CENTER) {
            centerToggle.GetComponent<Outline>().enabled = true;
        }
    }
}
