/*
 * Drives the upgrade panel for the currently selected EnergyMine. Each frame it mirrors the mine's
 * upgrade list into the fixed row of slot widgets. Button handlers queue upgrades, delete a slot,
 * or move amp gems between the selected unit and the GameSpace pool. The selection is read fresh
 * from GameSpace on every call.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyMineControlPanel : MonoBehaviour
{
	public Sprite ampGemPresent, ampGemAbsent;

	public GameObject ampGemButton;
	public Image ampGemImage;
	public Text ampGemText;

	public EnergyMineUpgradeSlot[] energyMineUpgradeSlots;

	void OnEnable()
	{
		Refresh();
	}

	void Update ()
	{
		UpdateSlots();
	}

	/// <summary>
	/// Widgets past the end of the mine's list get null, which SetSlot shows as empty. For example,
	/// three widgets and one upgrade give one filled slot and two cleared ones.
	/// </summary>
	void UpdateSlots()
	{
		EnergyMine eMine = GameSpace.instance.gameControls.selectedUnit as EnergyMine;
		if (eMine != null)
		{
			for (int i = 0; i < energyMineUpgradeSlots.Length; i++)
			{
				EnergyMine.UpgradeSlot us;
				if (i < eMine.upgradeSlots.Count)
				{
					us = eMine.upgradeSlots[i];
				}
				else
				{
					us = null;
				}

				energyMineUpgradeSlots[i].SetSlot(us);
			}
		}

	}

	void Refresh()
	{
		
	}

	/// <summary>
	/// A unit holding gems returns its count to the pool. Otherwise it takes one gem if the pool
	/// has any, and if not an error sound plays.
	/// </summary>
	public void AmpGemClicked()
	{
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;

		if (unit.ampGems > 0)
		{
			GameSpace.instance.ReturnAmpGem(unit.ampGems);
			unit.RemoveAmpGem();
			unit.RefreshAmpGemDisplay();

			AudioController.Play("AmpGemReleased");
		}
		else if (GameSpace.instance.ampGems > 0)
		{
			unit.AddAmpGem();
			unit.RefreshAmpGemDisplay();
			GameSpace.instance.ampGems--;

			AudioController.Play("AmpGemMounted");
		}
		else
		{
			AudioController.Play("Error");
		}

		Refresh();
	}

	public void RangeButtonClicked()
	{
		EnergyMine unit = GameSpace.instance.gameControls.selectedUnit as EnergyMine;
		if (unit != null)
		{
			unit.AddUpgrade(EnergyMine.UPGRADE_TYPE.RANGE);
		}
	}

	public void AmpButtonClicked()
	{
		EnergyMine unit = GameSpace.instance.gameControls.selectedUnit as EnergyMine;
		if (unit != null)
		{
			unit.AddUpgrade(EnergyMine.UPGRADE_TYPE.AMP);
		}
	}

	public void PhalanxButtonClicked()
	{
		EnergyMine unit = GameSpace.instance.gameControls.selectedUnit as EnergyMine;
		if (unit != null)
		{
			unit.AddUpgrade(EnergyMine.UPGRADE_TYPE.PHALANX);
		}
	}

	public void DeleteButtonClicked(int slot)
	{
		EnergyMine unit = GameSpace.instance.gameControls.selectedUnit as EnergyMine;
		if (unit != null)
		{
			unit.DeleteUpgrade(slot);
		}

		// Slots are refreshed first so that an emptied slot's sprite is already null when checked.
		UpdateSlots();

		// Hide Button if no upgrade

		if (energyMineUpgradeSlots[slot].image.sprite == null)
		{
			energyMineUpgradeSlots[slot].deleteButton.SetActive(false);
		}
	}
}
