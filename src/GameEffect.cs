using UnityEngine;

/// <summary>
/// Base of effects stepped by the game's update: GameSpace.UpdateGameEffects walks the list from
/// gameEffectsHead by next and calls GameUpdate. Nothing in the game makes one.
/// </summary>
public class GameEffect : MonoBehaviour {
	[System.NonSerialized]
	public GameEffect next;

	public virtual void GameUpdate() {
	}
}
