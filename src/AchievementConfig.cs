/*
 * Reads one achievement table row. CheckField requires the achievement columns and the level
 * columns in the header. SetConfig fills the type, the title and a one-item level list, and
 * returns false for rows to skip.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One achievement; the table has a row per level, and each row gives a config with one level
/// that GlobalConfig appends to the first config of that type.
/// </summary>
[System.Serializable]
public class AchievementConfig : IConfig {
    [SerializeField, ReadOnly]
    AchievementType type;
    public AchievementType Type {
        get { return type; }
        private set { type = value; }
    }

    [SerializeField, ReadOnly]
    string title;
    public string Title {
        get { return title; }
        private set { title = value; }
    }

    [SerializeField, ReadOnly]
    List<AchievementLevelConfig> levelCfg = new List<AchievementLevelConfig>();
    public List<AchievementLevelConfig> LevelCfg {
        get { return levelCfg; }
        private set { levelCfg = value; }
    }

    public bool CheckField(string[] header) {
        // The non-short-circuit & runs the level check even when the achievement columns are
        // missing.
        return Common.ContainsAll(header, true, new string[] { "type", "title" }) & new AchievementLevelConfig().CheckField(header);
    }

    public bool SetConfig(Dictionary<string, string> d) {
        string typeName = Common.StringParse(d["type"], string.Empty);
        // A blank type skips the row quietly, without the warning an unknown type name gets.
        if (typeName.Length == 0) {
            return false;
        }
        // TryParse writes the type field directly, so a failed parse still overwrites it with the
        // enum's default before returning false.
        if (System.Enum.TryParse(typeName, out type) == false) {
            Log.W("unknown achievement type, ignore this row. " + typeName);
            return false;
        }
        // When StringParse gives its default, the type name becomes the title.
        title = Common.StringParse(d["title"], typeName);
        AchievementLevelConfig level = new AchievementLevelConfig();
        if (level.SetConfig(d) == false) {
            Log.W("achievement level without conditionVal, ignore this row. " + typeName);
            return false;
        }
        // The list is replaced rather than appended to, so each parsed config holds exactly one
        // level.
        levelCfg = new List<AchievementLevelConfig> { level };
        return true;
    }
}
