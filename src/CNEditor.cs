/*
 * Edits one corporation entry: a name, a CEO name and a 32x32 logo painted cell by cell with the
 * mouse. Show fills the fields and the logo texture from the caller's pixel array and restores the
 * saved paint, background and grid colors. Update maps the cursor onto logo cells and either
 * paints the cell under it or, in pick mode, copies that cell into whichever color the picker is
 * editing. Each color property pushes changes to its swatches and GameSettings, and GameSettings
 * is written when the panel is disabled. OnUpload encodes the texture as Base64 PNG and passes it
 * with the names to CNPanel.EditComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Text.RegularExpressions;

public class CNEditor : MonoBehaviour {
	/// <summary>
	/// Chooses which of the three colors the picker and the eyedropper act on; the three color
	/// buttons set it and OnColorSelected and Update read it.
	/// </summary>
	private enum CURRENT_COLOR_MODE {
		PAINT,
		BACKGROUND,
		GRID
	};


	public Camera mainCamera;
	public CNPanel cnpanel;
	public InputField corpName;
	public InputField ceoName;
	public RawImage corpLogo;
	public Image paintColorImage;
	public Image backgroundColorImage;
	public Image gridColorImage;
	public Image logoBackgroundImage;
	public Image logoGridImage;
	public ColorPicker colorPicker;
	public GameObject pickModeGameObject;
	public Text terms;

	private string key;
	private CURRENT_COLOR_MODE currentColorMode;

	private bool _pickMode;
	/// <summary>
	/// The setter also shows or hides pickModeGameObject, so the indicator always matches the flag.
	/// </summary>
	private bool pickMode {
		get {
			return _pickMode;
		}

		set {
			_pickMode = value;
			pickModeGameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Cell painted last during the current press; -1 means none, so a new press always paints and
	/// holding the mouse still does not repaint every frame.
	/// </summary>
	private int currentX = -1;
	private int currentY = -1;

	/// <summary>
	/// Logo colors in row-major order, index x + y * 32; the texture is refreshed from this array
	/// after each edit.
	/// </summary>
	private Color32[] pixels;

	private Color _paintColor;
	/// <summary>
	/// Setting a color also updates its swatch and GameSettings; the background and grid setters
	/// also tint the matching logo layer.
	/// </summary>
	private Color paintColor {
		get {
			return _paintColor;
		}

		set {
			_paintColor = value;
			paintColorImage.color = value;
			GameSettings.cnPaintColor = value;
		}
	}

	private Color _backgroundColor;
	private Color backgroundColor {
		get {
			return _backgroundColor;
		}

		set {
			_backgroundColor = value;
			backgroundColorImage.color = value;
			logoBackgroundImage.color = value;
			GameSettings.cnBackgroundColor = value;
		}
	}

	private Color _gridColor;
	private Color gridColor {
		get {
			return _gridColor;
		}

		set {
			_gridColor = value;
			gridColorImage.color = value;
			logoGridImage.color = value;
			GameSettings.cnGridColor = value;
		}
	}

	void Awake() {
		TextAsset t = Resources.Load ("uploadLicense") as TextAsset;
		terms.text = t.text;
	}

	public void OnDisable() {
		GameSettings.Write ();
	}

	/// <summary>
	/// Settings are read before the color properties are assigned below, so the stored colors are
	/// the ones restored. pixels should hold 32*32 entries to fill the texture.
	/// </summary>
	public void Show( string key, string name, string ceo, Color32[] pixels ) {
		GameSettings.Read ();

		this.key = key;
		this.pixels = pixels;
		corpName.text = name;
		ceoName.text = ceo;
		(corpLogo.texture as Texture2D).SetPixels32( pixels );
		(corpLogo.texture as Texture2D).Apply();
		gameObject.SetActive( true );
	
		paintColor = GameSettings.cnPaintColor;
		backgroundColor = GameSettings.cnBackgroundColor;
		gridColor = GameSettings.cnGridColor;
	}

	private void Update() {
		Vector2 localCursor;
		// A null camera suits a screen-space overlay canvas. Each cell is 8 local units, e.g.
		// local (100, 37) gives cell (12, 4) and index 12 + 4 * 32 = 140.
		RectTransformUtility.ScreenPointToLocalPointInRectangle ( (corpLogo.transform as RectTransform), (Vector2)Input.mousePosition, null, out localCursor);
		if (Input.GetMouseButton (0)) {
			// The int cast truncates toward zero, so local values between -8 and 0 still land in
			// cell 0.
			int x = (int)(localCursor.x / 8f);
			int y = (int)(localCursor.y / 8f);

			if( x >= 0 && y >= 0 && x < 32 && y < 32 ) {
				// picking mode. Change the current color.
				if( pickMode ) {
					// Pick mode is one-shot: the first click inside the logo clears it, and the
					// sampled color is also loaded into the picker.
					pickMode = false;
					if (currentColorMode == CURRENT_COLOR_MODE.PAINT) {
						paintColor = pixels[x + y * 32];
						colorPicker.CurrentColor = paintColor;
					} else if (currentColorMode == CURRENT_COLOR_MODE.BACKGROUND) {
						backgroundColor = pixels[x + y * 32];
						colorPicker.CurrentColor = backgroundColor;
					} else if (currentColorMode == CURRENT_COLOR_MODE.GRID) {
						gridColor = pixels[x + y * 32];
						colorPicker.CurrentColor = gridColor;
					}
				} else if( x != currentX || y != currentY ) {
					currentX = x;
					currentY = y;

					pixels[x + y * 32] = paintColor;
					(corpLogo.texture as Texture2D).SetPixels32( pixels );
					(corpLogo.texture as Texture2D).Apply();
				}
			}
		} else {
			// Releasing the button forgets the last cell, so the next press repaints even the same
			// cell.
			currentX = -1;
			currentY = -1;
		}
	}

	/// <summary>
	/// Replaces both the logo texture and the pixel array with the file's image, so painting
	/// continues on the loaded logo. An image of another size goes through TextureScale.Bilinear to
	/// reach 32x32; if LoadImage fails, nothing changes and a message is shown.
	/// </summary>
	public void LoadLogoFromFile( string file ) {
		// read in a 32x32 texture.
		byte[] image = File.ReadAllBytes (file);
		Texture2D tex = new Texture2D (2, 2);
		if (tex.LoadImage (image) ) {
			tex.filterMode = FilterMode.Point;
			// validate that the image is indeed 32x32.
			if (tex.width != 32 || tex.height != 32) {
				// scale the image to 32x32.
				TextureScale.Bilinear( tex, 32, 32 );
			}
			tex.Apply();
			corpLogo.texture = tex;
			pixels = tex.GetPixels32 ();
		} else {
			cnpanel.notifyPanel.Show ("Image cound not be loaded. Must be a valid PNG image file.");
		}
	}

	public void OnUpload() {
		// convert the image into a png.
		string base64Png = Convert.ToBase64String ( (corpLogo.texture as Texture2D).EncodeToPNG());
		string corporation = corpName.text;
		string ceo = ceoName.text;
		// The pattern allows only characters from space to tilde, and + rejects an empty name:
		// "Acme Inc." passes, "" and "Café" fail. The CEO name is not checked.
		if (!Regex.IsMatch (corporation, @"^[ -~]+$")) {
			cnpanel.notifyPanel.Show ("@Corporation name contains disallowed characters. Only printable ASCII characters are allowed.");
			return;
		}

		// submit the changes into the CN key.
		cnpanel.EditComplete (key, corporation, ceo, base64Png);

		// The editor closes only after the entry has been handed to CNPanel.
		gameObject.SetActive (false);
	}

	public void OnLoad() {
		cnpanel.mainMenu.LoadLogoIconClicked ();
	}

	/// <summary>
	/// Each color button records its mode, seeds the picker with that color and opens it;
	/// OnColorSelected then routes the result back by mode.
	/// </summary>
	public void OnPaintColorClicked() {
		currentColorMode = CURRENT_COLOR_MODE.PAINT;
		colorPicker.CurrentColor = paintColor;
		colorPicker.gameObject.SetActive (true);
	}

	public void OnBackgroundColorClicked() {
		currentColorMode = CURRENT_COLOR_MODE.BACKGROUND;
		colorPicker.CurrentColor = backgroundColor;
		colorPicker.gameObject.SetActive (true);
	}

	public void OnGridColorClicked() {
		currentColorMode = CURRENT_COLOR_MODE.GRID;
		colorPicker.gameObject.SetActive (true);
		colorPicker.CurrentColor = gridColor;
	}

	/// <summary>
	/// Arms the eyedropper; the next click on the logo samples a cell instead of painting.
	/// </summary>
	public void OnColorPicker() {
		pickMode = true;
	}

	/// <summary>
	/// Applies the picked color to the color chosen by the last color button.
	/// </summary>
	public void OnColorSelected( Color c ) {
		if( currentColorMode == CURRENT_COLOR_MODE.PAINT ) {
			paintColor = c;
		} else if (currentColorMode == CURRENT_COLOR_MODE.BACKGROUND) {
			backgroundColor = c;
		} else if ( currentColorMode == CURRENT_COLOR_MODE.GRID) {
			gridColor = c;
		}
	}
}
