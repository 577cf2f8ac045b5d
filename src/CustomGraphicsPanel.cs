using UnityEngine;
using UnityEngine.UI;
using System.IO;
#if UNITY_4_6 || UNITY_5_0 || UNITY_2017 || UNITY_2017_1_OR_NEWER
using UnityEngine.SceneManagement;
#endif

public class CustomGraphicsPanel : MonoBehaviour {

	public EditLoadoutPanel		elop;
	public GameObject			customTexturePanel;
	public GameObject			customBumpMapTexturePanel;
	public Toggle				manualBumpMapToggle;
	
	public Image				customTextureImage;
	public Image				customBumpMapTextureImage;

	public void OnEnable() {
        if (elop.buildShipContainer != null)
        {
            SetCustomImage(elop.buildShipContainer.customTexture);
            SetCustomBumpMapImage(elop.buildShipContainer.customBumpMapTexture);
        }
	}

	public void CloseButtonClicked() {
		this.gameObject.SetActive (false);
	}

	public void ExportTemplateButtonClicked() {
		byte[] texBytes = elop.GetShipFlatTexture();
        if (texBytes != null)
        {
            File.WriteAllBytes(FileManager.GetBaseDataDir() + "ShipTemplate.png", texBytes);
        }
	}

	public void LoadCustomTextureClicked() {
		GameObject fileBrowserObj = (GameObject)GameObject.Instantiate(elop.fileBrowserPanelPrefab);
		SkywardRay.FileBrowser.SkywardFileBrowser fb = fileBrowserObj.GetComponent<SkywardRay.FileBrowser.SkywardFileBrowser>();
		fb.Settings.RestrictOutputToOneFile = true;
		fb.Settings.AllowFolderAsOutput = false;
		fb.OpenFile(FileManager.GetBaseDataDir(), this.CustomTextureFileBrowserOutput, this.FileBrowserWindowClosed, new string[] { "png" });
		fb.ShowWindow();
	}

	public void LoadCustomBumpMapClicked() {
		GameObject fileBrowserObj = (GameObject)GameObject.Instantiate(elop.fileBrowserPanelPrefab);
		SkywardRay.FileBrowser.SkywardFileBrowser fb = fileBrowserObj.GetComponent<SkywardRay.FileBrowser.SkywardFileBrowser>();
		fb.Settings.RestrictOutputToOneFile = true;
		fb.Settings.AllowFolderAsOutput = false;
		fb.OpenFile(FileManager.GetBaseDataDir(), this.CustomBumpMapTextureFileBrowserOutput, this.FileBrowserWindowClosed, new string[] { "png" });
		fb.ShowWindow();
	}

	public void ClearCustomTextureClicked() {
        if (elop.buildShipContainer != null)
        {
			elop.buildShipContainer.customTexture = null;
			this.SetCustomImage(null);
            elop.buildShipContainerDirty = true;
            elop.RefreshCosts();
        }
	}

	public void ClearCustomBumpMapClicked() {
		if (elop.buildShipContainer != null) {
			elop.buildShipContainer.customBumpMapTexture = null;
			this.SetCustomBumpMapImage (null);
			elop.buildShipContainerDirty = true;
			elop.RefreshCosts ();
		}
	}

	public void ManualBumpMapToggleChanged(bool val) {
		customBumpMapTexturePanel.SetActive (val);
	}

	private void CustomTextureFileBrowserOutput(string[] paths) {
		Debug.Log ("FileBrowser Output");
		if (paths != null && paths.Length > 0) {
			byte[] fileBytes = File.ReadAllBytes(paths[0]);
            if (elop.buildShipContainer != null)
            {
                Debug.Log("Setting custom texture on BSD: " + fileBytes.Length);
				elop.buildShipContainer.customTexture = fileBytes;
				this.SetCustomImage(elop.buildShipContainer.customTexture);
                elop.buildShipContainerDirty = true;
                elop.RefreshCosts();
            }
		}
	}

	private void CustomBumpMapTextureFileBrowserOutput(string[] paths) {
		Debug.Log ("FileBrowser Output");
		if (paths != null && paths.Length > 0) {
			byte[] fileBytes = File.ReadAllBytes(paths[0]);
			if (elop.buildShipContainer != null) {
				Debug.Log("Setting custom bumpmap texture on BSD: " + fileBytes.Length);
				elop.buildShipContainer.customBumpMapTexture = fileBytes;
				this.SetCustomBumpMapImage(elop.buildShipContainer.customBumpMapTexture);
				elop.buildShipContainerDirty = true;
				elop.RefreshCosts();
			}
		}
	}

	private void FileBrowserWindowClosed() {
        
	}

	private void SetCustomImage(byte[] data) {
		if (data != null && data.Length > 0) {
			this.customTextureImage.gameObject.SetActive (true);
			Texture2D tex = TextureCache.GetCachedCustomTexture (data);
			Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			customTextureImage.sprite = sprite;
		}
		else {
			this.customTextureImage.gameObject.SetActive (false);
		}
	}
	
	private void SetCustomBumpMapImage(byte[] data) {
		if (data != null && data.Length > 0) {
			this.customBumpMapTextureImage.gameObject.SetActive (true);
			Texture2D tex = TextureCache.GetCachedCustomTexture (data);
			Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			customBumpMapTextureImage.sprite = sprite;
		}
		else {
			this.customBumpMapTextureImage.gameObject.SetActive (false);
		}
	}

}
