using UnityEngine;

/// <summary>
/// A looping 2D Toolkit sprite animation stepped by its owner's game update (EnergySource,
/// GravityWell), so it pauses with the game. Frame i is the sprite named spriteName + i in the
/// sprite's collection; each shows for ticksPerFrame updates.
/// </summary>
[RequireComponent(typeof(tk2dSprite))]
public class SimpleTKLoopAnimator : MonoBehaviour {
	public string spriteName;
	public int frameCount = 0;
	public int ticksPerFrame = 1;

	tk2dSprite sprite;
	int tick = 0;
	int currentFrame = -1;

	void Awake() {
		sprite = GetComponent<tk2dSprite>();
	}

	public void GameUpdate() {
		if (frameCount <= 0) {
			return;
		}
		int frame = (tick / Mathf.Max(1, ticksPerFrame)) % frameCount;
		tick++;
		if (frame != currentFrame) {
			currentFrame = frame;
			sprite.SetSprite(spriteName + frame);
		}
	}
}
