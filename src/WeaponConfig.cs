/*
 * One weapon's config row: CheckField confirms the header has the name, loadedMax and carryMax
 * columns, and SetConfig reads them.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WeaponConfig : IConfig {
    [SerializeField, ReadOnly]
    string name;
    public string Name {
        get { return name; }
        private set { name = value; }
    }

    // Below 0: no magazine, all ammo is loaded.
    [SerializeField, ReadOnly]
    int loadedMax;
    public int LoadedMax {
        get { return loadedMax; }
        private set { loadedMax = value; }
    }

    [SerializeField, ReadOnly]
    int carryMax;
    public int CarryMax {
        get { return carryMax; }
        private set { carryMax = value; }
    }

    public bool CheckField(string[] header) {
        return Common.ContainsAll(header, true, new string[] { "name", "loadedMax", "carryMax" });
    }

    /// <summary>
    /// Indexing d throws when a column is missing. An empty name rejects the row and keeps the
    /// earlier values.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d) {
        name = Common.StringParse(d["name"], string.Empty);
        if (name.Length > 0) {
            loadedMax = Common.IntParse(d["loadedMax"], -1);
            carryMax = Common.IntParse(d["carryMax"], 0);
            return true;
        }
        return false;
    }
}
