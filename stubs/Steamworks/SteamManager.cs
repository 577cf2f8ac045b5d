// Stand-in for Steamworks.NET's SteamManager script: tries SteamAPI.Init() once, which fails as when Steam is not running.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    static SteamManager s_instance;
    bool m_bInitialized;

    public static bool Initialized
    {
        get { return s_instance != null && s_instance.m_bInitialized; }
    }

    void Awake()
    {
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        // Init is called straight away, without the RestartAppIfNecessary check that
        // Steamworks.NET's SteamManager makes first.
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
            Debug.LogWarning("[Steamworks.NET] SteamAPI.Init() failed: Steam is not running.");
    }

    void Update()
    {
        if (m_bInitialized)
            SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if ((object)s_instance != this)
            return;
        s_instance = null;
        if (m_bInitialized)
            SteamAPI.Shutdown();
    }
}
