using UnityEngine;

/// <summary>
/// An expanding, fading ring. It joins GameSpace.instance.ripples when it starts, grows from
/// startScale to endScale over lifetime game updates (so it pauses with the game), and removes and
/// destroys itself when done.
/// </summary>
public class Ripple : MonoBehaviour {
	public int lifetime = 30;
	public float startScale = 1f;
	public float endScale = 4f;

	int age = 0;
	Renderer rend;
	Color baseColor = Color.white;

	void Start() {
		rend = GetComponent<Renderer>();
		if (rend != null) {
			baseColor = rend.material.color;
		}
		transform.localScale = new Vector3(startScale, startScale, 1f);
		GameSpace.instance.ripples.Add(this);
	}

	public void GameUpdate() {
		age++;
		if (age >= lifetime) {
			GameSpace.instance.ripples.Remove(this);
			Destroy(gameObject);
			return;
		}
		float t = (float)age / (float)lifetime;
		float s = Mathf.Lerp(startScale, endScale, t);
		transform.localScale = new Vector3(s, s, 1f);
		if (rend != null) {
			rend.material.color = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a * (1f - t));
		}
	}

	void OnDestroy() {
		if (GameSpace.instance != null) {
			GameSpace.instance.ripples.Remove(this);
		}
	}
}
