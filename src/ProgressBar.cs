using UnityEngine;

/// <summary>
/// A fill bar of the emergent control panel. No code sets it; the scene draws it.
/// </summary>
public class ProgressBar : MonoBehaviour
{
}
