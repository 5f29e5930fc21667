/*
 * Reads one upgrade row from tabular config. CheckField confirms that the header has both columns,
 * then SetConfig fills the name and adds one AbilityWithCost per non-blank entry.
 */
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
    /// val 100 and level 2 val 120.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d) {
        // Indexing d throws for an absent column, so both keys must be present.
        name = Common.StringParse(d["name"], string.Empty);
        // A row with an empty name is rejected and leaves the earlier list untouched.
        if (name.Length > 0) {
            abilityWithCostList = new List<AbilityWithCost>();
            foreach (string entry in Common.StringParse(d["abilityWithCost"], string.Empty).Split(';')) {
                // Blank entries, such as the one after a trailing ';', are skipped so they don't
                // shift the level numbering.
                if (entry.Trim().Length > 0) {
                    // val comes from the text before the first '_' only.
                    abilityWithCostList.Add(new AbilityWithCost { val = Common.FloatParse(entry.Split('_')[0]) });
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
}
