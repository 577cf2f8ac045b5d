/*
 * Drives a fleet control panel for the ships in GameSpace.instance.selectedShips. Each button
 * toggles or cycles one setting across all selected ships, and RefreshButtons rebuilds the panel
 * from those ships' current settings. For each module type, GetModulesInSelectedShips decides
 * whether its button appears, and GetModuleStateInSelectedShips folds the ships' modes into one
 * value that both the label and the next click use. The module click handlers write the new mode,
 * call RefreshModuleRangeIndicatorsOnLoad on every selected ship, then call RefreshButtons so the
 * panel matches. Update rebuilds the buttons when the global amp gem count changes and refreshes
 * the amp release countdown every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShipControlPanel : MonoBehaviour
{
	/// <summary>
	/// Button tints: onColor marks the ON value, offColor the OFF value, and middleColor any other
	/// value of a multi-state fire mode.
	/// </summary>
	Color onColor = new Color(45f / 255f, 70f / 255f, 45f / 255f);
	Color offColor = new Color(90f / 255f, 45f / 255f, 45f / 255f);
	Color middleColor = new Color(110f / 255f, 110f / 255f, 25f / 255f);

	public Sprite ampGemPresent;
	public Sprite ampGemAbsent;
	public GameObject titleText;
	public GameObject destroyButton;
	public GameObject latheButton;
	public GameObject cannonsButton;
	public GameObject lasersButton;
	public GameObject missilesButton;
	public GameObject particleBeamsButton;
	public GameObject portsButton;
	public GameObject tanksButton;
	public GameObject cargoButton;
	public GameObject dischargeButton;
	public GameObject shieldsButton;
	public GameObject particleGrabbersButton;
	public GameObject fightersButton;
	public GameObject mk7Button;
	public GameObject hullRepairButton;
	public GameObject ampGemButton;
	public GameObject ampGemReleaseGO;
	public Text ampGemReleaseText;
	public Image ampGemImage;
	public Text ampGemText;

	/// <summary>
	/// Last amp gem count seen by Update; starting at -1 makes the first Update rebuild the buttons
	/// unless the count is itself -1.
	/// </summary>
	int lastAmpGems = -1;

	void Update()
	{
		// Buttons are rebuilt here only when the global gem count changes; changes to ship modes
		// depend on the click handlers calling RefreshButtons themselves.
		if (GameSpace.instance.ampGems != lastAmpGems)
		{
			lastAmpGems = GameSpace.instance.ampGems;
			RefreshButtons();
		}

		RefreshAmpGemReleaseCount();
	}

	/// <summary>
	/// Writes the remaining release time of the only selected ship into ampGemReleaseText, treating
	/// the count as ticks at 30 per second: a count of 90 is passed as 3 seconds to
	/// GetTimeStringSeconds. With zero or several ships selected, or a count of 0, the text is left
	/// as it was, and RefreshButtons decides whether its object is visible.
	/// </summary>
	void RefreshAmpGemReleaseCount()
	{
		if (GameSpace.instance.selectedShips.Count == 1)
		{
			CommandModule cm = GameSpace.instance.selectedShips[0];
			if (cm.GetAmpGemReleaseCount() > 0)
			{
				string timeString = GameSpace.GetTimeStringSeconds((float)cm.GetAmpGemReleaseCount() / 30, true);
				ampGemReleaseText.text = "Amp Release: " + timeString;
			}
		}
	}

	/// <summary>
	/// Starts by hiding the title and every module button, so only the buttons switched back on
	/// below stay visible. The amp gem row is not in this list, so each path below sets
	/// ampGemButton and ampGemReleaseGO itself.
	/// </summary>
	public void RefreshButtons()
	{
		titleText.SetActive(false);
		destroyButton.SetActive(false);
		latheButton.SetActive(false);
		cannonsButton.SetActive(false);
		lasersButton.SetActive(false);
		missilesButton.SetActive(false);
		particleBeamsButton.SetActive(false);
		portsButton.SetActive(false);
		tanksButton.SetActive(false);
		cargoButton.SetActive(false);
		dischargeButton.SetActive(false);
		shieldsButton.SetActive(false);
		particleGrabbersButton.SetActive(false);
		fightersButton.SetActive(false);
		mk7Button.SetActive(false);
		hullRepairButton.SetActive(false);

		// A single enemy anywhere in the selection leaves only the title text visible, with every
		// control hidden.
		foreach (var cm in GameSpace.instance.selectedShips)
		{
			if (cm.enemy)
			{
				// enemy ship(s) selected, don't show ship control panel
				titleText.SetActive(true);
				// The amp gem row is hidden too before returning.
				ampGemButton.SetActive(false);
				ampGemReleaseGO.SetActive(false);
				return;
			}
		}

		// check ampgem row
		if (GameSpace.instance.selectedShips.Count == 1 && GameSpace.instance.allowShipAmp)
		{
			// The amp row needs exactly one selected ship and allowShipAmp, and its cases are
			// checked in this order: an installed gem offers release, a running release count
			// shows the countdown, an available global gem offers mounting, and otherwise the row
			// is hidden.
			CommandModule cm = GameSpace.instance.selectedShips[0];
			if (cm.IsAmpGemInstalled())
			{
				ampGemButton.SetActive(true);
				ampGemReleaseGO.SetActive(false);

				ampGemImage.sprite = ampGemPresent;
				ampGemText.text = "Release Amp Gem";
			}
			else if (cm.GetAmpGemReleaseCount() > 0)
			{
				// A ship without a gem but with a release count still running gets the countdown
				// row instead of a mount button, even if gems are available.
				ampGemButton.SetActive(false);
				ampGemReleaseGO.SetActive(true);
			}
			else if (GameSpace.instance.ampGems > 0)
			{
				// Mounting is offered only when the global pool in GameSpace.instance.ampGems is
				// above zero.
				ampGemButton.SetActive(true);
				ampGemReleaseGO.SetActive(false);

				ampGemImage.sprite = ampGemAbsent;
				ampGemText.text = "Mount Amp Gem";
			}
			else
			{
				ampGemButton.SetActive(false);
				ampGemReleaseGO.SetActive(false);
			}
		}
		else
		{
			ampGemButton.SetActive(false);
			ampGemReleaseGO.SetActive(false);
		}


		// With no enemy selected, destroy and hull repair are shown for any selection, including
		// an empty one.
		destroyButton.SetActive(true);

		hullRepairButton.SetActive(true);
		HashSet<ShipPlan.ModuleType> modulesInSelectedShips = GetModulesInSelectedShips();
		// Each button's label is a child named StatusText; hullRepairButton and every module
		// button need one.
		Text repairStatusText = hullRepairButton.transform.Find("StatusText").GetComponent<Text>();
		int repState = GetHullRepairStateInSelectedShips();
		// Hull repair reads ON unless some ship has it off. An empty selection gives -1, which is
		// not 0, so it shows ON with onColor.
		repairStatusText.text = repState == 0 ? "OFF" : "ON";
		hullRepairButton.GetComponent<Image>().color = repState == 0 ? offColor : onColor;

		// Each block below shows its button only if at least one selected ship's plan has that
		// module type. Multi-state modes show the enum name of the folded value and get
		// middleColor for any value other than ON or OFF.
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.LATHE))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.LATHE);
			latheButton.SetActive(true);
			Text statusText = latheButton.transform.Find("StatusText").GetComponent<Text>();
			// Casting the folded int back to the enum gives the label, so the text is the enum
			// member's name for that value.
			statusText.text = ((LatheWeapon.FIRE_MODE)state).ToString();
			if (state == (int)LatheWeapon.FIRE_MODE.ON)
				latheButton.GetComponent<Image>().color = onColor;
			else if (state == (int)LatheWeapon.FIRE_MODE.OFF)
				latheButton.GetComponent<Image>().color = offColor;
			else
				latheButton.GetComponent<Image>().color = middleColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.CANNON))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.CANNON);
			cannonsButton.SetActive(true);
			Text statusText = cannonsButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = ((CannonModule.FIRE_MODE)state).ToString();
			if (state == (int)CannonModule.FIRE_MODE.ON)
				cannonsButton.GetComponent<Image>().color = onColor;
			else if (state == (int)CannonModule.FIRE_MODE.OFF)
				cannonsButton.GetComponent<Image>().color = offColor;
			else
				cannonsButton.GetComponent<Image>().color = middleColor;
		}
		// lasersButton is driven by PARTICLEBEAM modules and particleBeamsButton, further down, by
		// SPACE modules. Two-state modes like this one show ON only when every selected ship has
		// the mode on.
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.PARTICLEBEAM))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.PARTICLEBEAM);
			lasersButton.SetActive(true);
			Text statusText = lasersButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state==1 ? "ON" : "OFF";
			lasersButton.GetComponent<Image>().color = state==1 ? onColor : offColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.MISSILELAUNCHER))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.MISSILELAUNCHER);
			missilesButton.SetActive(true);
			Text statusText = missilesButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state == 1 ? "ON" : "OFF";
			missilesButton.GetComponent<Image>().color = state == 1 ? onColor : offColor;
		}
		// particleBeamsButton reads SPACE modules and SpaceModule.FIRE_MODE, through
		// particleBeamsMode.
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.SPACE))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.SPACE);
			particleBeamsButton.SetActive(true);
			Text statusText = particleBeamsButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = ((SpaceModule.FIRE_MODE)state).ToString();
			if (state == (int)SpaceModule.FIRE_MODE.ON)
				particleBeamsButton.GetComponent<Image>().color = onColor;
			else if (state == (int)SpaceModule.FIRE_MODE.OFF)
				particleBeamsButton.GetComponent<Image>().color = offColor;
			else
				particleBeamsButton.GetComponent<Image>().color = middleColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.PORT))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.PORT);
			portsButton.SetActive(true);
			Text statusText = portsButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state == 1 ? "ON" : "OFF";
			portsButton.GetComponent<Image>().color = state == 1 ? onColor : offColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.TANK))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.TANK);
			tanksButton.SetActive(true);
			Text statusText = tanksButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state == 1 ? "ON" : "OFF";
			tanksButton.GetComponent<Image>().color = state == 1 ? onColor : offColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.CARGODRONE))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.CARGODRONE);
			cargoButton.SetActive(true);
			Text statusText = cargoButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state == 1 ? "ON" : "OFF";
			cargoButton.GetComponent<Image>().color = state == 1 ? onColor : offColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.DISCHARGE))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.DISCHARGE);
			dischargeButton.SetActive(true);
			Text statusText = dischargeButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state == 1 ? "ON" : "OFF";
			dischargeButton.GetComponent<Image>().color = state == 1 ? onColor : offColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.SHIELD))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.SHIELD);
			shieldsButton.SetActive(true);
			Text statusText = shieldsButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = ((ShieldModule.FIRE_MODE)state).ToString();
			if (state == (int)ShieldModule.FIRE_MODE.ON)
				shieldsButton.GetComponent<Image>().color = onColor;
			else if (state == (int)ShieldModule.FIRE_MODE.OFF)
				shieldsButton.GetComponent<Image>().color = offColor;
			else
				shieldsButton.GetComponent<Image>().color = middleColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.PARTICLEGRABBER))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.PARTICLEGRABBER);
			particleGrabbersButton.SetActive(true);
			Text statusText = particleGrabbersButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = ((ParticleGrabberModule.FIRE_MODE)state).ToString();
			if (state == (int)ParticleGrabberModule.FIRE_MODE.ON)
				particleGrabbersButton.GetComponent<Image>().color = onColor;
			else if (state == (int)ParticleGrabberModule.FIRE_MODE.OFF)
				particleGrabbersButton.GetComponent<Image>().color = offColor;
			else
				particleGrabbersButton.GetComponent<Image>().color = middleColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.FIGHTERBASE))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.FIGHTERBASE);
			fightersButton.SetActive(true);
			Text statusText = fightersButton.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = state == 1 ? "ON" : "OFF";
			fightersButton.GetComponent<Image>().color = state == 1 ? onColor : offColor;
		}
		if (modulesInSelectedShips.Contains(ShipPlan.ModuleType.MK7))
		{
			int state = GetModuleStateInSelectedShips(ShipPlan.ModuleType.MK7);
			mk7Button.SetActive(true);
			Text statusText = mk7Button.transform.Find("StatusText").GetComponent<Text>();
			statusText.text = ((MK7Module.FIRE_MODE)state).ToString();
			if (state == (int)MK7Module.FIRE_MODE.ON)
				mk7Button.GetComponent<Image>().color = onColor;
			else if (state == (int)MK7Module.FIRE_MODE.OFF)
				mk7Button.GetComponent<Image>().color = offColor;
			else
				mk7Button.GetComponent<Image>().color = middleColor;
		}

		// Runs last, so the countdown text is already current when its row has just been shown.
		RefreshAmpGemReleaseCount();
	}

	/// <summary>
	/// Builds the union of module types across the selected ships' plans. Repeated types collapse
	/// in the set, and a ship whose module list is null adds nothing. An empty selection gives an
	/// empty set, so no module buttons show.
	/// </summary>
	public HashSet<ShipPlan.ModuleType> GetModulesInSelectedShips()
	{
		HashSet<ShipPlan.ModuleType> result = new HashSet<ShipPlan.ModuleType>();
		foreach (var cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.modules != null)
			{
				foreach (var mp in cm.shipPlan.modules)
				{		
					result.Add(mp.moduleType);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns -1 for an empty selection, 0 if any selected ship has repairHull off, and 1 only if
	/// all have it on. Once the result is 0 no later ship can raise it: for ships with repairHull
	/// true, false, true the result goes 1, 0, 0.
	/// </summary>
	public int GetHullRepairStateInSelectedShips()
	{
		int result = -1;
		foreach (var cm in GameSpace.instance.selectedShips)
		{
			if (result < 0 || cm.repairHull == false)
			{
				result = cm.repairHull ? 1 : 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Folds one mode across every selected ship, including ships whose plan lacks the module,
	/// because no plan check is made here. Enum modes keep the highest integer value, so ships at 0
	/// and 2 give 2. Bool modes give 0 if any ship is off and 1 only if all are on. An empty
	/// selection or a module type not listed returns -1.
	/// </summary>
	public int GetModuleStateInSelectedShips(ShipPlan.ModuleType mt)
	{
		int result = -1;
		foreach (var cm in GameSpace.instance.selectedShips)
		{
			switch (mt)
			{
				case ShipPlan.ModuleType.LATHE:
					if (result < 0 || (int)cm.latheMode > result)
					{
						result = (int)cm.latheMode;
					}
					break;
				case ShipPlan.ModuleType.CANNON:
					if (result < 0 || (int)cm.cannonsMode > result)
					{
						result = (int)cm.cannonsMode;
					}
					break;
				case ShipPlan.ModuleType.PARTICLEBEAM:
					if (result < 0 || cm.lasersMode == false)
					{
						result = cm.lasersMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.MISSILELAUNCHER:
					if (result < 0 || cm.missilesMode == false)
					{
						result = cm.missilesMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.SPACE:
					if (result < 0 || (int)cm.particleBeamsMode > result)
					{
						result = (int)cm.particleBeamsMode;
					}
					break;
				case ShipPlan.ModuleType.PORT:
					if (result < 0 || cm.portsMode == false)
					{
						result = cm.portsMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.TANK:
					if (result < 0 || cm.tanksMode == false)
					{
						result = cm.tanksMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.CARGODRONE:
					if (result < 0 || cm.cargoMode == false)
					{
						result = cm.cargoMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.DISCHARGE:
					if (result < 0 || cm.dischargeMode == false)
					{
						result = cm.dischargeMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.SHIELD:
					if (result < 0 || (int)cm.shieldsMode > result)
					{
						result = (int)cm.shieldsMode;
					}
					break;
				case ShipPlan.ModuleType.PARTICLEGRABBER:
					if (result < 0 || (int)cm.particleGrabbersMode > result)
					{
						result = (int)cm.particleGrabbersMode;
					}
					break;
				case ShipPlan.ModuleType.FIGHTERBASE:
					if (result < 0 || cm.fightersMode == false)
					{
						result = cm.fightersMode ? 1 : 0;
					}
					break;
				case ShipPlan.ModuleType.MK7:
					if (result < 0 || (int)cm.mk7sMode > result)
					{
						result = (int)cm.mk7sMode;
					}
					break;
				default:
					break;
			}
		}
		return result;
	}

    /// <summary>
    /// If every selected ship repairs its hull (state 1), all are switched off. A mixed or all-off
    /// selection (state 0) switches all on, so a mixed fleet ends up uniform.
    /// </summary>
    public void HullRepairClicked()
    {
        int currentHullRepirState = GetHullRepairStateInSelectedShips();
        // loop through command modules in fleet
        foreach (CommandModule cm in GameSpace.instance.selectedShips)
        {
            cm.repairHull = currentHullRepirState == 1 ? false : true;
            cm.RefreshModuleRangeIndicatorsOnLoad();
        }
        RefreshButtons();
    }

    /// <summary>
    /// Advances the folded lathe mode by one and gives that same mode to every selected ship with a
    /// lathe, so ships that differed end up in step. The value wraps to 0 when it reaches the
    /// number of names in LatheWeapon.FIRE_MODE: for an enum with three names, a folded 2 becomes 3
    /// and wraps to 0.
    /// </summary>
    public void LatheClicked()
	{
		int latheState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.LATHE);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.LATHE))
			{
				int currentLatheStateForCM = latheState + 1;
				if (currentLatheStateForCM >= System.Enum.GetNames(typeof(LatheWeapon.FIRE_MODE)).Length)
				{
					currentLatheStateForCM = 0;
				}
				cm.latheMode = (LatheWeapon.FIRE_MODE)currentLatheStateForCM;
			}
			// Range indicators are refreshed for every selected ship, with or without a lathe.
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Toggles PARTICLEBEAM modules through lasersMode. If all selected ships have it on, every
	/// ship with the module turns it off; otherwise every such ship turns it on.
	/// </summary>
	public void LasersClicked()
	{
		int laserState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.PARTICLEBEAM);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.PARTICLEBEAM))
			{
				// laserState is 1 only if every selected ship, with the module or without it, has
				// lasersMode on.
				bool isModeOn = laserState == 1 ? true : false;
				cm.lasersMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Cycles cannon modes like LatheClicked, then keeps stepping with the same wrap past any mode
	/// that CannonModule.IsFireModeLegal rejects.
	/// </summary>
	public void CannonsClicked()
	{
		int cannonState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.CANNON);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.CANNON))
			{
				int currentCannonStateForCM = cannonState + 1;
				if (currentCannonStateForCM >= System.Enum.GetNames(typeof(CannonModule.FIRE_MODE)).Length)
				{
					currentCannonStateForCM = 0;
				}
				// At least one fire mode must be legal for this loop to finish.
				while (CannonModule.IsFireModeLegal((CannonModule.FIRE_MODE)currentCannonStateForCM) == false)
				{
					currentCannonStateForCM = currentCannonStateForCM + 1;
					if (currentCannonStateForCM >= System.Enum.GetNames(typeof(CannonModule.FIRE_MODE)).Length)
					{
						currentCannonStateForCM = 0;
					}
				}
				cm.cannonsMode = (CannonModule.FIRE_MODE)currentCannonStateForCM;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Uses the same all-on-turns-off rule as LasersClicked, for missilesMode on ships with a
	/// missile launcher.
	/// </summary>
	public void MissilesClicked()
	{
		int missileState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.MISSILELAUNCHER);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
            if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.MISSILELAUNCHER))
			{
				bool isModeOn = missileState == 1 ? true : false;
				cm.missilesMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Cycles particleBeamsMode on ships with SPACE modules, using the same next-and-wrap step as
	/// LatheClicked.
	/// </summary>
	public void ParticleBeamsClicked()
	{
		int particleBeamState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.SPACE);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.SPACE))
			{
				int currentPBeamStateForCM = particleBeamState + 1;
				if (currentPBeamStateForCM >= System.Enum.GetNames(typeof(SpaceModule.FIRE_MODE)).Length)
				{
					currentPBeamStateForCM = 0;
				}
				cm.particleBeamsMode = (SpaceModule.FIRE_MODE)currentPBeamStateForCM;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Toggles portsMode: all on turns every ship with ports off, and anything else turns them on.
	/// </summary>
	public void PortsClicked()
	{
		int portState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.PORT);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.PORT))
			{
				bool isModeOn = portState == 1 ? true : false;
				cm.portsMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Toggles tanksMode with the same rule as PortsClicked.
	/// </summary>
	public void TanksClicked()
	{
		int tankState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.TANK);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.TANK))
			{
				bool isModeOn = tankState == 1 ? true : false;
				cm.tanksMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Toggles cargoMode on ships with cargo drones with the same rule as PortsClicked.
	/// </summary>
	public void CargoClicked()
	{
		int cargoState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.CARGODRONE);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
            if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.CARGODRONE))
			{
				bool isModeOn = cargoState == 1 ? true : false;
				cm.cargoMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Toggles dischargeMode with the same rule as PortsClicked.
	/// </summary>
	public void DischargeClicked()
	{
		int dischargeState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.DISCHARGE);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.DISCHARGE))
			{
				bool isModeOn = dischargeState == 1 ? true : false;
				cm.dischargeMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Cycles shieldsMode through ShieldModule.FIRE_MODE, wrapping to 0 past its last name.
	/// </summary>
	public void ShieldsClicked()
	{
		int shieldState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.SHIELD);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.SHIELD))
			{
				int currentShieldStateForCM = shieldState + 1;
				if (currentShieldStateForCM >= System.Enum.GetNames(typeof(ShieldModule.FIRE_MODE)).Length)
				{
					currentShieldStateForCM = 0;
				}
				cm.shieldsMode = (ShieldModule.FIRE_MODE)currentShieldStateForCM;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Cycles particleGrabbersMode through ParticleGrabberModule.FIRE_MODE, wrapping to 0 past its
	/// last name.
	/// </summary>
	public void ParticleGrabbersClicked()
	{
		int pgrabState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.PARTICLEGRABBER);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.PARTICLEGRABBER))
			{
				int currentPgrabStateForCM = pgrabState + 1;
				if (currentPgrabStateForCM >= System.Enum.GetNames(typeof(ParticleGrabberModule.FIRE_MODE)).Length)
				{
					currentPgrabStateForCM = 0;
				}
				cm.particleGrabbersMode = (ParticleGrabberModule.FIRE_MODE)currentPgrabStateForCM;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Toggles fightersMode on ships with a fighter base with the same rule as PortsClicked.
	/// </summary>
	public void FightersClicked()
	{
		int fightersState = GetModuleStateInSelectedShips(ShipPlan.ModuleType.FIGHTERBASE);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.FIGHTERBASE))
			{
				bool isModeOn = fightersState == 1 ? true : false;
				cm.fightersMode = !isModeOn;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Cycles mk7sMode through MK7Module.FIRE_MODE, wrapping to 0 past its last name.
	/// </summary>
	public void MK7Clicked()
	{
		int mk7State = GetModuleStateInSelectedShips(ShipPlan.ModuleType.MK7);
		// loop through command modules in fleet
		foreach (CommandModule cm in GameSpace.instance.selectedShips)
		{
			if (cm.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.MK7))
			{
				int currentmk7StateForCM = mk7State + 1;
				if (currentmk7StateForCM >= System.Enum.GetNames(typeof(MK7Module.FIRE_MODE)).Length)
				{
					currentmk7StateForCM = 0;
				}
				cm.mk7sMode = (MK7Module.FIRE_MODE)currentmk7StateForCM;
			}
			cm.RefreshModuleRangeIndicatorsOnLoad();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Acts only when exactly one ship is selected. An installed gem is released; otherwise a gem
	/// is mounted if the global count is above zero. Success plays its own sound and any refusal
	/// plays Error. RefreshButtons runs afterwards in every case for that single ship, but a
	/// selection of any other size does nothing at all.
	/// </summary>
	public void AmpGemClicked()
	{
		if (GameSpace.instance.selectedShips.Count == 1)
		{
			CommandModule cm = GameSpace.instance.selectedShips[0];
			if (cm.IsAmpGemInstalled())
			{
				if (cm.ReleaseAmpGem())
				{
					AudioController.Play("AmpGemReleased");
				}
				else
				{
					AudioController.Play("Error");
				}
			}
			else
			{
				if (GameSpace.instance.ampGems > 0)
				{
					if (cm.InstallAmpGem())
					{
						AudioController.Play("AmpGemMounted");
					}
					else
					{
						AudioController.Play("Error");
					}
				}
				else
				{
					AudioController.Play("Error");
				}
			}
			RefreshButtons();
		}
	}
}
