using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The text box of one generator seed (land, player or enemy). Its edit event is wired in the
/// scene to MissionMakerManager.Refresh.
/// </summary>
public class SeedPanelManager : MonoBehaviour
{
    public InputField seedInput;

    /// <summary>
    /// Text that is not a whole number reads as seed 0.
    /// </summary>
    public int GetSeed()
    {
        int seed;
        if (!int.TryParse(seedInput.text, out seed))
        {
            seed = 0;
        }
        return seed;
    }

    public void SetSeed(int seed)
    {
        seedInput.text = seed.ToString();
    }
}
