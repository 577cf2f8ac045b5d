// Stand-in for Steamworks.NET's SteamFriends, SteamUser, SteamUtils and SteamUserStats: the answers of a client that is not running.
namespace Steamworks
{
    /// <summary>
    /// Each method here returns a fixed answer; Steamworks.NET's versions throw
    /// InvalidOperationException when SteamAPI has not been initialized.
    /// </summary>
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return "";
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(0ul);
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(0u);
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return "";
        }
    }
}
