using UnityEngine;

/// <summary>
/// A sprite animation stepped by the game's update: GameSpace.UpdateAnimations walks the list
/// from simpleFrameAnimatorHead by next and calls GameUpdate. Nothing in the game makes one.
/// </summary>
public class SimpleFrameAnimator : MonoBehaviour {
	[System.NonSerialized]
	public SimpleFrameAnimator next;

	public void GameUpdate() {
	}
}
