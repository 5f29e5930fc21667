/*
 * Holds the serializable records behind GameData: a root with coins, settings, stage histories,
 * enum-indexed counters, upgrades, unlocked weapons and per-weapon ammo. It also holds a table
 * linking each achievement to the history record it tracks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything saved, in JsonUtility's shape: public fields, lists and no dictionaries. Records and
/// achievement levels are indexed by their enum values.
/// </summary>
[System.Serializable]
public class GameSaveData {
    public int coin;
    public int token;
    public SystemLanguage lang = SystemLanguage.Unknown;
    public bool autoBuyAmmo;
    /// <summary>
    /// A new save starts at 1, not 0.
    /// </summary>
    public int inGameDirectionCount = 1;
    public float dropCoinBonus;
    public float ammoDiscountBonus;
    // Indexed by stage number.
    public List<StageHistory> normalStages = new List<StageHistory>();
    public List<StageHistory> challengeStages = new List<StageHistory>();
    public List<int> historyRecords = new List<int>();
    public List<int> achieveLevels = new List<int>();
    public List<UpgradeLevel> upgradeLevels = new List<UpgradeLevel>();
    /// <summary>
    /// A new save starts with the pistol unlocked.
    /// </summary>
    public List<string> unlockedWeapons = new List<string> { "pistol" };
    public List<WeaponBullet> bullets = new List<WeaponBullet>();

    // Indexed by AchievementType.
    static readonly HistoryRecordType[] relatedRecords = {
        HistoryRecordType.CoinSpend, HistoryRecordType.IAPCount, HistoryRecordType.StarCount,
        HistoryRecordType.WinCount, HistoryRecordType.ChallengeWaveBest, HistoryRecordType.UpgradeCount,
        HistoryRecordType.WeaponUnlockCount, HistoryRecordType.UseGrenadeCount, HistoryRecordType.UseNukeCount,
        HistoryRecordType.UseTacticalmineCount, HistoryRecordType.PistolUpgradeLv, HistoryRecordType.ShotgunUpgradeLv,
        HistoryRecordType.MachinegunUpgradeLv, HistoryRecordType.MinigunUpgradeLv, HistoryRecordType.GrenadeUpgradeLv,
        HistoryRecordType.NukeUpgradeLv, HistoryRecordType.TacticalmineUpgradeLv, HistoryRecordType.GateHPUpgradeLv,
        HistoryRecordType.CriticalKillCount, HistoryRecordType.MonsterKillCount, HistoryRecordType.BigHorseKillCount,
        HistoryRecordType.BigAlpacaKillCount, HistoryRecordType.BigBearKillCount, HistoryRecordType.BigRabbitKillCount,
        HistoryRecordType.BigIronKillCount,
    };

    public static HistoryRecordType GetRelatedHistoryRecordType(AchievementType type) {
        // Casts the achievement to its position; for example, Terminator (18) gives
        // CriticalKillCount.
        return relatedRecords[(int)type];
    }
}

[System.Serializable]
public class UpgradeLevel {
    /// <summary>
    /// Matched against keys by GameData.GetUpgradeLv.
    /// </summary>
    public string name;
    public int lv;
}

[System.Serializable]
public class WeaponBullet {
    public string name;
    /// <summary>
    /// loaded is the rounds in the magazine and remain the rounds in reserve, as
    /// GameData.LoadBullet fills them.
    /// </summary>
    public int loaded;
    public int remain;
}
