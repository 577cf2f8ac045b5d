using UnityEngine;

/// <summary>
/// Control panel of a telepad. No code uses it yet.
/// </summary>
public class TelepadPanel : MonoBehaviour
{
}
