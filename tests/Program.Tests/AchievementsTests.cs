using UnityEngine;
using Xunit;

// Stats and unlocked achievements survive SaveAchievementsAndStats and the load a new
// Achievements object does when it wakes (SaveGameManager.LoadAchievementsAndStats).
public class AchievementsTests
{
    static Achievements Wake()
    {
        PlayerLoop.Reset();
        Achievements.instance = null;
        return new GameObject("AchievementCanvas").AddComponent<Achievements>();
    }

    [Fact]
    public void StatsAndAchievementsSurviveSaveAndLoad()
    {
        System.IO.File.Delete(FileManager.GetBaseDataDir() + "ach_stat.dat");   // what earlier tests saved
        Achievements a = Wake();
        a.AddToStat("STAT_REDSHIPSDESTROYED", 5);
        a.AddToStat("STAT_REDSHIPSDESTROYED", 2);
        a.SetStat("STAT_STORYMISSIONSCOMPLETED", 19); // completes ACH_0, linked to this stat
        a.UnlockAchievement(Achievements.Achievement.ACH_3, true);
        SaveGameManager.SaveAchievementsAndStats();

        Achievements b = Wake();
        Assert.Equal(7, b.GetStat("STAT_REDSHIPSDESTROYED").val);
        Assert.Equal(19, b.GetStat("STAT_STORYMISSIONSCOMPLETED").val);
        Assert.True(b.GetAchievementRecord(Achievements.Achievement.ACH_0).achieved);
        Assert.True(b.GetAchievementRecord(Achievements.Achievement.ACH_3).achieved);
        Assert.False(b.GetAchievementRecord(Achievements.Achievement.ACH_4).achieved);
        Assert.Equal(0, b.GetStat("STAT_BLUESHIPSDESTROYED").val);
        PlayerLoop.Reset();
    }
}
