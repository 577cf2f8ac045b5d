/*
 * Draws an omni's range circles and holds them at constant size against the parent's scale. The
 * circles are rebuilt only while dirtyRanges is set, and the refresh clears it again.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;

public class OmniRangeIndicator : MonoBehaviour {
	public CombinedCircles combinedCircles;
	public LandOmni omni;
	[NonSerialized]
	public bool dirtyRanges = true;

	void LateUpdate() {
		if (combinedCircles.gameObject.activeSelf) {
			// Inverts the parent's local scale, so a parent scale of 2 gives 0.5 here.
			Vector3 lossy = transform.parent.transform.localScale;
			transform.localScale = new Vector3(1f / lossy.x, 1f / lossy.y, 1f);
		}
	}

	public void Show() {
		combinedCircles.Show ();
	}

	public void RefreshOmniRangeIndicators(bool hasCannon) {
		if (dirtyRanges) {
			combinedCircles.ClearCircles (false);
			SetCircles(hasCannon);
			combinedCircles.RenderCircles (false);
			dirtyRanges = false;
		}
	}

	void SetCircles(bool hasCannon) {
		// Radii are grid cells times GRID_SIZE: 20 cells tagged LATHE, plus 42 tagged CANNON when
		// a cannon is present.
		combinedCircles.AddCircle (0f, 0f, (float)(20) * GameSpace.GRID_SIZE, new Color (1f, 0.5f, 0.5f), ShipPlan.ModuleType.LATHE, false);
		if (hasCannon) {
			combinedCircles.AddCircle (0f, 0f, (float)(42) * GameSpace.GRID_SIZE, new Color (1f, 0.5f, 0f), ShipPlan.ModuleType.CANNON, false);
		}
	}
}
