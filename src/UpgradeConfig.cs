using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UpgradeConfig : IConfig {
    [SerializeField, ReadOnly]
    string name;
    public string Name {
        get { return name; }
        private set { name = value; }
    }

    // Entry i is upgrade level i + 1.
    [SerializeField, ReadOnly]
    List<AbilityWithCost> abilityWithCostList = new List<AbilityWithCost>();
    public List<AbilityWithCost> AbilityWithCostList {
        get { return abilityWithCostList; }
        private set { abilityWithCostList = value; }
    }

    public bool CheckField(string[] header) {
        return Common.ContainsAll(header, true, new string[] { "name", "abilityWithCost" });
    }

    /// <summary>
    /// abilityWithCost holds entries split by ';', each val_cost: "100_0;120_200" gives level 1
    /// val 100 for free and level 2 val 120 for 200 coins.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d) {
        name = Common.StringParse(d["name"], string.Empty);
        if (name.Length > 0) {
            abilityWithCostList = new List<AbilityWithCost>();
            foreach (string entry in Common.StringParse(d["abilityWithCost"], string.Empty).Split(';')) {
                string[] parts = entry.Split('_');
                if (parts.Length >= 2) {
                    abilityWithCostList.Add(new AbilityWithCost {
                        val = Common.FloatParse(parts[0]),
                        cost = Common.IntParse(parts[1])
                    });
                } else if (entry.Trim().Length > 0) {
                    Log.W("upgrade entry load error, ignore this one. " + entry);
                }
            }
            return true;
        }
        return false;
    }
}

[System.Serializable]
public class AbilityWithCost {
    public float val;
    public int cost;
}
