/*
 * Shows a land energy source on the map: each frame it keeps a green floating label above the unit
 * with the current rate and shows a range circle while the mouse is over it. Awake and ReadData
 * add the unit to the shared GameSpace list of energy sources, and DestroyUnit removes it and
 * frees the label made in Start. While a linked mine is alive and finished, the label shows the
 * mine's output instead of the stored rate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

public class LandEnergySource : LandUnitManager
{

	public static int UNIT_WIDTH = 7;
	public static int UNIT_HEIGHT = 7;

	[System.NonSerialized]
	public LandEnergyMine landEnergyMine;

	[System.NonSerialized]
	public float energyRate = 2f;

	[System.NonSerialized]
	public int range = 40;

	private float lastRoundedRate = int.MinValue;

	public override void Awake()
	{
		// Footprint values are assigned before base.Awake so they are already set when the base
		// Awake runs.
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		base.Awake();

		GameSpace.instance.landEnergySources.Add(this);
	}

	public Circle rangeIndicator;
	UnityEngine.UI.Text inGameText;

	public override void Update()
	{
		base.Update();

		if (inGameText != null)
		{
			inGameText.rectTransform.localPosition = this.transform.position + new Vector3(0, 15, 0);

			float rate;
			if (landEnergyMine != null && !landEnergyMine.dead && !landEnergyMine.isBuilding)
			{
				// The mine's production is scaled by 30 for display; a dead, missing or
				// still-building mine falls back to energyRate.
				rate = landEnergyMine.GetEnergyProduction() * 30;
			}
			else
			{
				rate = energyRate;
			}

			// Rounds to two decimals, e.g. 1.23456 becomes 123.456, rounds to 123, then 1.23.
			float roundedRate = Mathf.Round(rate * 100f) / 100f;
			if (roundedRate != lastRoundedRate)
			{
				lastRoundedRate = roundedRate;
			}

			inGameText.text = roundedRate.ToString();
		}

		if (IsMouseOver())
		{
			// The circle is sized and rendered only when it turns on, not on every frame the mouse
			// stays over the unit.
			if (!rangeIndicator.gameObject.activeSelf)
			{
				// The range is in grid cells, so the default 40 gives a circle 40 grid sizes
				// across.
				rangeIndicator.size = GameSpace.GRID_SIZE * range;
				rangeIndicator.RenderCircle();
				rangeIndicator.gameObject.SetActive(true);
			}
		}
		else
		{
			if (rangeIndicator.gameObject.activeSelf)
			{
				rangeIndicator.gameObject.SetActive(false);
			}
		}
	}

	public override void Start()
	{
		base.Start();
		inGameText = GameObject.Instantiate(GameSpace.instance.inGameTextPrefab);
		inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
		inGameText.text = string.Empty;
		inGameText.color = Color.green;
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
	}

	public override void DestroyUnit(bool editMode = false)
	{
		if (inGameText != null)
		{
			GameObject.Destroy(inGameText.gameObject);
		}

		GameSpace.instance.landEnergySources.Remove(this);

		base.DestroyUnit(editMode);
	}

	public override string GetDataName()
	{
		return "LandEnergySource";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		GameSpace.instance.landEnergySources.Add(this);
		// Missing keys keep the defaults, a rate of 2 and a range of 40.
		if ((tag as NBT.Tags.TagCompound).Contains("es_r"))
		{
			energyRate = (float)tag["es_r"];
		}
		if ((tag as NBT.Tags.TagCompound).Contains("es_rg"))
		{
			range = (int)tag["es_rg"];
		}
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		tag["es_r"] = new NBT.Tags.TagFloat(energyRate);
		tag["es_rg"] = new NBT.Tags.TagInt(range);
		return tag;
	}
}
