using UnityEngine;

/// <summary>
/// Root of the ship editor in the game scene. The editing itself is done by EditLoadoutPanel.
/// </summary>
public class ShipEditor : MonoBehaviour
{
}
