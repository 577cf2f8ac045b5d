using UnityEngine;

using Steamworks;

/// <summary>
/// Mirrors local achievements and stats to Steam. It waits for Steam's current stats first, then on
/// Sync() merges unlocks both ways and stores stats.
/// </summary>
internal class SteamStatsAndAchievements : MonoBehaviour
{
    private class Achievement_t
    {
        public Achievements.Achievement m_eAchievementID;
        public bool m_bAchieved;

        public Achievement_t(Achievements.Achievement achievementID)
        {
            m_eAchievementID = achievementID;
            m_bAchieved = false;
        }
    }

    /// <summary>
    /// Built in enum order, and SyncStatsAndAchievements relies on index i matching enum value
    /// order.
    /// </summary>
    private Achievement_t[] m_Achievements;

    private CGameID m_GameID;

    private bool m_bRequestedStats;
    private bool m_bStatsValid;
    private bool m_bStoreStats;
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;
    private bool sync = false;

    private void OnEnable()
    {
        // Without Steam no callbacks are registered and the arrays stay null. Update also bails,
        // so they are never touched.
        if (!SteamManager.Initialized)
            return;

        // Cache the GameID for use in the Callbacks
        m_GameID = new CGameID(SteamUtils.GetAppID());

        // Callbacks must be kept in fields, or they may be collected and stop firing.
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        // These need to be reset to get the stats upon an Assembly reload in the Editor.
        m_bRequestedStats = false;
        m_bStatsValid = false;

        Achievements.Achievement[] achievements = (Achievements.Achievement[])System.Enum.GetValues(typeof(Achievements.Achievement));
        m_Achievements = new Achievement_t[achievements.Length];
        int i = 0;
        foreach (Achievements.Achievement achievement in achievements)
        {
            m_Achievements[i] = new Achievement_t(achievement);
            i++;
        }
    }

    private void Update()
    {
        if (!SteamManager.Initialized)
            return;
        // Retries the request every frame until it succeeds. The inner initialized check can never
        // be false here because of the return above.
        if (!m_bRequestedStats)
        {
            // Is Steam Loaded? if no, can't get stats, done
            if (!SteamManager.Initialized)
            {
                m_bRequestedStats = true;
                return;
            }

            // If yes, request our stats
            bool bSuccess = SteamUserStats.RequestCurrentStats();

            // This function should only return false if we weren't logged in, and we already checked that.
            // But handle it being false again just incase.
            m_bRequestedStats = bSuccess;
        }

        // If the stats are not valid
        // Wait until we get the SteamUserStats.RequestCurrentStats
        if (!m_bStatsValid)
            return;

        // Sync runs only after Steam's stats arrived, so local unlocks are not pushed over unknown
        // remote state. Pending requests coalesce into one.
        if (sync)
        {
            sync = false;
            m_bStoreStats = true;
            SyncStatsAndAchievements();
        }

        // if needs ot store
        if (m_bStoreStats)
        {
            // already set any achievements in UnlockAchievement
            Debug.Log("Storing Steam Stats");
            // Every stat is pushed from local values on each store. These names must match the
            // stats defined for the app on Steam.
            SteamUserStats.SetStat("STAT_REDPARTICLESDESTROYED", Achievements.instance.GetStat("STAT_REDPARTICLESDESTROYED").val);
            SteamUserStats.SetStat("STAT_REDEMERGENTDESTROYED", Achievements.instance.GetStat("STAT_REDEMERGENTDESTROYED").val);
            SteamUserStats.SetStat("STAT_REDSTUNNERSDESTROYED", Achievements.instance.GetStat("STAT_REDSTUNNERSDESTROYED").val);
            SteamUserStats.SetStat("STAT_REDSTRUCTURESDESTROYED", Achievements.instance.GetStat("STAT_REDSTRUCTURESDESTROYED").val);
            SteamUserStats.SetStat("STAT_REDDOPPELSDESTROYED", Achievements.instance.GetStat("STAT_REDDOPPELSDESTROYED").val);
            SteamUserStats.SetStat("STAT_REDSHIPSDESTROYED", Achievements.instance.GetStat("STAT_REDSHIPSDESTROYED").val);

            SteamUserStats.SetStat("STAT_BLUEPARTICLESDESTROYED", Achievements.instance.GetStat("STAT_BLUEPARTICLESDESTROYED").val);
            SteamUserStats.SetStat("STAT_BLUEEMERGENTDESTROYED", Achievements.instance.GetStat("STAT_BLUEEMERGENTDESTROYED").val);
            SteamUserStats.SetStat("STAT_BLUESTUNNERSDESTROYED", Achievements.instance.GetStat("STAT_BLUESTUNNERSDESTROYED").val);
            SteamUserStats.SetStat("STAT_BLUESTRUCTURESDESTROYED", Achievements.instance.GetStat("STAT_BLUESTRUCTURESDESTROYED").val);
            SteamUserStats.SetStat("STAT_BLUEDOPPELSDESTROYED", Achievements.instance.GetStat("STAT_BLUEDOPPELSDESTROYED").val);
            SteamUserStats.SetStat("STAT_BLUESHIPSDESTROYED", Achievements.instance.GetStat("STAT_BLUESHIPSDESTROYED").val);

            SteamUserStats.SetStat("STAT_STORYMISSIONSCOMPLETED", Achievements.instance.GetStat("STAT_STORYMISSIONSCOMPLETED").val);


            //steam only sync if there is a change in stats
            bool ret = SteamUserStats.StoreStats();
            // Keeps retrying each frame until StoreStats reports success.
            m_bStoreStats = !ret;
        }
    }

