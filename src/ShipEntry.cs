/*
 * A row in the ship browser: it holds either a file or embedded bytes, loads its BuildShipItem
 * from one of them in Start, draws the hull icon, and forwards clicks to the panel.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ShipEntry : MonoBehaviour
{
	public Text text;
	public Text dateText;
	public Image image;
	public BuildShipItem bsi;
	public GameObject deleteButton;
	[NonSerialized]
	public bool dead;
	public byte[] data;

	FileInfo _file;
	public FileInfo file
	{
		get { return _file; }
		set
		{
			_file = value;
			text.text = Path.GetFileNameWithoutExtension(_file.FullName);
			dateText.text = _file.LastWriteTime.ToString();
		}
	}

	private void Start()
	{
		// A file takes priority over data.
		if (file != null)
		{
			bsi.Init(file);
		}
		else if (data != null)
		{
			bsi.Init(data);
		}

		RefreshIcon();
	}
	public void RefreshIcon()
	{
		if (image.sprite != null)
		{
			image.sprite = null; // doesn't unload the old one(?)
			// In game, GameSpace is flagged to do the unloading; otherwise unused assets are
			// unloaded at once.
			if (GameSpace.instance != null)
			{
				GameSpace.instance.unloadUnusedAssetsFlag = true;
			}
			else
			{
				Resources.UnloadUnusedAssets();
			}
		}

		if (bsi.hullPlan != null)
		{
			image.sprite = BuildShipData.CreateIcon(bsi.hullPlan);
		}
	}
	public void OnClick()
	{
		FindObjectOfType<ShipBrowserPanel>().ShipRowClicked(this);
	}
	public void OnDeleteClicked()
	{
		FindObjectOfType<ShipBrowserPanel>().DeleteShip(this);
	}
	public void DestroyShipEntry()
	{
		dead = true;

		if (image.sprite != null)
		{
			image.sprite = null; // doesn't unload the old one(?)
			Resources.UnloadUnusedAssets();
		}

		Destroy(gameObject);
	}
}
