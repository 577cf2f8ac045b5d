using UnityEngine;

/// <summary>
/// The power gauge of the game HUD. No code sets it; the scene draws it.
/// </summary>
public class PowerMeter : MonoBehaviour
{
}
