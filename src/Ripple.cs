using UnityEngine;

/// <summary>
/// A ring effect stepped by the game's update: GameSpace calls GameUpdate on each of its ripples.
/// Nothing in the game makes one.
/// </summary>
public class Ripple : MonoBehaviour {
	public void GameUpdate() {
	}
}
