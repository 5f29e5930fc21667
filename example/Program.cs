/*
 * Runs a whole play session from a new save and prints each state it reaches. It clicks into
 * normal stage 1 from the front page, reads private scene fields with Scenes.Get, and lets
 * EngineHost step frames or seconds between actions so that Start, OnEnable and coroutines run
 * before the next check. The order matters: the rule page and tutorial close before play starts,
 * kills and the gate hit happen in play, pause and resume come before SetWin, and BackTitle
 * returns to the front page, whose shop and stage rows are printed last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: from a new save, enters normal stage 1 through the front page's stage buttons and plays
/// it as a player would, reporting the kills and the gate hit where the monster scripts (not part of
/// this code) would, then goes back to the front page and prints its rows.
/// </summary>
public static class Program {
    public static void Main() {
        // Wiping PlayerPrefs first means the printed coins, stars and locks come from a new save
        // rather than from earlier runs.
        PlayerPrefs.DeleteAll();
        Scenes.Register();
        EngineHost.LoadScene("frontpage");
        // One step lets the front page's objects run Start, which is where FillFrontPage fills the
        // shop and stage rows.
        EngineHost.Step();
        var stage1 = GameObject.Find("Stage1").GetComponent<StageSelectUICtrl>();
        // The stage button only selects the stage. The play button stores the stage number and
        // loads the game scene asynchronously, which is why two steps follow it.
        stage1.stageButton.onClick.Invoke();
        Console.WriteLine("Front page: stage " + stage1.text.text + " selected, play shown: " + stage1.playButton.gameObject.activeSelf);
        stage1.playButton.onClick.Invoke();
        EngineHost.Step(2);
        GameData gdata = GameData.Instance;

        InGameMgr mgr = InGameMgr.Instance;
        var rulePage = (ObjectSwitchGroup)Scenes.Get(mgr, "rulePage");
        Console.WriteLine("Stage " + (gdata.nowStageNumber + 1) + ", rule page open: " + rulePage.gameObject.activeSelf);
        // The rule page's first member is "general", so its first button is the close that hides
        // the page and calls RulePageEnd.
        rulePage.members[0].GetComponentsInChildren<Button>(true)[0].onClick.Invoke();
        var tutorial = (TutorialCtrl)Scenes.Get(mgr, "tutorialCtrl");
        Console.WriteLine("Tutorial open: " + tutorial.GetComponentsInChildren<Button>(false).Length);
        // The tutorial's first button, counted with inactive ones, closes its flow and calls
        // RulePageByStageEnd; the two steps that follow let the game start.
        tutorial.GetComponentsInChildren<Button>(true)[0].onClick.Invoke();
        EngineHost.Step(2);
        Console.WriteLine("In game: " + mgr.InGame);

        // Lists every monster the stage spawns, in order: each wave's pop groups, each group's
        // sections, then each monster name in a section looked up in GlobalConfig.
        var monsters = new List<MonsterConfig>();
        foreach (WaveConfig wave in gdata.stageCfg.WaveCfgList) {
            foreach (string group in wave.PopGroups) {
                foreach (List<string> section in GlobalConfig.Instance.GetPopGroup(group).Sections) {
                    foreach (string name in section) {
                        monsters.Add(GlobalConfig.Instance.GetMonster(name));
                    }
                }
            }
        }
        WeaponMgr.Instance.hitWithCritical = 2;
        WeaponMgr.Instance.hitWithNoCritical = 3;
        bool critical = false;
        for (int i = 0; i < monsters.Count; i++) {
            MonsterConfig monster = monsters[i];
            // Only the first monster with a CriticalKillLimit above 0 is reported as critical. For
            // example, if monsters 0 and 2 both allow it, monster 0 is critical and monster 2 is
            // not.
            bool thisCritical = !critical && monster.CriticalKillLimit > 0;
            critical |= thisCritical;
            // Each kill goes straight to InGameMgr at the point (0, 2), as a dying monster's
            // report would.
            mgr.MonsterDead(monster, false, thisCritical, new Vector3(0, 2));
            Console.WriteLine("Killed " + monster.Name + (thisCritical ? " (critical)" : "") + ", streak " + mgr.slaughterInTurnCounter);
            // The last kill comes after the streak window, so it starts a new streak.
            EngineHost.StepSeconds(i == monsters.Count - 2 ? mgr.slaughterValidTime + 1 : 0.5f);
        }

        // The step after HurtGate lets the printed slider value and BGM clip name show the state
        // after the 30-point hit.
        mgr.HurtGate(30);
        EngineHost.Step();
        var gateHP = (Slider)Scenes.Get(mgr, "gateHPUI");
        AudioSource bgm = AudioMgr.Instance.GetComponent<AudioSource>();
        Console.WriteLine("Gate hit: HP " + gateHP.value + ", music " + bgm.clip.name);

        // This raises onPauseButtonClick, whose listener from BuildGame shows the pause page and
        // pauses. The page's OnEnable then fills its ammo rows and gives it Escape focus.
        mgr.OnPauseButtonClick();
        EngineHost.Step();
        Console.WriteLine("Paused: timeScale " + Time.timeScale + ", banner " + AdMgr.Instance.BannerShown);
        var pausePage = (GameObject)Scenes.Get(mgr, "pausePage");
        // The purchase result lands in the shop's private messageText, which is read back by
        // reflection.
        pausePage.GetComponentsInChildren<ShopAmmoItemUICtrl>(true)[0].OnBuyBtnClick();
        Console.WriteLine("Shop: " + ((Text)Scenes.Get(pausePage.GetComponentsInChildren<ShopCtrl>(true)[0], "messageText")).text);
        // Escape reaches the pause page's EscapeBehaviour, focused when the page was shown. Its
        // listener hides the page and resumes.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Console.WriteLine("Resumed: timeScale " + Time.timeScale + ", pause page open: " + pausePage.activeSelf);

        // The three seconds give the win sequence time to run before the summary's private texts
        // are read.
        mgr.SetWin();
        EngineHost.StepSeconds(3);
        var summary = (SummaryUICtrl)Scenes.Get(mgr, "summaryUICtrl");
        // Each printed label drops "Text" from the field name, so "criticalPerText" prints as
        // "criticalPer". Line breaks inside a text print as commas.
        foreach (string field in new[] { "titleText", "scoreText", "starText", "criticalText", "criticalPerText", "coinText", "bonusText", "achieveText" }) {
            Console.WriteLine("Result " + field.Replace("Text", "") + ": " + ((Text)Scenes.Get(summary, field)).text.Replace("\n", ", "));
        }
        Console.WriteLine("Coins " + gdata.GameCoin + ", tokens " + gdata.GameToken);
        // Prints the saved history of the first three normal stages, so the win's stored score and
        // stars and the locks of the stages after it can be compared.
        for (int i = 0; i < 3; i++) {
            StageHistory history = gdata.GetStageHistory(PlayMode.Normal, i);
            Console.WriteLine("Saved stage " + (i + 1) + ": score " + history.score + ", stars " + history.star + ", locked " + history.locked);
        }

        // The three steps give the scene change and the front page's Start time to run before the
        // scene name and rows are read.
        mgr.BackTitle();
        EngineHost.Step(3);
        Console.WriteLine("Scene: " + Application.loadedLevelName);
        foreach (ShopAmmoItemUICtrl row in UnityEngine.Object.FindObjectOfType<ShopCtrl>().GetComponentsInChildren<ShopAmmoItemUICtrl>(true)) {
            Text[] texts = row.GetComponentsInChildren<Text>(true);
            // The Text order follows the children built in Scenes.Shop: [0] the Now runner, [1]
            // Max, [2] Item, [3] Coin. The line therefore prints current and maximum ammo, then
            // the price.
            Console.WriteLine("Ammo " + row.Weapon + ": " + texts[0].text + texts[1].text + ", price " + texts[3].text + (gdata.IsWeaponUnlock(row.Weapon) ? "" : " to unlock"));
        }
        foreach (ShopCoinItemCtrl row in UnityEngine.Object.FindObjectOfType<ShopCtrl>().GetComponentsInChildren<ShopCoinItemCtrl>(true)) {
            Text[] texts = row.GetComponentsInChildren<Text>(true);
            // The Text order follows the coin rows built in BuildFrontPage: [0] coin amount, [1]
            // price, [2] bonus text. The bonus is printed only when it is not empty.
            Console.WriteLine("Coins " + texts[0].text + " for " + texts[1].text + (texts[2].text.Length > 0 ? ", bonus " + texts[2].text : ""));
        }
        foreach (StageSelectUICtrl stage in GameObject.Find("UI").GetComponentsInChildren<StageSelectUICtrl>(true)) {
            // A stage whose button can't be clicked prints as locked. Otherwise its three star
            // switches print as digits, so "110" means the first two stars are on.
            Console.WriteLine("Stage button " + stage.text.text + (stage.stageButton.interactable ? ": stars " + (stage.star1.IsOn ? 1 : 0)
                + (stage.star2.IsOn ? 1 : 0) + (stage.star3.IsOn ? 1 : 0) : ": locked"));
        }
    }
}
