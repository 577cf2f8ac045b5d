/*
 * Collectible gem unit that spins one degree per game update and registers itself in the shared
 * ampGemsCollection for as long as it exists. Energy fed through ApplyEnergy accumulates until it
 * reaches MAX_ENERGY. Collected then counts the gem, plays pickup effects, optionally shows a
 * conversation and destroys the unit. The optional pickup conversation is carried through cloning
 * and save/load under the "cAp" key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AmpGem : UnitManager
{
	[NonSerialized]
	public string conversationAtPickup = null;

	public override void Awake ()
	{
		base.Awake ();

		// AmpGemFactory.IsAmpGemPresent scans this list, so while this gem sits on a factory's
		// cell that factory will not cook another.
		GameSpace.instance.ampGemsCollection.Add (this);

		isBuilding = false;
	}

	public override void Start ()
	{
		base.Start ();
	}

	public override void GameUpdate()
	{
		base.GameUpdate ();

		transform.Rotate (0, 0, 1);
	}

	public void ApplyEnergy(float amt)
	{
		energyStore += amt;
		// Reaching the threshold collects the gem, and Collected then destroys it.
		if (energyStore >= MAX_ENERGY)
			Collected();
	}

	void Collected()
	{
		if (conversationAtPickup != null)
			GameSpace.instance.conversationsManager.ShowConversation(conversationAtPickup, false, 2.0f, 8.0f);

		// The global gem counter rises before the unit is destroyed below.
		GameSpace.instance.ampGems++;
		GameSpace.instance.TKpickupObjectPool.GetObject(this.transform.position);
		AudioController.Play("Pickup");
		GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "AMP GEM COLLECTED", transform.position);

		DestroyUnit (true);
	}

	public override void DestroyUnit(bool editMode = false)
	{
		base.DestroyUnit(editMode);

		// Removing the gem from the collection frees its cell for a factory to cook again.
		GameSpace.instance.ampGemsCollection.Remove(this);
	}
	
	public override UnitManager CreateClonedUnit(int cellX, int cellY)
	{
		return GameSpace.instance.gameControls.CreateAmpGem(cellX, cellY);
	}
	
	public override void CloneUnitSettings(UnitManager um)
	{
		base.CloneUnitSettings(um);
		
		AmpGem ampGem = um as AmpGem;
		
		// The clone's conversation is only overwritten when this gem has one.
		if (conversationAtPickup != null)
		{
			ampGem.conversationAtPickup = conversationAtPickup;
		}
	}
	
	public override string GetDataName()
	{
		return "AmpGem";
	}
	
	public override void ReadData (NBT.Tags.Tag tag)
	{
		base.ReadData (tag);

		if ((tag as NBT.Tags.TagCompound).Contains("cAp"))
			conversationAtPickup = (string)tag["cAp"];
	}
	
	public override NBT.Tags.TagCompound WriteData ()
	{
		NBT.Tags.TagCompound tag = base.WriteData();

		// Empty strings are not written, so they load back as null and show no conversation.
		if (conversationAtPickup != null && conversationAtPickup != string.Empty)
			tag.Add("cAp", new NBT.Tags.TagString(conversationAtPickup));

		return tag;
	}
}
