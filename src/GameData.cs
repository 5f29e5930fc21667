/*
 * Wraps one GameSaveData. Load replaces it from the JSON stored under saveKey in PlayerPrefs, the
 * properties and accessors change it in memory, and Save writes it back. Lists indexed by stage
 * number or enum value grow on write and read as defaults past their end, so shorter saved lists
 * still work. LoadStage separately records the stage being played and fetches its config from
 * GlobalConfig. Until Load runs, readers see the defaults of a fresh GameSaveData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The player's saved data, kept as JSON in PlayerPrefs, plus the stage being played.
/// </summary>
public class GameData : MonoSingleton<GameData> {
    const string saveKey = "GameSaveData";

    public PlayMode nowPlayMode;
    public int nowStageNumber;
    /// <summary>
    /// Null when GlobalConfig has no such stage.
    /// </summary>
    public StageConfig stageCfg;
    public int interstitialCount;
    /// <summary>
    /// Raised on every coin assignment, even one that sets the same value; no other field raises
    /// it.
    /// </summary>
    public UnityEvent GameCoinChanged = new UnityEvent();

    [SerializeField, ReadOnly]
    GameSaveData save = new GameSaveData();
    // The weapon table last given to LoadBullet or SaveBullet; Save writes its bullets too.
    Dictionary<string, WeaponData> liveWeapons;

    void Awake() {
        // Keeps this object, and with it the loaded save, across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    public int GameCoin {
        get { return save.coin; }
        set {
            save.coin = value;
            GameCoinChanged.Invoke();
        }
    }

    public int GameToken {
        get { return save.token; }
        set { save.token = value; }
    }

    public SystemLanguage Lang {
        get { return save.lang; }
        set { save.lang = value; }
    }

    public bool AutoBuyAmmo {
        get { return save.autoBuyAmmo; }
        set { save.autoBuyAmmo = value; }
    }

    public int InGameDirectionCount {
        get { return save.inGameDirectionCount; }
        set { save.inGameDirectionCount = value; }
    }

    public float DropCoinBonus {
        get { return save.dropCoinBonus; }
        set { save.dropCoinBonus = value; }
    }

    public float AmmoDiscountBonus {
        get { return save.ammoDiscountBonus; }
        set { save.ammoDiscountBonus = value; }
    }

    public void Load() {
        string json = PlayerPrefs.GetString(saveKey, string.Empty);
        // An empty string means nothing was saved yet, so a fresh GameSaveData with its defaults
        // is used.
        save = json.Length > 0 ? JsonUtility.FromJson<GameSaveData>(json) : new GameSaveData();
    }

    public void Save() {
        if (liveWeapons != null) {
            // Ammo is copied in first, so the written JSON carries the current bullets.
            SaveBullet(liveWeapons);
        }
        PlayerPrefs.SetString(saveKey, JsonUtility.ToJson(save));
        // Flushes PlayerPrefs to storage now instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }

    public void LoadStage(PlayMode mode, int number) {
        nowPlayMode = mode;
        // Mode and number are recorded even when the config below is missing.
        nowStageNumber = number;
        stageCfg = GlobalConfig.Instance.GetStage(mode, number);
        if (stageCfg == null) {
            Log.W("No stage config: " + mode + " " + number);
        }
    }

    List<StageHistory> StageHistories(PlayMode mode) {
        // Every mode other than Normal uses the challenge list.
        return mode == PlayMode.Normal ? save.normalStages : save.challengeStages;
    }

    public StageHistory GetStageHistory(PlayMode mode, int number) {
        List<StageHistory> list = StageHistories(mode);
        if (number < list.Count) {
            return list[number];
        }
        // A stage past the saved list gets a new, unsaved entry: stage 0 unlocked, later stages
        // locked. For example, with 2 saved entries, stage 5 comes back locked with a score of 0.
        return new StageHistory { locked = number > 0 };
    }

    public void SetStageHistory(PlayMode mode, int number, int score, int star, bool locked) {
        List<StageHistory> list = StageHistories(mode);
        // Stages skipped over get the same entry as one never played.
        while (list.Count <= number) {
            // For example, with 1 entry and number 3, entries 1, 2 and 3 are added, all locked,
            // and then entry 3 is updated.
            list.Add(new StageHistory { locked = list.Count > 0 });
        }
        StageHistory history = list[number];
        // Score and star keep the larger of the saved and new values; with 120 saved, a new 90
        // stays 120. locked is always overwritten.
        history.score = System.Math.Max(history.score, score);
        history.star = System.Math.Max(history.star, star);
        history.locked = locked;
    }

    static int GetAt(List<int> list, int index) {
        // Indices never written read 0, so an enum value added later reads 0 on an older save.
        return index < list.Count ? list[index] : 0;
    }

    static void SetAt(List<int> list, int index, int value) {
        while (list.Count <= index) {
            // For example, index 4 on a list of 2 adds zeros at 2, 3 and 4, then sets 4.
            list.Add(0);
        }
        list[index] = value;
    }

    public int GetHistoryRecord(HistoryRecordType type) {
        return GetAt(save.historyRecords, (int)type);
    }

    public void SetHistoryRecord(HistoryRecordType type, int value) {
        SetAt(save.historyRecords, (int)type, value);
    }

    public void SetHistoryRecordAdd(HistoryRecordType type, int add) {
        // Reads and then writes; add may be negative.
        SetHistoryRecord(type, GetHistoryRecord(type) + add);
    }

    public int GetAchieveLv(AchievementType type) {
        return GetAt(save.achieveLevels, (int)type);
    }

    public void SetAchieveLv(AchievementType type, int lv) {
        SetAt(save.achieveLevels, (int)type, lv);
    }

    public int GetUpgradeLv(string key) {
        UpgradeLevel upgrade = save.upgradeLevels.Find(u => u.name == key);
        // A key without a saved entry reads as level 1; names match exactly.
        return upgrade != null ? upgrade.lv : 1;
    }

    public bool IsWeaponUnlock(string weapon) {
        return save.unlockedWeapons.Contains(weapon);
    }

    public void SetWeaponUnlock(string weapon) {
        if (!IsWeaponUnlock(weapon)) {
            // Keeps the list free of duplicates; a new save already holds "pistol".
            save.unlockedWeapons.Add(weapon);
        }
    }

    public void SaveBullet(Dictionary<string, WeaponData> weapons) {
        // Remembered so that each later Save copies this table again.
        liveWeapons = weapons;
        foreach (var kv in weapons) {
            WeaponBullet bullet = save.bullets.Find(b => b.name == kv.Key);
            if (bullet == null) {
                bullet = new WeaponBullet { name = kv.Key };
                // Weapons are matched by name; saved entries for weapons not in this table are
                // left as they are.
                save.bullets.Add(bullet);
            }
            bullet.loaded = kv.Value.loadedBullet;
            bullet.remain = kv.Value.remainBullet;
        }
    }

    /// <summary>
    /// A weapon with no saved bullets starts with a full magazine and nothing in reserve.
    /// </summary>
    public void LoadBullet(Dictionary<string, WeaponData> weapons) {
        liveWeapons = weapons;
        foreach (var kv in weapons) {
            WeaponBullet bullet = save.bullets.Find(b => b.name == kv.Key);
            if (bullet != null) {
                kv.Value.loadedBullet = bullet.loaded;
                kv.Value.remainBullet = bullet.remain;
            } else {
                // A negative LoadedMax gives 0 rounds loaded.
                kv.Value.loadedBullet = System.Math.Max(kv.Value.cfg.LoadedMax, 0);
                kv.Value.remainBullet = 0;
            }
        }
    }
}
