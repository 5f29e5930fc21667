/*
 * Shows the end-of-game summary panel. Both entry points call SetCommon first, which activates the
 * panel, shows either the star widgets (normal mode) or the wave count (challenge mode), and
 * writes the shared numbers and achievement lines. Normal mode then sets the star text and star
 * marks and starts RunStarBar, which fills the bar over starBarSeconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SummaryUICtrl : MonoBehaviour {

    public class AchieveRankUpData
    {
        public int level;
        public string title;
        public AchievementLevelConfig cfg;

        public AchieveRankUpData(int _level, string _title, AchievementLevelConfig _cfg)
        {
            level = _level;
            title = _title;
            cfg = _cfg;
        }
    }

    [SerializeField][Header("UI")]
    private Text titleText;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private Text starText;
    [SerializeField]
    private Text criticalText;
    [SerializeField]
    private Text criticalPerText;
    [SerializeField]
    private Text coinText;
    [SerializeField]
    private Text bonusText;
    [SerializeField]
    private Text waveText;
    [SerializeField]
    private Text achieveText;
    [SerializeField]
    private GameObject newRecordMark;
    [SerializeField]
    private GameObject nextStageMark;
    [SerializeField]
    private StarProgressBarCtrl starBar;
    [SerializeField]
    private float starBarSeconds = 1;

    /// <summary>
    /// With thresholds of 100, 200 and 400 and a final score of 300, the marks sit at 0.25 and 0.5
    /// and the bar fills to 0.75. The two bonus percentages are shown as their sum.
    /// </summary>
    public void SetFinalNormalMode(int star1score, int star2score, int star3score, bool win, int finalScore, int starLevel,
        int criticalKill, int criticalKillAll, float critPer, bool newRecord, bool unlockNextStage, int starLevelUpCount,
        Queue<AchieveRankUpData> rankup, int coinGet, float coinBonusPercent, float criticalBonusPercent)
    {
        SetCommon(true, win, finalScore, criticalKill, criticalKillAll, critPer, newRecord, rankup, coinGet, coinBonusPercent + criticalBonusPercent);
        // The earned stars, with the stars above the previous best (paid as tokens) in brackets.
        starText.text = starLevel.ToString() + (starLevelUpCount > 0 ? " (+" + starLevelUpCount.ToString() + ")" : string.Empty);
        nextStageMark.SetActive(unlockNextStage);

        // A third threshold of zero or less falls back to 1, so no division is by zero.
        float full = star3score > 0 ? star3score : 1;
        starBar.Initial(star1score / full, star2score / full);
        StartCoroutine(RunStarBar(finalScore / full));
    }

    public void SetFinalChallengeMode(bool win, int finalScore, int criticalKill, int criticalKillAll, float critPer, bool newRecord,
        int waveClear, Queue<AchieveRankUpData> rankup, int coinGet, float bonusPercent)
    {
        SetCommon(false, win, finalScore, criticalKill, criticalKillAll, critPer, newRecord, rankup, coinGet, bonusPercent);
        waveText.text = waveClear.ToString();
        nextStageMark.SetActive(false);
    }

    /// <summary>
    /// Runs before anything else in both modes because it activates the panel, and a coroutine can
    /// only be started on an active object.
    /// </summary>
    void SetCommon(bool normal, bool win, int finalScore, int criticalKill, int criticalKillAll, float critPer, bool newRecord,
        Queue<AchieveRankUpData> rankup, int coinGet, float bonusPercent)
    {
        gameObject.SetActive(true);
        starText.gameObject.SetActive(normal);
        starBar.gameObject.SetActive(normal);
        waveText.gameObject.SetActive(!normal);

        titleText.text = LangMgr.Instance.GetText(win ? "ui_win" : "ui_lose");
        scoreText.text = finalScore.ToString();
        criticalText.text = criticalKill.ToString() + "/" + criticalKillAll.ToString();
        // critPer is shown as given, not multiplied by 100, and is rounded: 66.6 shows as 67%.
        criticalPerText.text = Mathf.RoundToInt(critPer).ToString() + "%";
        coinText.text = coinGet.ToString();
        bonusText.text = Mathf.RoundToInt(bonusPercent).ToString() + "%";
        newRecordMark.SetActive(newRecord);

        List<string> lines = new List<string>();
        // Enumerating leaves the queue intact, and an empty queue clears the text.
        foreach (AchieveRankUpData data in rankup)
            lines.Add(data.title + " Lv." + data.level.ToString());
        achieveText.text = string.Join("\n", lines);
    }

    /// <summary>
    /// Real time keeps the fill moving even while timeScale is 0.
    /// </summary>
    IEnumerator RunStarBar(float ratio)
    {
        float start = Time.realtimeSinceStartup;
        float t = 0;
        while (t < 1)
        {
            // With starBarSeconds at 1 and half a second gone, t is 0.5 and the bar shows half the
            // final ratio. A duration of zero or less jumps straight to the end.
            t = starBarSeconds > 0 ? Mathf.Clamp01((Time.realtimeSinceStartup - start) / starBarSeconds) : 1;
            starBar.UpdateRatio(ratio * t);
            if (t < 1)
                yield return null;
        }
    }
}
