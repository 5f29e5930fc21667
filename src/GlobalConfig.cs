/*
 * Parses CSV text assets into lookup dictionaries. ReadTable splits a table into rows keyed by
 * header name. ReadConfigs checks the header with a throwaway T, builds one T per row, and hands
 * each accepted row to a callback that stores it. Getters return null for unknown keys and return
 * nothing useful before Initial runs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's tables under Resources/Configs, read once by Initial.
/// </summary>
public class GlobalConfig : MonoSingleton<GlobalConfig> {
    const string configPath = "Configs/";

    Dictionary<string, MonsterConfig> monsters = new Dictionary<string, MonsterConfig>();
    Dictionary<string, WeaponConfig> weapons = new Dictionary<string, WeaponConfig>();
    Dictionary<string, UpgradeConfig> upgrades = new Dictionary<string, UpgradeConfig>();
    Dictionary<AchievementType, AchievementConfig> achieves = new Dictionary<AchievementType, AchievementConfig>();
    Dictionary<string, PopGroupConfig> popGroups = new Dictionary<string, PopGroupConfig>();
    /// <summary>
    /// Keyed by the tuple of mode and stage number from each row.
    /// </summary>
    Dictionary<(PlayMode, int), StageConfig> stages = new Dictionary<(PlayMode, int), StageConfig>();

    void Awake() {
        // Keeps the loaded tables across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Reads every table even after one fails, and returns false if any was missing or had a bad
    /// header.
    /// </summary>
    public override bool Initial() {
        // A single & does not short-circuit, so every table is read even after a failure. A later
        // row with the same key replaces an earlier one.
        return ReadConfigs<MonsterConfig>("monster", c => monsters[c.Name] = c)
            & ReadConfigs<WeaponConfig>("weapon", c => weapons[c.Name] = c)
            & ReadConfigs<UpgradeConfig>("upgrade", c => upgrades[c.Name] = c)
            & ReadConfigs<AchievementConfig>("achievement", AddAchieveLevel)
            & ReadConfigs<PopGroupConfig>("popgroup", c => popGroups[c.Name] = c)
            & ReadConfigs<StageConfig>("stage", c => stages[(c.Mode, c.Stage)] = c);
    }

    /// <summary>
    /// Achievement rows of one type merge: the first row is stored, and each later row's levels are
    /// appended to it in table order. Two BigSpender rows with one level each give one config with
    /// two levels.
    /// </summary>
    void AddAchieveLevel(AchievementConfig cfg) {
        AchievementConfig first;
        if (achieves.TryGetValue(cfg.Type, out first)) {
            first.LevelCfg.AddRange(cfg.LevelCfg);
        } else {
            achieves[cfg.Type] = cfg;
        }
    }

    static bool ReadConfigs<T>(string table, System.Action<T> add) where T : IConfig, new() {
        string[] header;
        List<Dictionary<string, string>> rows = ReadTable(configPath + table, out header);
        if (rows == null) {
            return false;
        }
        // CheckField needs no row data, so a fresh T is enough to test the header.
        if (new T().CheckField(header) == false) {
            Log.W("Table header check failed: " + table);
            return false;
        }
        foreach (var row in rows) {
            T cfg = new T();
            // A rejected row is skipped here; it does not make the table fail.
            if (cfg.SetConfig(row)) {
                add(cfg);
            }
        }
        // True even when every row was rejected.
        return true;
    }

    /// <summary>
    /// Reads a CSV TextAsset: the first line is the header, cells are split by commas (no quotes)
    /// and trimmed, blank lines are skipped, and a short row gets empty cells. Null when the asset
    /// is missing.
    /// </summary>
    public static List<Dictionary<string, string>> ReadTable(string resourcePath, out string[] header) {
        // Set before the early return, so callers get an empty array, never null, when the table
        // is missing.
        header = new string[0];
        TextAsset asset = Resources.Load<TextAsset>(resourcePath);
        if (asset == null) {
            Log.W("Table not found: " + resourcePath);
            return null;
        }
        List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
        bool headerRead = false;
        foreach (string line in asset.text.Split('\n')) {
            // On CRLF files each line ends in '\r', and trimming makes such a line blank when it
            // holds nothing else.
            if (line.Trim().Length == 0) {
                continue;
            }
            // Cells cannot be quoted, so a comma inside a value splits it.
            string[] cells = line.Split(',');
            for (int i = 0; i < cells.Length; i++) {
                cells[i] = cells[i].Trim();
            }
            // The first non-blank line becomes the header; every later line is a row.
            if (headerRead == false) {
                header = cells;
                headerRead = true;
                continue;
            }
            Dictionary<string, string> row = new Dictionary<string, string>();
            for (int i = 0; i < header.Length; i++) {
                // Keys come from the header alone, so extra cells are dropped and missing ones
                // become "". For example, header a,b,c with row "1,2" gives c = "". With a
                // repeated header name, the later column wins.
                row[header[i]] = i < cells.Length ? cells[i] : string.Empty;
            }
            rows.Add(row);
        }
        return rows;
    }

    public Dictionary<string, MonsterConfig> GetAllMonster() {
        // Returns the stored dictionary itself, so changes made by a caller change the loaded
        // config.
        return monsters;
    }

    public MonsterConfig GetMonster(string name) {
        MonsterConfig cfg;
        monsters.TryGetValue(name, out cfg);
        return cfg;
    }

    public Dictionary<string, WeaponConfig> GetAllWeapon() {
        return weapons;
    }

    public UpgradeConfig GetUpgrade(string key) {
        UpgradeConfig cfg;
        upgrades.TryGetValue(key, out cfg);
        return cfg;
    }

    public AchievementConfig GetAchieve(AchievementType type) {
        AchievementConfig cfg;
        achieves.TryGetValue(type, out cfg);
        return cfg;
    }

    public PopGroupConfig GetPopGroup(string name) {
        PopGroupConfig cfg;
        popGroups.TryGetValue(name, out cfg);
        return cfg;
    }

    public StageConfig GetStage(PlayMode mode, int number) {
        StageConfig cfg;
        stages.TryGetValue((mode, number), out cfg);
        return cfg;
    }
}