    public void Sync()
    {
        sync = true;
    }

    void SyncStatsAndAchievements()
    {
        Achievements achievements = Achievements.instance;
        bool changed = false;
        Achievements.Achievement[] enums = (Achievements.Achievement[])System.Enum.GetValues(typeof(Achievements.Achievement));
        for(int i=0; i<enums.Length; i++)
        {
            Achievements.AchievementRecord record = achievements.GetAchievementRecord(enums[i]);
            Achievement_t steam = m_Achievements[i];

            // get results from steam, if unlocked, unlock ours
            if(steam.m_bAchieved && !record.achieved)
            {
                // Steam unlocks are copied locally. Remote state wins for unlocked achievements,
                // and nothing is ever re-locked.
                achievements.UnlockAchievement(enums[i], true, true);
                changed = true;
            }

            // get results from ours, if unlocked, save to steam
            if (!steam.m_bAchieved && record.achieved)
            {
                // Local-only unlocks are sent up, and this also schedules a store.
                UnlockAchievement(m_Achievements[i]);
            }
        }

        if(changed)
        {
            // Saves and recomputes story progress only when Steam added unlocks.
            GameSpace.UpdateStoryCompletion(true);
            SaveGameManager.SaveAchievementsAndStats();
        }
    }


    //----------------------------------------------------------------------------------------------
    // Purpose: Unlock this achievement
    //----------------------------------------------------------------------------------------------
    private void UnlockAchievement(Achievement_t achievement)
    {
        achievement.m_bAchieved = true;

        // mark it down
        SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());


        // store stats
        m_bStoreStats = true;
    }

    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
            return;
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                m_bStatsValid = true;

                // load achievements
                foreach (Achievement_t ach in m_Achievements)
                {
                    // Writes the unlocked flag straight into the cached entry. The name passed is
                    // the enum member name, which must equal the Steam API name.
                    bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
                    if (ret)
                    {
                        Debug.Log("SteamAchievement: " + SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name") + " = " + ach.m_bAchieved);
                    }
                    else
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }

                // load stats
                // mission simulacrum
                Debug.Log("STEAM STATS");
                Debug.Log("------------------------------------------------------------");
                PrintStat("STAT_REDPARTICLESDESTROYED");
                PrintStat("STAT_REDEMERGENTDESTROYED");
                PrintStat("STAT_REDSTUNNERSDESTROYED");
                PrintStat("STAT_REDSTRUCTURESDESTROYED");
                PrintStat("STAT_REDDOPPELSDESTROYED");
                PrintStat("STAT_REDSHIPSDESTROYED");

                PrintStat("STAT_BLUEPARTICLESDESTROYED");
                PrintStat("STAT_BLUEEMERGENTDESTROYED");
                PrintStat("STAT_BLUESTUNNERSDESTROYED");
                PrintStat("STAT_BLUESTRUCTURESDESTROYED");
                PrintStat("STAT_BLUEDOPPELSDESTROYED");
                PrintStat("STAT_BLUESHIPSDESTROYED");

                PrintStat("STAT_STORYMISSIONSCOMPLETED");
                Debug.Log("------------------------------------------------------------");
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    private void PrintStat(string stat)
    {
        int val;
        // The return value is ignored, so a missing stat logs as 0.
        SteamUserStats.GetStat(stat, out val);
        Debug.Log("SteamStat: " + stat + " = " + val);
    }


    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored, or failed to be stored.
    //-----------------------------------------------------------------------------
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - success");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }


    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // A max progress of 0 means a full unlock rather than a progress notice.
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }
}
