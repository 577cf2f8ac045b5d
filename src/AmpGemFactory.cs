/*
 * Building that spends stored energy to produce AmpGem units on its own grid cell, one at a time.
 * On each GameUpdate, if it is enabled, built and not deactivated, it requests packs. If it also
 * holds at least ENERGY_USE_RATE energy and no gem is on its cell, it advances cooking by one
 * step, and after COOK_COST steps a gem spawns and the produced count rises. The MAX_GEMS and
 * cookedGems setters recompute deactivated and the limit label, while the cookedAmt setter toggles
 * the cooking visual and the percentage label. Damage drains cooking progress and energy rather
 * than health, or sends an idle factory back to building.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AmpGemFactory : UnitManager
{
	public GameObject cookingAmpGem;

	tk2dSprite sprite;
	Text limitText;
	Text cookedText;

	/// <summary>
	/// Energy spent per cooking step; with COOK_COST at 3600 steps, one gem costs 0.1 × 3600 = 360
	/// energy.
	/// </summary>
	float ENERGY_USE_RATE = 0.1f;
	int COOK_COST = 3600;

	/// <summary>
	/// Zero means no limit: neither setter deactivates the factory while this is 0, and the limit
	/// label is hidden.
	/// </summary>
	int _MAX_GEMS = 0;
	public int MAX_GEMS
	{
		get
		{ return _MAX_GEMS; }
		set
		{
			_MAX_GEMS = value;
			// For example, MAX_GEMS 5 with 5 already cooked sets deactivated, which stops
			// GameUpdate from cooking.
			deactivated = (_MAX_GEMS != 0 && _cookedGems >= _MAX_GEMS);
			UpdateLimitText();
		}
	}
	int _cookedGems = 0;
	int cookedGems
	{
		get
		{ return _cookedGems; }
		set
		{
			_cookedGems = value;
			if (MAX_GEMS == 0)
				deactivated = false;
			else
				deactivated = (_cookedGems >= MAX_GEMS);
			
			UpdateLimitText();
		}
	}
	int _cookedAmt = 0;
	int cookedAmt
	{
		get
		{ return _cookedAmt; }
		set
		{
			_cookedAmt = value;
			// The cooking visual shows only while some progress exists.
			cookingAmpGem.SetActive(_cookedAmt > 0);
			UpdateCookedText();
		}
	}

	bool _deactivated = false;
	public bool deactivated
	{
		get
		{ return _deactivated; }
		set
		{ _deactivated = value; }
	}

	/// <summary>
	/// Four lathe line effects, one per corner, placed and drawn to the centre by EnableLatheLines.
	/// </summary>
	LatheLineManager[] latheLines = new LatheLineManager[4];

	public override void Awake ()
	{
		BUILD_COST = 20.0f;
		base.Awake ();

		GameSpace.instance.ampGemFactories.Add(this);

		sprite = GetComponent<tk2dSprite>();

		// Both labels are parented to the shared in-game canvas rather than the factory, so Update
		// moves them each frame and DestroyUnit destroys them explicitly.
		limitText = Instantiate(GameSpace.instance.inGameTextPrefab);
		limitText.name = "AmpGemFactoryLimitText";
		limitText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
		limitText.text = string.Empty;
		limitText.color = new Color(0.8f, 0.8f, 0.8f);
		cookedText = Instantiate(GameSpace.instance.inGameTextPrefab);
		cookedText.name = "AmpGemFactoryCookedText";
		cookedText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
		cookedText.text = string.Empty;
		cookedText.color = Color.white;

		packReceiver = new UnitPackReceiver(this);

		MAX_ENERGY = 10.0f;

		for (int i = 0; i < 4; i++)
		{
			latheLines[i] = (Instantiate(GameSpace.instance.latheLinePrefab) as GameObject).GetComponent<LatheLineManager>();
			// The lines stay off until EnableLatheLines switches them on while cooking.
			latheLines[i].enabled = false;
			
			latheLines[i].transform.localPosition = new Vector3(0, 0, -0.01f);
		}
	}

	public override void Start ()
	{
		base.Start ();
		
		// This refreshes the label even when the MAX_GEMS setter was never called, so the default
		// 0 leaves it hidden.
		UpdateLimitText();
	}

	public override void Update()
	{
		base.Update ();

		// The limit label is kept 15 units above the factory and the progress label 15 below it.
		if (limitText != null)
			limitText.rectTransform.localPosition = transform.position + new Vector3(0, 15, 0);
		if (cookedText != null)
			cookedText.rectTransform.localPosition = transform.position + new Vector3(0, -15, 0);
	}

	public override void GameUpdate()
	{
		base.GameUpdate ();

		if (dead == true)
			return;
		
		// Particle and mire damage apply only once the factory is built.
		particlesDamage = (isBuilding == false);
		mireDamage = (isBuilding == false);

		if (deactivated == false && unitEnabled == true && isBuilding == false)
		{
			if (packReceiver != null)
				packReceiver.RequestPack();

			// Cooking pauses while any gem occupies this cell, so a finished gem must leave
			// ampGemsCollection before the next one starts.
			if (energyStore >= ENERGY_USE_RATE && IsAmpGemPresent() == false)
			{
				CookAmpGem();
				EnableLatheLines(true);
			} else
				EnableLatheLines(false);
		} else
			EnableLatheLines(false);
	}

	void UpdateCookedText()
	{
		if (cookedAmt > 0)
		{
			if (cookedText.gameObject.activeSelf == false)
				cookedText.gameObject.SetActive(true);
			
			// For example, cookedAmt 900 of 3600 shows "25%"; the int cast truncates, so 3599
			// shows "99%".
			cookedText.text = ((int)(((float)cookedAmt / (float)COOK_COST) * 100)).ToString () + "%";
		} else
		{
			if (cookedText.gameObject.activeSelf == true)
				cookedText.gameObject.SetActive(false);
		}
	}

	void UpdateLimitText()
	{
		if (MAX_GEMS > 0)
		{
			if (limitText.enabled == false)
				limitText.enabled = true;
			
			// For example, MAX_GEMS 3 with 2 cooked shows "1 GEM", and 3 cooked shows "DEPLETED".
			int gemsRemaining = MAX_GEMS - cookedGems;
			if (gemsRemaining <= 0)
				limitText.text = "DEPLETED";
			else
			{
				limitText.text = gemsRemaining.ToString ();
				if (gemsRemaining > 1)
					limitText.text += " GEMS";
				else
					limitText.text += " GEM";
			}
		} else
		{
			if (limitText.enabled == true)
				limitText.enabled = false;
		}
	}

	void CookAmpGem()
	{
		energyStore -= ENERGY_USE_RATE;
		cookedAmt ++;

		if (cookedAmt >= COOK_COST)
		{
			UnitManager newUnit = UnitManager.CreateUnit("AmpGem");
			// The new gem is centred on the factory's grid cell and keeps its own z.
			newUnit.transform.position = new Vector3(gameSpaceX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 
			                                         gameSpaceY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 
			                                         newUnit.transform.position.z);
			AmpGem ampGem = newUnit as AmpGem;
			ampGem.isBuilding = false;
			ampGem.isPlayerGoal = false;

			// Both assignments go through the property setters, so the cooking visual hides, the
			// labels update and the factory deactivates once the limit is reached.
			cookedAmt = 0;
			cookedGems++;

			AudioController.Play("AmpGemCreated");
		}
	}

	void EnableLatheLines(bool val)
	{
		// Direction indexes the four lines in order to corner offsets (-6,-9), (-6,9), (6,9) and
		// (6,-9), each drawn to the factory centre.
		int direction = 0;
		foreach (LatheLineManager ll in latheLines)
		{
			if (ll.enabled != val)
				ll.enabled = val;
			
			if (val == true)
			{
				Vector3 pos = transform.position;
				
				if (direction == 0)
					pos = transform.position + new Vector3(-6, -9, transform.position.z - 0.01f);
				else if (direction == 1)
					pos = transform.position + new Vector3(-6, 9, transform.position.z - 0.01f);
				else if (direction == 2)
					pos = transform.position + new Vector3(6, 9, transform.position.z - 0.01f);
				else if (direction == 3)
					pos = transform.position + new Vector3(6, -9, transform.position.z - 0.01f);

				ll.SetPositions(pos, transform.position, 3, 2, transform.position.z - 0.01f);
			}

			direction++;
		}
	}
	
	bool IsAmpGemPresent()
	{
		foreach (AmpGem ampGem in GameSpace.instance.ampGemsCollection)
		{
			// Only the grid cell is compared, so any gem on this cell counts, not just one this
			// factory made.
			if (ampGem.gameSpaceX == gameSpaceX && ampGem.gameSpaceY == gameSpaceY)
				return true;
		}
		
		return false;
	}

	public override bool Damage(float amt)
	{
		// While cooking, damage amt removes up to amt energy and 60 × amt steps of progress, each
		// clamped at zero; for example, amt 0.5 removes 30 steps.
		if (cookedAmt > 0)
		{
			energyStore -= (energyStore > amt) ? amt : energyStore;
			
			int progDamage = (int)(60 * amt);
			cookedAmt -= (cookedAmt > progDamage) ? progDamage : cookedAmt;
		} else
		{
			// An idle factory instead drops back to building from zero progress and shows its
			// build bar. Either way the method returns false.
			builtAmt = 0f;
			isBuilding = true;
			healthBar.SetValue(builtAmt, BUILD_COST);
			healthBar.gameObject.SetActive(true);
		}
		
		return false;
	}

	public override void DestroyUnit(bool editMode = false)
	{
		base.DestroyUnit(editMode);

		GameSpace.instance.ampGemFactories.Remove(this);

		// The line effects and canvas labels are not children of the factory, so they are
		// destroyed here.
		foreach (LatheLineManager ll in latheLines)
			ll.DestroyLatheLine();
		
		if (limitText != null)
			Destroy(limitText.gameObject);
		if (cookedText != null)
			Destroy(cookedText.gameObject);
	}

	public override UnitManager CreateClonedUnit(int cellX, int cellY)
	{
		return GameSpace.instance.gameControls.CreateAmpGemFactory(cellX, cellY);
	}
	
	public override void CloneUnitSettings(UnitManager um)
	{
		base.CloneUnitSettings(um);
		
		AmpGemFactory ampGemFactory = um as AmpGemFactory;
		
		// These go through the clone's property setters, so its deactivated state, labels and
		// cooking visual are recomputed.
		ampGemFactory.MAX_GEMS = MAX_GEMS;
		ampGemFactory.cookedGems = cookedGems;
		ampGemFactory.cookedAmt = cookedAmt;
	}

	public override string GetDataName()
	{
		return "AmpGemFactory";
	}

	public override void ReadData (NBT.Tags.Tag tag)
	{
		base.ReadData (tag);

		// All three keys are read unconditionally; WriteData always writes them.
		MAX_GEMS = (int)tag["AGF_MG"];
		cookedGems = (int)tag["AGF_CG"];
		cookedAmt = (int)tag["AGF_CA"];
	}
	
	public override NBT.Tags.TagCompound WriteData ()
	{
		NBT.Tags.TagCompound tag = base.WriteData();

		tag["AGF_MG"] = new NBT.Tags.TagInt(MAX_GEMS);
		tag["AGF_CG"] = new NBT.Tags.TagInt(cookedGems);
		tag["AGF_CA"] = new NBT.Tags.TagInt(cookedAmt);

		return tag;
	}
}
