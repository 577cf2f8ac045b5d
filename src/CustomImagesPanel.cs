/*
 * Builds and pages through the grid of custom image slots. Awake creates 326 CustomImageBox
 * instances, one per slot number, and parents each to one of six containers. The numeric bands
 * match the ones CustomImageBox uses for titles. Setting imageGroup shows one container and
 * highlights its button. Both arrays are indexed by the group number, so each needs at least six
 * entries, in the same order.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomImagesPanel : MonoBehaviour
{
    public GameObject customImageBoxPrefab;
    public Transform [] customImageBoxContainers;
    public Button [] imageGroupButtons;

    private int _imageGroup;
    public int imageGroup {
        get {
            return _imageGroup;
        }
        set {
            // Every button's "SelectedImage" child gets the same tint; only the selected group's
            // alpha goes from 0 to 1. The value must be a valid index into both arrays.
            _imageGroup = value;
            foreach (Button button in imageGroupButtons) {
                button.transform.Find("SelectedImage").GetComponent<Image>().color = new Color(0.56f, 0.82f, 1f, 0);
            }
            imageGroupButtons[imageGroup].transform.Find("SelectedImage").GetComponent<Image>().color = new Color(0.56f, 0.82f, 1f, 1);
            foreach (Transform container in customImageBoxContainers) {
                container.gameObject.SetActive(false);
            }
            customImageBoxContainers[imageGroup].gameObject.SetActive(true);
        }
    }

    public void OnCloseClicked()
    {
        if (GameSpace.instance.gameControls != null) {
            GameSpace.instance.gameControls.OutUI();
            GameSpace.instance.gameControls.OutMenuUI();
        }
        gameObject.SetActive(false);
    }

    void Awake()
    {
        for (int i = 0; i < 326; i++) {
            CustomImageBox customImageBox = GameObject.Instantiate(customImageBoxPrefab).GetComponent<CustomImageBox>();
            // SetParent keeps the world transform by default, so scale and local position are
            // reset to sit the box in the container's layout.
            customImageBox.transform.SetParent(GetContainer(i));
            customImageBox.transform.localScale = new Vector3(1, 1, 1);
            customImageBox.transform.localPosition = new Vector3(0, 0, 0);
            // Assigning this last runs the setter, which reads GameSpace.instance.customImages, so
            // that must exist when this panel wakes.
            customImageBox.imageNumber = i;
        }
    }

    Transform GetContainer(int i)
    {
        if (i < 90) {
            return customImageBoxContainers[0];
        } else if (i < 135) {
            return customImageBoxContainers[1];
        } else if (i < 163) {
            return customImageBoxContainers[2];
        } else if (i < 253) {
            return customImageBoxContainers[3];
        } else if (i < 298) {
            return customImageBoxContainers[4];
        } else if (i < 326) {
            return customImageBoxContainers[5];
        }

        // Numbers outside 0–325 fall back to the first container.
        return customImageBoxContainers[0];
    }

}
