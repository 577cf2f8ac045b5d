using UnityEngine;

using Steamworks;

public class SteamScript : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
    }

    void Start()
    {

    }


    /// <summary>
    /// Compiled out entirely unless STEAM_ON is defined, and callers' calls vanish with it.
    /// </summary>
    [System.Diagnostics.Conditional ("STEAM_ON")]
    private void CheckSteam()
    {
        Debug.Log("Checking Steam...");
        // If Steam is not running, restart under Steam
        try
        {
            // app id placeholder
            if (SteamAPI.RestartAppIfNecessary (new AppId_t (0u)))
            {
                Debug.Log("Steam not running. Restarting under Steam.");
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        {
            // We catch this exception here, as this is the first time we access
            // any Steamworks functionality. 
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib.\n" + e, this);
            // A missing native library is fatal here, and the app quits rather than running
            // without Steam.
            Application.Quit();
            return;
        }
        Debug.Log("Steam is Running.");
    }


    [System.Diagnostics.Conditional ("STEAM_ON")]
    private void InitSteam()
    {
        // SteamManager Deals with initialize the SteamAPI, also called every frame and
        // shuts down the SteamAPI
        // We only want to check if SteamManager has initialized
        if (SteamManager.Initialized)
        {
            string name = SteamFriends.GetPersonaName();
            CSteamID id = SteamUser.GetSteamID();
        }
    }

}
