/*
 * Builds one row of the stage table: the mode and stage number that key it in GlobalConfig, its
 * waves, per-wave coin ratios, star thresholds and coin bonuses. SetConfig rejects a row only for
 * a blank or unknown mode. Every other unreadable cell becomes a default value, so a row with
 * typos still loads.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StageConfig : IConfig {
    /// <summary>
    /// Parsed by the generic Enum.TryParse, which is case-sensitive.
    /// </summary>
    [SerializeField, ReadOnly]
    PlayMode mode;
    public PlayMode Mode {
        get { return mode; }
        private set { mode = value; }
    }

    /// <summary>
    /// Forms the GlobalConfig key together with mode.
    /// </summary>
    [SerializeField, ReadOnly]
    int stage;
    public int Stage {
        get { return stage; }
        private set { stage = value; }
    }

    /// <summary>
    /// One WaveConfig per ';' part of the waves cell.
    /// </summary>
    [SerializeField, ReadOnly]
    List<WaveConfig> waveCfgList = new List<WaveConfig>();
    public List<WaveConfig> WaveCfgList {
        get { return waveCfgList; }
        private set { waveCfgList = value; }
    }

    // One coin ratio per wave, read by the challenge result at the wave reached.
    [SerializeField, ReadOnly]
    List<float> bonusCoinCfg = new List<float>();
    public List<float> BonusCoinCfg {
        get { return bonusCoinCfg; }
        private set { bonusCoinCfg = value; }
    }

    // Star thresholds as ratios of the stage's basic score; from 1 up they add the critical extra.
    [SerializeField, ReadOnly]
    float scoreStar1;
    public float ScoreStar1 {
        get { return scoreStar1; }
        private set { scoreStar1 = value; }
    }

    [SerializeField, ReadOnly]
    float scoreStar2;
    public float ScoreStar2 {
        get { return scoreStar2; }
        private set { scoreStar2 = value; }
    }

    [SerializeField, ReadOnly]
    float scoreStar3;
    public float ScoreStar3 {
        get { return scoreStar3; }
        private set { scoreStar3 = value; }
    }

    /// <summary>
    /// Coin bonuses tied to each star; an unreadable cell gives 0.
    /// </summary>
    [SerializeField, ReadOnly]
    float star1CoinBonus;
    public float Star1CoinBonus {
        get { return star1CoinBonus; }
        private set { star1CoinBonus = value; }
    }

    [SerializeField, ReadOnly]
    float star2CoinBonus;
    public float Star2CoinBonus {
        get { return star2CoinBonus; }
        private set { star2CoinBonus = value; }
    }

    [SerializeField, ReadOnly]
    float star3CoinBonus;
    public float Star3CoinBonus {
        get { return star3CoinBonus; }
        private set { star3CoinBonus = value; }
    }

    /// <summary>
    /// Defaults to 1, not 0, when blank or unreadable.
    /// </summary>
    [SerializeField, ReadOnly]
    float baseCoinBonusN;
    public float BaseCoinBonusN {
        get { return baseCoinBonusN; }
        private set { baseCoinBonusN = value; }
    }

    /// <summary>
    /// Defaults to 0 when blank or unreadable.
    /// </summary>
    [SerializeField, ReadOnly]
    float criticalN;
    public float CriticalN {
        get { return criticalN; }
        private set { criticalN = value; }
    }

    public bool CheckField(string[] header) {
        // All twelve columns must be present; each missing one is logged.
        return Common.ContainsAll(header, true, new string[] {
            "mode", "stage", "waves", "bonusCoin", "scoreStar1", "scoreStar2", "scoreStar3",
            "star1CoinBonus", "star2CoinBonus", "star3CoinBonus", "baseCoinBonusN", "criticalN"
        });
    }

    /// <summary>
    /// Waves are split by ';' and the pop groups of one wave by spaces; bonusCoin holds one ratio
    /// per wave split by ';'.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d) {
        string modeName = Common.StringParse(d["mode"], string.Empty);
        // A blank mode rejects the row without a log, unlike an unknown one.
        if (modeName.Length == 0) {
            return false;
        }
        // Enum.TryParse also accepts numbers, so "1" gives Challenge and "7" gives an unnamed
        // value.
        if (System.Enum.TryParse(modeName, out mode) == false) {
            Log.W("unknown play mode, ignore this row. " + modeName);
            return false;
        }
        // An unreadable stage becomes 0, so the row is stored under stage 0 and can replace
        // another row there.
        stage = Common.IntParse(d["stage"]);
        char[] semicolon = new char[] { ';' };
        waveCfgList = new List<WaveConfig>();
        // For example, "g1 g2;g3" gives two waves built from "g1 g2" and "g3"; splitting a wave's
        // groups is left to WaveConfig.
        foreach (string wave in Common.StringParse(d["waves"], string.Empty).Split(semicolon, System.StringSplitOptions.RemoveEmptyEntries)) {
            waveCfgList.Add(new WaveConfig(wave));
        }
        bonusCoinCfg = new List<float>();
        // For example, "1;1.5;2" gives [1, 1.5, 2]. An unreadable part still takes its slot as 0,
        // so positions match wave positions. The count is not checked against the waves.
        foreach (string bonus in Common.StringParse(d["bonusCoin"], string.Empty).Split(semicolon, System.StringSplitOptions.RemoveEmptyEntries)) {
            bonusCoinCfg.Add(Common.FloatParse(bonus));
        }
        scoreStar1 = Common.FloatParse(d["scoreStar1"]);
        scoreStar2 = Common.FloatParse(d["scoreStar2"]);
        scoreStar3 = Common.FloatParse(d["scoreStar3"]);
        star1CoinBonus = Common.FloatParse(d["star1CoinBonus"]);
        star2CoinBonus = Common.FloatParse(d["star2CoinBonus"]);
        star3CoinBonus = Common.FloatParse(d["star3CoinBonus"]);
        baseCoinBonusN = Common.FloatParse(d["baseCoinBonusN"], 1);
        criticalN = Common.FloatParse(d["criticalN"]);
        // Once the mode is valid, the row is always kept.
        return true;
    }
}
