/*
 * Holds one monster type's settings, filled from a single table row given as a map from column
 * name to cell text. CheckField checks a header against every column that SetConfig reads;
 * SetConfig then parses each cell through the Common parsers into private serialized fields.
 * Outside code reads these through properties whose setters are private, so within this class only
 * SetConfig and Unity serialization change them. The remote-attack and self-destruct groups are
 * parsed only when their damage column is above zero, and weak points are unpacked from one
 * delimited string into WeakPointConfig entries.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Field initializers hold the values a config has before any row is loaded; a loaded row replaces
/// most of them.
/// </summary>
[System.Serializable]
public class MonsterConfig : IConfig {
    /// <summary>
    /// SetConfig rejects a row whose name is empty and leaves every field untouched.
    /// </summary>
    [SerializeField, ReadOnly]
    string name;
    public string Name {
        get { return name; }
        private set { name = value; }
    }

    [SerializeField, ReadOnly]
    int hp;
    public int HP {
        get { return hp; }
        private set { hp = value; }
    }


    [SerializeField, ReadOnly]
    float speed;
    public float Speed {
        get { return speed; }
        private set { speed = value; }
    }

    [SerializeField, ReadOnly]
    int attack;
    public int Attack {
        get { return attack; }
        private set { attack = value; }
    }

    [SerializeField, ReadOnly]
    float attackPeriod;
    public float AttackPeriod {
        get { return attackPeriod; }
        private set { attackPeriod = value; }
    }

    [SerializeField, ReadOnly]
    int score;
    public int Score {
        get { return score; }
        private set { score = value; }
    }

    [SerializeField, ReadOnly]
    int scoreCriticalExtra;

    [SerializeField, ReadOnly]
    int scoreMassExtra;

    [SerializeField, ReadOnly]
    float criticalKillLimit;

    [SerializeField, ReadOnly]
    int coin;
    public int Coin {
        get { return coin; }
        private set { coin = value; }
    }

    /// <summary>
    /// Scale and impactRatio are parsed without the second argument that most other columns pass.
    /// </summary>
    [SerializeField, ReadOnly]
    float scale = 1;
    public float Scale {
        get { return scale; }
        private set { scale = value; }
    }
    [SerializeField, ReadOnly]
    float impactRatio = 1;
    public float ImpactRatio {
        get { return impactRatio; }
        private set { impactRatio = value; }
    }
    
    // 遠距離攻撃の設定値
    [SerializeField, ReadOnly]
    int remoteBulletHP;    // 弾が壊れるまで受ける回数
    [SerializeField, ReadOnly]
    int remoteAttackDamage;    // 遠距離攻撃のダメージ。
    [SerializeField, ReadOnly]
    float remoteAttackDMin;    // 遠距離攻撃の最短距離
    [SerializeField, ReadOnly]
    float remoteAttackDMax;    // 遠距離攻撃の最長距離
    /// <summary>
    /// SetConfig stores each Min and Max pair as read, with no ordering or clamping between them.
    /// </summary>
    [SerializeField, ReadOnly]
    float remoteAttackFMin;    // 遠距離攻撃の発動の最短間隔時間（単位：秒）
    [SerializeField, ReadOnly]
    float remoteAttackFMax;    // 遠距離攻撃の発動の最長間隔時間 (単位：秒)
    [SerializeField, ReadOnly]
    float remoteAttackProb;    // 遠距離攻撃発動の成功率（確率98で 0.98f )
    [SerializeField, ReadOnly]
    string remoteAttackAnim;   // 遠距離攻撃のアニメーション名前

    /// <summary>
    /// These read-only properties expose fields declared above; the fields themselves are written
    /// only in SetConfig.
    /// </summary>
    public int ScoreCriticalExtra {
        get { return scoreCriticalExtra; }
        private set { scoreCriticalExtra = value; }
    }
    public int ScoreMassExtra {
        get { return scoreMassExtra; }
        private set { scoreMassExtra = value; }
    }
    public float CriticalKillLimit {
        get { return criticalKillLimit; }
        private set { criticalKillLimit = value; }
    }

    public int RemoteBulletHP {
        get { return remoteBulletHP; }
        private set { remoteBulletHP = value; }
    }
    public int RemoteAttackDamage {
        get { return remoteAttackDamage; }
        private set { remoteAttackDamage = value; }
    }
    public float RemoteAttackDMin {
        get { return remoteAttackDMin; }
        private set { remoteAttackDMin = value; }
    }
    public float RemoteAttackDMax {
        get { return remoteAttackDMax; }
        private set { remoteAttackDMax = value; }
    }
    public float RemoteAttackFMin {
        get { return remoteAttackFMin; }
        private set { remoteAttackFMin = value; }
    }
    public float RemoteAttackFMax {
        get { return remoteAttackFMax; }
        private set { remoteAttackFMax = value; }
    }
    public float RemoteAttackProb {
        get { return remoteAttackProb; }
        private set { remoteAttackProb = value; }
    }
    public string RemoteAttackAnim {
        get { return remoteAttackAnim; }
        private set { remoteAttackAnim = value; }
    }

    /// <summary>
    /// A value above zero turns on the parsing of the fuse, range and sound columns below;
    /// otherwise those keep their previous values.
    /// </summary>
    [SerializeField, ReadOnly]
    int selfDestructDamage;
    public int SelfDestructDamage {
        get { return selfDestructDamage; }
        private set { selfDestructDamage = value; }
    }

    /// <summary>
    /// Keeps this initializer when the self-destruct group is skipped, because selfDestructDamage
    /// is zero or less.
    /// </summary>
    [SerializeField, ReadOnly]
    float selfDestructFuse = 1;
    public float SelfDestructFuse {
        get { return selfDestructFuse; }
        private set { selfDestructFuse = value; }
    }

    [SerializeField, ReadOnly]
    float selfDestructFuseFlash = 0.1f;
    public float SelfDestructFuseFlash {
        get { return selfDestructFuseFlash; }
        private set { selfDestructFuseFlash = value; }
    }

    [SerializeField, ReadOnly]
    float selfDestructRange = 1;
    public float SelfDestructRange {
        get { return selfDestructRange; }
        private set { selfDestructRange = value; }
    }

    [SerializeField, ReadOnly]
    float stayHurtTime = 0.1f;
    public float StayHurtTime {
        get { return stayHurtTime; }
        private set { stayHurtTime = value; }
    }

    [SerializeField, ReadOnly]
    float stayDeadTime = 0.1f;
    public float StayDeadTime {
        get { return stayDeadTime; }
        private set { stayDeadTime = value; }
    }

    [SerializeField, ReadOnly]
    float hurtFlashTime = 0.07f;
    public float HurtFlashTime {
        get { return hurtFlashTime; }
        private set { hurtFlashTime = value; }
    }

    [SerializeField, ReadOnly]
    float spurtingDeadStay = 3;
    public float SpurtingDeadStay {
        get { return spurtingDeadStay; }
        private set { spurtingDeadStay = value; }
    }

    /// <summary>
    /// The initializer matches the second argument SetConfig passes for this column.
    /// </summary>
    [SerializeField, ReadOnly]
    string spurtingAnim = "blood";
    public string SpurtingAnim {
        get { return spurtingAnim; }
        private set { spurtingAnim = value; }
    }

    [SerializeField, ReadOnly]
    string spurtingDeadAnim = "dead";
    public string SpurtingDeadAnim {
        get { return spurtingDeadAnim; }
        private set { spurtingDeadAnim = value; }
    }

    [SerializeField, ReadOnly]
    string animCtrl;
    public string AnimCtrl {
        get { return animCtrl; }
        private set { animCtrl = value; }
    }

    [SerializeField, ReadOnly]
    string animWalk;
    public string AnimWalk {
        get { return animWalk; }
        private set { animWalk = value; }
    }

    [SerializeField, ReadOnly]
    string animAttack;
    public string AnimAttack {
        get { return animAttack; }
        private set { animAttack = value; }
    }

    [SerializeField, ReadOnly]
    string animHurt;
    public string AnimHurt {
        get { return animHurt; }
        private set { animHurt = value; }
    }

    [SerializeField, ReadOnly]
    string animDead;
    public string AnimDead {
        get { return animDead; }
        private set { animDead = value; }
    }

    /// <summary>
    /// SetConfig passes string.Empty rather than this value as the second argument for this column,
    /// so after a row loads the initializer plays no part.
    /// </summary>
    [SerializeField, ReadOnly]
    string hurtSound = "hittedhigh";
    public string HurtSound {
        get { return hurtSound; }
        private set { hurtSound = value; }
    }

    [SerializeField, ReadOnly]
    string deadSound = "dead04";
    public string DeadSound {
        get { return deadSound; }
        private set { deadSound = value; }
    }

    [SerializeField, ReadOnly]
    string attackSound = "gatedmg01";
    public string AttackSound {
        get { return attackSound; }
        private set { attackSound = value; }
    }

    [SerializeField, ReadOnly]
    string remoteAttackStartSound = string.Empty;
    public string RemoteAttackStartSound {
        get { return remoteAttackStartSound; }
        private set { remoteAttackStartSound = value; }
    }

    [SerializeField, ReadOnly]
    string remoteAttackFlyStartSound = string.Empty;
    public string RemoteAttackFlyStartSound {
        get { return remoteAttackFlyStartSound; }
        private set { remoteAttackFlyStartSound = value; }
    }

    [SerializeField, ReadOnly]
    string remoteAttackHitSound = string.Empty;
    public string RemoteAttackHitSound {
        get { return remoteAttackHitSound; }
        private set { remoteAttackHitSound = value; }
    }

    [SerializeField, ReadOnly]
    string selfDestructFuseSound = string.Empty;
    public string SelfDestructFuseSound {
        get { return selfDestructFuseSound; }
        private set { selfDestructFuseSound = value; }
    }

    [SerializeField, ReadOnly]
    float selfDestructFuseSoundDelay;
    public float SelfDestructFuseSoundDelay {
        get { return selfDestructFuseSoundDelay; }
        private set { selfDestructFuseSoundDelay = value; }
    }

    [SerializeField, ReadOnly]
    string selfDestructHitSound = string.Empty;
    public string SelfDestructHitSound {
        get { return selfDestructHitSound; }
        private set { selfDestructHitSound = value; }
    }

    /// <summary>
    /// SetConfig sets this to true only when the column parses to exactly 1.
    /// </summary>
    [SerializeField, ReadOnly]
    bool showWeakUI = true;
    public bool ShowWeakUI {
        get { return showWeakUI; }
        private set { showWeakUI = value; }
    }

    /// <summary>
    /// SetConfig builds a new list on each load, and the property hands out that list itself, not a
    /// copy.
    /// </summary>
    [SerializeField, ReadOnly]
    List<WeakPointConfig> weakPoints = new List<WeakPointConfig>();
    public List<WeakPointConfig> WeakPoints {
        get { return weakPoints; }
        private set { weakPoints = value; }
    }

    [SerializeField, ReadOnly]
    float startWeak = 2;
    public float StartWeak {
        get { return startWeak; }
        private set { startWeak = value; }
    }

    [SerializeField, ReadOnly]
    float weakPointIntervalMin = 1;
    public float WeakPointIntervalMin {
        get { return weakPointIntervalMin; }
        private set { weakPointIntervalMin = value; }
    }

    [SerializeField, ReadOnly]
    float weakPointIntervalMax = 2;
    public float WeakPointIntervalMax {
        get { return weakPointIntervalMax; }
        private set { weakPointIntervalMax = value; }
    }

    [SerializeField, ReadOnly]
    float weakPointDamageRatio = 1.5f;
    public float WeakPointDamageRatio {
        get { return weakPointDamageRatio; }
        private set { weakPointDamageRatio = value; }
    }

    [SerializeField, ReadOnly]
    float nonWeakPointDamageRatio = 1;
    public float NonWeakPointDamageRatio {
        get { return nonWeakPointDamageRatio; }
        private set { nonWeakPointDamageRatio = value; }
    }

    [SerializeField, ReadOnly]
    float peltDamageRatio = 1;
    public float PeltDamageRatio {
        get { return peltDamageRatio; }
        private set { peltDamageRatio = value; }
    }

    [SerializeField, ReadOnly]
    bool specialSpawnPoint = false;
    public bool SpecialSpawnPoint {
        get { return specialSpawnPoint; }
        private set { specialSpawnPoint = value; }
    }

	/// <summary>
	/// Passes the header and the full list of columns that SetConfig reads to Common.ContainsAll;
	/// run it before SetConfig, whose indexer reads throw KeyNotFoundException when a column is
	/// absent.
	/// </summary>
	public bool CheckField(string[] header){
		return Common.ContainsAll (header, true, new string[] { 
			"name", "HP", "speed", "attack", "attackPeriod", "score", "scoreCriticalExtra", "scoreMassExtra", "criticalKillLimit", "coin", 
			"scale", "impactRatio", 
			"remoteBulletHP", "remoteAttackDamage", "remoteAttackDMin", "remoteAttackDMax", "remoteAttackFMin", "remoteAttackFMax", "remoteAttackProb", "remoteAttackAnim", 
            "selfDestructDamage", "selfDestructFuse", "selfDestructFuseFlash", "selfDestructRange", 
            "stayHurtTime", "stayDeadTime", "hurtFlashTime", 
            "spurtingDeadStay", "spurtingAnim", "spurtingDeadAnim",
			"animCtrl", "animWalk", "animAttack", "animHurt", "animDead", 
            "hurtSound", "deadSound", "attackSound", "remoteAttackStartSound", "remoteAttackFlyStartSound", "remoteAttackHitSound", "selfDestructFuseSound", "selfDestructFuseSoundDelay", "selfDestructHitSound", 
            "showWeakUI", "weakPoints", "startWeak", "weakPointIntervalMin", "weakPointIntervalMax", "weakPointDamageRatio", "nonWeakPointDamageRatio", "peltDamageRatio", "specialSpawnPoint"
        });
	}

    /// <summary>
    /// Returns false only for an empty name; any other row is parsed field by field and returns
    /// true.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d) {
        // Name is parsed first because an empty name ends the call before any other column is
        // read.
        name = Common.StringParse(d["name"], string.Empty);
        if (name.Length > 0) {
            hp = Common.IntParse(d["HP"], 1);
            speed = Common.FloatParse(d["speed"], 1);
            attack = Common.IntParse(d["attack"], 1);
            attackPeriod = Common.FloatParse(d["attackPeriod"], 1);
            score = Common.IntParse(d["score"], 10);
            scoreCriticalExtra = Common.IntParse(d["scoreCriticalExtra"], 10);
            scoreMassExtra = Common.IntParse(d["scoreMassExtra"], 10);
            criticalKillLimit = Common.FloatParse(d["criticalKillLimit"], 1);
            coin = Common.IntParse(d["coin"], 100);
            scale = Common.FloatParse(d["scale"]);
            impactRatio = Common.FloatParse(d["impactRatio"]);
            // Remote-attack damage gates the whole remote group: with 0 or less, bullet HP,
            // ranges, timing, probability, animation and sounds keep their earlier values.
            remoteAttackDamage = Common.IntParse(d["remoteAttackDamage"], 0);
            if (remoteAttackDamage > 0) {
                remoteBulletHP = Common.IntParse(d["remoteBulletHP"], 0);
                remoteAttackDMin = Common.FloatParse(d["remoteAttackDMin"], 0);
                remoteAttackDMax = Common.FloatParse(d["remoteAttackDMax"], 0);
                remoteAttackFMin = Common.FloatParse(d["remoteAttackFMin"], 0);
                remoteAttackFMax = Common.FloatParse(d["remoteAttackFMax"], 0);
                remoteAttackProb = Common.FloatParse(d["remoteAttackProb"], 0);
                remoteAttackAnim = Common.StringParse(d["remoteAttackAnim"], string.Empty);
                remoteAttackStartSound = Common.StringParse(d["remoteAttackStartSound"], string.Empty);
                remoteAttackFlyStartSound = Common.StringParse(d["remoteAttackFlyStartSound"], string.Empty);
                remoteAttackHitSound = Common.StringParse(d["remoteAttackHitSound"], string.Empty);
            }

            // The self-destruct group is gated the same way by its damage column.
            selfDestructDamage = Common.IntParse(d["selfDestructDamage"], 0);
            if (selfDestructDamage > 0) {
                selfDestructFuse = Common.FloatParse(d["selfDestructFuse"], 0);
                selfDestructFuseFlash = Common.FloatParse(d["selfDestructFuseFlash"], 0);
                selfDestructRange = Common.FloatParse(d["selfDestructRange"], 0);
                selfDestructFuseSound = Common.StringParse(d["selfDestructFuseSound"], string.Empty);
                selfDestructFuseSoundDelay = Common.FloatParse(d["selfDestructFuseSoundDelay"], 0);
                selfDestructHitSound = Common.StringParse(d["selfDestructHitSound"], string.Empty);
            }

            stayHurtTime = Common.FloatParse(d["stayHurtTime"], 0);
            stayDeadTime = Common.FloatParse(d["stayDeadTime"], 0);
            hurtFlashTime = Common.FloatParse(d["hurtFlashTime"], 0);
            spurtingDeadStay = Common.FloatParse(d["spurtingDeadStay"], 0);
            spurtingAnim = Common.StringParse(d["spurtingAnim"], "blood");
            spurtingDeadAnim = Common.StringParse(d["spurtingDeadAnim"], "dead");

            animCtrl = Common.StringParse(d["animCtrl"], string.Empty);
            animWalk = Common.StringParse(d["animWalk"], string.Empty);
            animAttack = Common.StringParse(d["animAttack"], string.Empty);
            animHurt = Common.StringParse(d["animHurt"], string.Empty);
            animDead = Common.StringParse(d["animDead"], string.Empty);

            hurtSound = Common.StringParse(d["hurtSound"], string.Empty);
            deadSound = Common.StringParse(d["deadSound"], string.Empty);
            attackSound = Common.StringParse(d["attackSound"], string.Empty);

            // Any value other than 1, such as 2 or 0, gives false.
            showWeakUI = Common.IntParse(d["showWeakUI"], 0) == 1;
            // A new list replaces the old one on each call, so entries from an earlier row are
            // never merged in.
            weakPoints = new List<WeakPointConfig>();
            string tempWeakPoints = Common.StringParse(d["weakPoints"], string.Empty);
            if (tempWeakPoints.Length > 0) {
                // Entries are separated by ';' and their fields by '_', e.g. "0.5_1.2_0.3_2_4"
                // gives position (0.5, 1.2), radius 0.3, minTime 2 and maxTime 4.
                string[] weakPointStrs = tempWeakPoints.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string weakPoint in weakPointStrs) {
                    // RemoveEmptyEntries drops empty fields, so "1__2_3_4_5" shifts left into the
                    // five values 1, 2, 3, 4 and 5.
                    string[] splits = weakPoint.Split(new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
                    // Only the first five fields are used and any extra fields are ignored; an
                    // entry with fewer than five is skipped.
                    if (splits.Length >= 5) {
                        WeakPointConfig config = new WeakPointConfig();
                        config.relatedPos.x = Common.FloatParse(splits[0]);
                        config.relatedPos.y = Common.FloatParse(splits[1]);
                        config.radius = Common.FloatParse(splits[2]);
                        config.minTime = Common.FloatParse(splits[3]);
                        config.maxTime = Common.FloatParse(splits[4]);
                        weakPoints.Add(config);
                    } else {
                        // The warning quotes the whole weakPoints string, not only the entry that
                        // failed.
                        Log.W("weak point load error, ignore this one. " + tempWeakPoints);
                    }
                }
            }

            // These remaining columns are always read, with no gating column.
            startWeak = Common.FloatParse(d["startWeak"], 0);
            weakPointIntervalMin = Common.FloatParse(d["weakPointIntervalMin"], 0);
            weakPointIntervalMax = Common.FloatParse(d["weakPointIntervalMax"], 0);
            weakPointDamageRatio = Common.FloatParse(d["weakPointDamageRatio"], 0);
            nonWeakPointDamageRatio = Common.FloatParse(d["nonWeakPointDamageRatio"], 0);
            peltDamageRatio = Common.FloatParse(d["peltDamageRatio"], 0);
            // Like showWeakUI, only a parsed value of exactly 1 counts as true.
            specialSpawnPoint = Common.IntParse(d["specialSpawnPoint"], 0) == 1;
            return true;
        }
        // A rejected row keeps every earlier value, including an earlier weak point list.
        return false;
    }
}

/// <summary>
/// One weak point made from five '_'-separated numbers: relatedPos x and y, radius, minTime and
/// maxTime; relatedPos is a struct field, so SetConfig can set its components in place.
/// </summary>
[System.Serializable]
public class WeakPointConfig {
    public Vector2 relatedPos;
    public float radius;
    public float minTime;
    public float maxTime;
}
