using UnityEngine;
using UnityEngine.UI;

// mimics the CNRow, but used for showing rows picked at random.
public class CNRandRow : MonoBehaviour {
	public RawImage image;
	public Text text;
	public Text ceoText;

	/// <summary>
	/// Left empty, because CNViewerPanel writes the image and texts directly.
	/// </summary>
	public void Init() {
	}
}
