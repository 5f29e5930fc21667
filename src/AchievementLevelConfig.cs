/*
 * Holds one achievement level parsed from a table row: the condition value, the reward type, and
 * the coin, token and special amounts. SetConfig returns false when the row has no condition,
 * telling the caller to skip the row.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AchievementLevelConfig {
    [SerializeField, ReadOnly]
    int conditionVal;
    public int ConditionVal {
        get { return conditionVal; }
        private set { conditionVal = value; }
    }

    [SerializeField, ReadOnly]
    RewardType achieveRewardType;
    public RewardType AchieveRewardType {
        get { return achieveRewardType; }
        private set { achieveRewardType = value; }
    }

    [SerializeField, ReadOnly]
    int coin;
    public int Coin {
        get { return coin; }
        private set { coin = value; }
    }

    [SerializeField, ReadOnly]
    int token;
    public int Token {
        get { return token; }
        private set { token = value; }
    }

    // The bonus added by DropCoin and AmmoDiscount rewards, e.g. 0.05 for 5%.
    [SerializeField, ReadOnly]
    float spVal;
    public float SpVal {
        get { return spVal; }
        private set { spVal = value; }
    }

    public bool CheckField(string[] header) {
        return Common.ContainsAll(header, true, new string[] { "conditionVal", "rewardType", "coin", "token", "spVal" });
    }

    public bool SetConfig(Dictionary<string, string> d) {
        string condition = Common.StringParse(d["conditionVal"], string.Empty);
        // A blank conditionVal means the row has no level. Nothing is parsed and false is
        // returned.
        if (condition.Length > 0) {
            conditionVal = Common.IntParse(condition);
            // A blank rewardType defaults to Normal. An unknown name only warns; TryParse leaves
            // the field at the enum's default and parsing goes on.
            string reward = Common.StringParse(d["rewardType"], RewardType.Normal.ToString());
            if (System.Enum.TryParse(reward, out achieveRewardType) == false) {
                Log.W("unknown reward type, use Normal. " + reward);
            }
            // Coin, token and spVal are parsed whatever the reward type, so a row can carry
            // amounts its reward type does not use.
            coin = Common.IntParse(d["coin"]);
            token = Common.IntParse(d["token"]);
            spVal = Common.FloatParse(d["spVal"]);
            return true;
        }
        return false;
    }
}
