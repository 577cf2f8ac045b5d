/*
 * A build-panel button for one ship design. It extends BuildShipContainer, so the ship's type,
 * name, hull and module plans live in the inherited data, and it adds the on-screen parts. Each
 * frame, Update recolours the icon to match the linked command module's alert status, shows that
 * module's energy, shows or hides the delete button depending on the mode, and fades the
 * highlight. A press does one of three things: it hands this container to whichever loadout panel
 * is open, it builds the ship, or it moves the map to the ship already built. ReadData and
 * WriteData save and restore the button, including its link to a live module and its character.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using NBT.Tags;

public class BuildShipButton : BuildShipContainer, IPointerClickHandler, IPointerDownHandler {
	public Image image;
	public Text text;
	public Slider energySlider;
	public Button deleteButton;
	[NonSerialized]
	public Character character;
	public Image hilightImage;

	/// <summary>
	/// The ship built from this button, or null while none exists. Update and OnPointerDown behave
	/// differently depending on whether it is null.
	/// </summary>
	private CommandModule _commandModule;
	public CommandModule commandModule {
		get {
			return _commandModule;
		}
		set {
			_commandModule = value;
		}
	}

	/// <summary>
	/// When set to a non-empty value, Start applies it through shipType, which loads that type's
	/// defaults and redraws the icon.
	/// </summary>
	public string manualShipType;

    /// <summary>
    /// Reads the label text rather than the stored name, so the two agree only after the setter has
    /// run.
    /// </summary>
    public override string shipName {
		get {
			return text.text;
		}
		set {
			base.shipName = value;
			text.text = value;
		}
	}

	/// <summary>
	/// The base setter loads the type's default plans first, so the icon is redrawn from the new
	/// hull plan.
	/// </summary>
	public override string shipType {
		get {
			return base.shipType;
		}
		set {
			base.shipType = value;

			RefreshIcon();
		}
	}

	/// <summary>
	/// Frames left in the highlight fade. ShowHilight sets it to HILIGHT_VISIBLE_TIME and Update
	/// counts it down; with 10, alpha steps 0.9, 0.8 … down to 0.
	/// </summary>
	private int hilightVisibleCounter = 0;
	private int HILIGHT_VISIBLE_TIME = 10;
	private void Awake()
    {
    }

	// Use this for initialization
	void Start () {
		if (manualShipType != null && manualShipType != string.Empty) {
			shipType = manualShipType;
		}

		// Runs after the manual type is applied, because AssignCharacter decides what to do from
		// shipType.
		AssignCharacter();
	}

	// Update is called once per frame
	void Update () {
		// update "image" to indicate the ship's alert status
        if (commandModule != null) {
			// Starts at green, so any alert status other than the four checked below still shows
			// green.
			Color imageColor = Color.green;
			if (commandModule.alertStatus == CommandModule.ALERT_STATUS.GREEN) {
				imageColor = Color.green;
			} else if (commandModule.alertStatus == CommandModule.ALERT_STATUS.YELLOW) {
				imageColor = Color.yellow;
			} else if (commandModule.alertStatus == CommandModule.ALERT_STATUS.ORANGE) {
				imageColor = new Color(1.0f, 0.5f, 0.0f);
			} else if (commandModule.alertStatus == CommandModule.ALERT_STATUS.RED) {
				imageColor = Color.red;
			}
			image.color = imageColor;

			if (!energySlider.gameObject.activeSelf) {
				energySlider.gameObject.SetActive(true);
			}
			// Set every frame while a module exists, so the slider follows the module's stored
			// energy as a share of the pack receiver's MAX_ENERGY.
			energySlider.value = commandModule.energyStore / commandModule.packReceiverModule.MAX_ENERGY;
		} else {
			image.color = Color.white;

			if (energySlider.gameObject.activeSelf) {
				energySlider.gameObject.SetActive(false);
			}
		}

		// The delete button appears only in edit mode or while the opening panel is open, and
		// never on a Ship8 button.
		if (GameSpace.editMode || GameSpace.instance.openingPanel.gameObject.activeSelf) {
			if (shipType != "Ship8") {
				if (!deleteButton.gameObject.activeSelf) {
					deleteButton.gameObject.SetActive(true);
				}
			} else {
				if (deleteButton.gameObject.activeSelf) {
					deleteButton.gameObject.SetActive(false);
				}
			}
		} else {
			if (deleteButton.gameObject.activeSelf) {
				deleteButton.gameObject.SetActive(false);
			}
		}

		if (hilightVisibleCounter > 0) {
			hilightVisibleCounter--;

			// The cast to float makes 9 / 10 give 0.9 instead of integer 0. The image is hidden on
			// the frame the counter reaches zero.
			float newAlpha = (float)hilightVisibleCounter / HILIGHT_VISIBLE_TIME;
			hilightImage.color = new Color(hilightImage.color.r, hilightImage.color.g, hilightImage.color.b, newAlpha);

			if (hilightVisibleCounter == 0) {
				hilightImage.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Restarts the fade at full length. Alpha is forced to 1 only if the image was hidden; a
	/// visible image gets its alpha rewritten by Update on the next frame anyway.
	/// </summary>
	public void ShowHilight()
    {
		hilightVisibleCounter = HILIGHT_VISIBLE_TIME;
		if (!hilightImage.gameObject.activeSelf) {
			hilightImage.gameObject.SetActive(true);
			hilightImage.color = new Color(hilightImage.color.r, hilightImage.color.g, hilightImage.color.b, 1);
		}
    }

	/// <summary>
	/// Records whether an open loadout panel is editing this container before Cancel and
	/// DeleteBuildButton run. If it was, that panel is reset to Ship99 and pointed back at its own
	/// container through AssignSelfBSC. If both panels are open, the edit-loadout panel's container
	/// wins because it is checked last.
	/// </summary>
	public void OnDeleteClicked()
    {
		BuildShipContainer currentlyEditing = null;
		if (GameSpace.instance.openingPanel.gameObject.activeSelf) {
			currentlyEditing = GameSpace.instance.openingPanel.elop.buildShipContainer;
		}
		if (GameSpace.instance.gameControls.editLoadoutPanel.activeSelf) {
			currentlyEditing = GameSpace.instance.gameControls.editLoadoutPanel.GetComponent<EditLoadoutPanel>().buildShipContainer;
		}
		bool currentlyEditingThis = false;
		if (currentlyEditing == this) {
			currentlyEditingThis = true;
		}

		GameSpace.instance.gameControls.Cancel(false);
		GameSpace.instance.buildPanel.DeleteBuildButton(gameObject);

		if (currentlyEditingThis) {
			if (GameSpace.instance.openingPanel.gameObject.activeSelf) {
				GameSpace.instance.openingPanel.elop.shipType = "Ship99";
				GameSpace.instance.openingPanel.elop.AssignSelfBSC();
			}
			if (GameSpace.instance.gameControls.editLoadoutPanel.activeSelf) {
				GameSpace.instance.gameControls.editLoadoutPanel.GetComponent<EditLoadoutPanel>().shipType = "Ship99";
				GameSpace.instance.gameControls.editLoadoutPanel.GetComponent<EditLoadoutPanel>().AssignSelfBSC();
			}
		}
    }

	/// <summary>
	/// True if any headquarters ship's plan is a Ship8. The count check only exits early on an
	/// empty list.
	/// </summary>
	bool IsShip8Built()
    {
		if (GameSpace.instance.headquartersShips.Count == 0) {
			return false;
        }
		foreach (CommandModule commandModule in GameSpace.instance.headquartersShips) {
			if (commandModule.shipPlan is Ship8) {
				return true;
            }
        }

		return false;
    }

	public void OnPointerClick(PointerEventData data) {
	}

	/// <summary>
	/// With a loadout panel open, a press selects this container for editing, unless it is a Ship8.
	/// Otherwise it builds the ship if none exists, or centres the map on the existing ship and
	/// selects it.
	/// </summary>
	public void OnPointerDown(PointerEventData data) {
		if (GameSpace.instance.openingPanel.gameObject.activeSelf) {
			// If we're editing the ship type in the Opening Panel
			// then just set the value (we can't build the ship here)
			if (shipType != "Ship8") {
				GameSpace.instance.openingPanel.elop.buildShipContainer = this;
			}
		} else if (GameSpace.instance.gameControls.editLoadoutPanel.activeSelf) {
			if (shipType != "Ship8") {
				EditLoadoutPanel elp = GameSpace.instance.gameControls.editLoadoutPanel.GetComponent<EditLoadoutPanel>();
				elp.buildShipContainer = this;
			}
		} else {
			// Don't let people build Cargo Ship on the build panel
			// if it's already deployed
			if (shipType == "Ship8" && IsShip8Built()) {
				// A built Ship8 blocks another build unless the mission ended in victory or edit
				// mode is on. The second half of the condition amounts to complete &&
				// !completeVictory.
				if (!GameSpace.instance.missionStats.complete
					|| GameSpace.instance.missionStats.complete && !GameSpace.instance.missionStats.completeVictory) {
					if (!GameSpace.editMode) {
						return;
					}
				}
			}

			if (commandModule == null) {
				GameSpace.instance.gameControls.BuildShip(this);
			} else {
				GameSpace.instance.inputManager.MoveMap(commandModule.transform.position);
				GameSpace.instance.gameControls.Cancel(false);
				commandModule.selected = true;
			}
		}
	}

	/// <summary>
	/// Rebuilds the sprite from the current hull plan. It runs whenever the type changes or a hull
	/// is loaded.
	/// </summary>
	public void RefreshIcon()
    {
		image.sprite = CreateIcon(hullPlan);
    }

	/// <summary>
	/// Generate a sprite (image) for hullPlan
	/// </summary>
	/// <param name="hullPlan">The ship's hull plan to draw an image for</param>
	/// <returns></returns>
	public Sprite CreateIcon(int[,] hullPlan)
    {
		return BuildShipData.CreateIcon(hullPlan);
    }

	private void AssignCharacter()
    {
		// Ship8 buttons and untyped buttons get no character. Others take one from GameSpace's
		// characters, and ReadData returns it with ReturnCharacter before replacing it.
		if (shipType == null || shipType == "Ship8") {
			character = null;
        } else {
			character = GameSpace.instance.characters.GetCharacter();
		}
    }

	#region Save / Load

	/// <summary>
	/// Builds a fresh BuildShipData with a new module list and a copied hull array, so later edits
	/// to this button don't reach the result. shipName here is the label text.
	/// </summary>
	public override BuildShipData GetBuildShipData()
	{
		BuildShipData bsd = new BuildShipData();
		
		bsd.shipType = shipType;
		bsd.hullPlan = new int[hullPlan.GetLength(0), hullPlan.GetLength(1)];
		// Array.Copy treats both 2-D arrays as flat sequences of the same length and copies every
		// cell.
		Array.Copy(hullPlan, bsd.hullPlan, hullPlan.Length);

		bsd.modulePlans = new List<ShipPlan.ModulePlan>();
		foreach (ShipPlan.ModulePlan modulePlan in modulePlans) {
			bsd.modulePlans.Add(modulePlan);
		}
		
		bsd.commandModuleLoc = new IntPair(commandModuleLoc.x, commandModuleLoc.y);

		bsd.shipName = shipName;

		return bsd;
	}

    /// <summary>
    /// shipType is set first because its setter loads that type's defaults. The optional keys below
    /// then overwrite those defaults, and any missing key leaves its default in place.
    /// </summary>
    public virtual void ReadData(Tag tag)
    {
		shipType = (string) tag["s"];

		if (((TagCompound) tag).Contains("u")) {
			// Re-links to the live module by UID and points the module back at this button, so
			// each refers to the other.
			commandModule = (CommandModule) GameSpace.instance.GetModuleByUID((int) tag["u"]);
			commandModule.buildShipButton = this;
		}

		if (((TagCompound) tag).Contains("hw")) {
			int width = (int) tag["hw"];
			int height = (int) tag["hh"];
			int[] hp = (int[]) tag["hp"];
			// Rejects negative sizes and any array whose length differs from width × height; the
			// long cast keeps the product from overflowing int. For example, hw 3 and hh 2 need
			// exactly 6 values.
			if (width < 0 || height < 0 || hp == null || (long) width * height != hp.Length) {
				throw new System.IO.InvalidDataException("Hull plan size does not match its data");
			}
			hullPlan = new int[width, height];
			for (int i = 0; i < hp.Length; i++) {
				// Cells are stored row by row: index i goes to x = i % width, y = i / width, so i
				// = 4 with width 3 lands at (1, 1).
				hullPlan[i % width, i / width] = hp[i];
			}
		}
		// Redrawn here so the icon shows the loaded hull, not the default one the shipType setter
		// drew.
		RefreshIcon();

		if (((TagCompound) tag).Contains("cmx")) {
			int cmx = (int) tag["cmx"];
			int cmy = (int) tag["cmy"];
			commandModuleLoc = new IntPair(cmx, cmy);
		}

		if (((TagCompound) tag).Contains("mps")) {
			Vector3[] mp = (Vector3[]) tag["mps"];
			modulePlans = new List<ShipPlan.ModulePlan>();
			foreach (Vector3 v in mp) {
				// Each Vector3 holds module type, x and y as floats, which are truncated back to
				// ints.
				ShipPlan.ModulePlan modulePlan = new ShipPlan.ModulePlan(
					(ShipPlan.ModuleType) (int) v.x,
					(int) v.y,
					(int) v.z);
				modulePlans.Add(modulePlan);
			}
		}

		if (((TagCompound) tag).Contains("sn")) {
			shipName = (string) tag["sn"];
		}

		if (((TagCompound) tag).Contains("ch")) {
			// The character picked at Start goes back to the pool before the saved one replaces
			// it.
			if (character != null) {
				GameSpace.instance.characters.ReturnCharacter(character);
			}
			character = new Character();
			character.ReadData(tag["ch"]);
		}

		if (((TagCompound) tag).Contains("ct")) {
			customTexture = (byte[]) tag["ct"];
		}

		if (((TagCompound) tag).Contains("cbmt")) {
			customBumpMapTexture = (byte[]) tag["cbmt"];
		}
	}

	/// <summary>
	/// A null type is saved as Ship8 and is also stored back on the button. The module UID is
	/// written only while the module is alive, so a dead module's link is not saved.
	/// </summary>
	public virtual TagCompound WriteData()
    {
		TagCompound data = new TagCompound();

		if (shipType == null) {
			shipType = "Ship8";
		}
		data.Add("s", new TagString(shipType));

		if (commandModule != null && !commandModule.dead) {
			data.Add("u", new TagInt(commandModule.UID));
		}

		// Module plan
		Vector3[] mp = new Vector3[modulePlans.Count];
		int i = 0;
		foreach (ShipPlan.ModulePlan mps in modulePlans) {
			mp[i] = new Vector3((int) mps.moduleType, mps.locX, mps.locY);
			i++;
		}
		data.Add("mps", new TagVector3Array(mp));

		// Store hull plan
		if (this.hullPlan != null) {
			int width = this.hullPlan.GetLength(0);
			int height = this.hullPlan.GetLength(1);
			data.Add("hw", new TagInt(width));
			data.Add("hh", new TagInt(height));
			// Flattened row by row as x + y * width, the reverse of the mapping in ReadData.
			int[] h = new int[width * height];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					h[x + y * width] = this.hullPlan[x, y];
				}
			}
			data.Add("hp", new TagIntArray(h));
		}

		data.Add("cmx", new TagInt(commandModuleLoc.x));
		data.Add("cmy", new TagInt(commandModuleLoc.y));

		data.Add("sn", new TagString(shipName));

		if (character != null) {
			data.Add("ch", character.WriteData());
		}

		if (customTexture != null) {
			data.Add("ct", new TagByteArray(customTexture));
		}
		if (customBumpMapTexture != null) {
			data.Add("cbmt", new TagByteArray(customBumpMapTexture));
		}

		return data;
	}

	#endregion
}
