using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameFlowTests : GameTest {
    /// <summary>
    /// Every helper reads the current InGameMgr.Instance, so after a scene reload they see the new
    /// manager, as SceneChanges checks with NotSame.
    /// </summary>
    static InGameMgr Mgr => InGameMgr.Instance;
    /// <summary>
    /// Fields are named by string, so renaming a manager field breaks these tests when they run,
    /// not when they compile.
    /// </summary>
    static T M<T>(string field) => Get<T>(Mgr, field);
    /// <summary>
    /// status is read as object and turned to text, so asserts compare names such as "InGame" or
    /// "GameOver".
    /// </summary>
    static string State => M<object>("status").ToString();
    static ObjectSwitchGroup Rules => M<ObjectSwitchGroup>("rulePage");
    static SummaryUICtrl Result => M<SummaryUICtrl>("summaryUICtrl");
    static string Summary(string field) => Get<Text>(Result, field).text;
    static string Shown(string runner) => M<IntegerRunner>(runner).GetComponent<Text>().text;
    /// <summary>
    /// Indexes the AudioSources by the AudioChannel value, so it relies on AudioMgr's sources being
    /// found in the order of that enum, inactive ones included.
    /// </summary>
    static AudioSource Channel(AudioChannel c) => AudioMgr.Instance.GetComponentsInChildren<AudioSource>(true)[(int)c];
    static MonsterConfig Mon(string name) => GlobalConfig.Instance.GetMonster(name);

    /// <summary>
    /// Reports a death straight to the manager; note that MonsterDead takes self-destruct before
    /// critical, the reverse of this helper's parameters.
    /// </summary>
    static void Kill(string name, bool critical = false, bool selfdestruct = false) {
        Mgr.MonsterDead(Mon(name), selfdestruct, critical, Vector3.zero);
    }

    /// <summary>
    /// Gate damage of 1000 ends the stage at once; the 1.5 s wait passes the end delay so the "Game
    /// Over" summary is up when callers read it.
    /// </summary>
    static void Lose(int stage = 0) {
        Play(PlayMode.Normal, stage).HurtGate(1000);
        EngineHost.StepSeconds(1.5f);
    }

    [Fact]
    public void Startup() {
        // Seeds a save with 120 coins before the first load, so the start-up read of
        // "GameSaveData" shows in Data.GameCoin and the coin display.
        PlayerPrefs.SetString("GameSaveData", "{\"coin\":120}");
        string log = Log(() => {
            // Loading the scene twice checks that the ad manager is set up only once: a single log
            // line and a single AdMgr(Clone) object afterwards.
            for (int i = 0; i < 2; i++) {
                EngineHost.LoadScene("game");
                EngineHost.Step();
            }
        });
        Assert.Single(log.Split('\n'), l => l.Contains("AdMgr: no ad network"));
        Assert.Single(Resources.FindObjectsOfTypeAll(typeof(AdMgr)), a => a.name == "AdMgr(Clone)");
        Assert.Equal("AdMgr(Clone)", AdMgr.Instance.name);
        Assert.NotNull(GlobalConfig.Instance.GetStage(PlayMode.Challenge, 0));
        Assert.Equal(120, Data.GameCoin);
        Assert.Equal("V 1.0.0", M<Text>("versionUI").text);
        Assert.Equal("120", Shown("coinUI"));
        Assert.Equal("1", M<Text>("normalStageText").text);
    }

    [Fact]
    public void StageStart() {
        // With the third argument false the first normal stage stops on the rule page, its first
        // member on, and play has not begun.
        InGameMgr mgr = Play(PlayMode.Normal, 0, false);
        Assert.True(Rules.gameObject.activeSelf && Rules.members[0].IsOn);
        // Escape closes the rules; stage 0 then shows tutorial "01", and the game starts only once
        // that tutorial's first button is clicked.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        GameObject tutorial = GameObject.Find("01");
        Assert.NotNull(tutorial);
        Assert.False(Rules.gameObject.activeSelf);
        Assert.False(mgr.InGame);
        Assert.Equal(0, Data.InGameDirectionCount);
        tutorial.GetComponentsInChildren<Button>(true)[0].onClick.Invoke();
        EngineHost.Step();
        Assert.True(mgr.InGame);

        // Stage 1 opens its own rule member "02"; the default Play call goes straight in, and
        // challenge mode skips rules and tutorial even with false.
        Play(PlayMode.Normal, 1, false);
        Assert.True(Rules.gameObject.activeSelf);
        Assert.Equal("02", Rules.members.Single(m => m.IsOn).name);
        Assert.False(Mgr.InGame);
        Assert.True(Play(PlayMode.Normal, 1).InGame);
        Assert.False(Rules.gameObject.activeSelf);
        Assert.True(Play(PlayMode.Challenge, 0, false).InGame);
        Assert.False(Rules.gameObject.activeSelf);
        Assert.Null(GameObject.Find("01"));
    }

    [Fact]
    public void KillsAndStreak() {
        InGameMgr mgr = Play();
        Data.DropCoinBonus = 0.5f;
        Kill("horse");
        EngineHost.StepSeconds(1);
        Kill("alpaca", true);
        // 10 + 20, critical 10, the retroactive 5 of the horse and the alpaca's own 5
        Assert.Equal(50, M<int>("finalScore"));
        SlaughterUICtrl popup = M<SlaughterUICtrl>("slaughterUI");
        Assert.True(Get<Animator>(popup, "titleAnim").gameObject.activeSelf);
        Assert.Equal("2", Get<IntegerRunner>(popup, "numberUI").GetComponent<Text>().text);
        // 2.5 s later is still inside the streak window, so this third kill makes the counter 3
        // and the streak extra 15, 5 per kill.
        EngineHost.StepSeconds(2.5f);
        Kill("horse");
        Assert.Equal(3, mgr.slaughterInTurnCounter);
        Assert.Equal(15, mgr.slaughterInTurnExtraScore);
        // Waiting just past slaughterValidTime ends the streak, so the next kill starts a new one
        // at 1.
        EngineHost.StepSeconds(mgr.slaughterValidTime + 0.1f);
        Kill("horse");
        Assert.Equal(1, mgr.slaughterInTurnCounter);
        // A self-destruct: five deaths in all, but monsterKillNum below is 4, so it is not counted
        // as a kill.
        Kill("rabbit", false, true);
        EngineHost.StepSeconds(1);
        Assert.Equal(75, M<int>("finalScore"));
        Assert.Equal("75", Shown("scoreUI"));
        Assert.Equal((36, 36), (Data.GameCoin, mgr.EarnGameCoin));
        Assert.Equal(65, M<int>("stageScoreBasic"));
        Assert.Equal((3, 1, 4), (M<int>("slaughterNum"), M<int>("criticalKillNum"), M<int>("monsterKillNum")));
    }

    [Fact]
    public void GateDamage() {
        InGameMgr mgr = Play();
        Slider hp = M<Slider>("gateHPUI");
        SpriteRenderer gate = M<SpriteRenderer>("gatePic");
        Animator warning = M<Animator>("gateHPAni");
        AudioSource bgm = Channel(AudioChannel.BGM);
        Assert.Equal(("gate100", "bgm_gate100"), (gate.sprite.name, bgm.clip.name));
        // The ratios show a gate of 100 HP: 50 damage leaves 0.5 and sprite gate50, 25 more leaves
        // 0.25 and already gate20 with warning level 2.
        mgr.HurtGate(50);
        Assert.Equal((0.5f, "gate50", "bgm_gate50", 1), (hp.value, gate.sprite.name, bgm.clip.name, warning.GetInteger("hpnormal")));
        mgr.HurtGate(25);
        Assert.Equal((0.25f, "gate20", "bgm_gate20", 2), (hp.value, gate.sprite.name, bgm.clip.name, warning.GetInteger("hpnormal")));
        // A cure of 500 is capped at full HP and puts sprite, music and warning back to their
        // full-health values.
        mgr.CureGate(500);
        Assert.Equal((1f, "gate100", "bgm_gate100", 1), (hp.value, gate.sprite.name, bgm.clip.name, warning.GetInteger("hpnormal")));
        mgr.HurtGate(90);
        Assert.Equal(("gate20", "bgm_gate20"), (gate.sprite.name, bgm.clip.name));
        // Damage past zero stops at 0 HP and a 0 slider rather than going negative.
        mgr.HurtGate(90);
        Assert.Equal((0f, 0), (hp.value, M<int>("gateNowHP")));
        // The game ends on the next step, but the result page waits for gameEndDelayTime, checked
        // 0.1 s before and after it.
        EngineHost.Step();
        Assert.False(mgr.InGame);
        EngineHost.StepSeconds(mgr.gameEndDelayTime - 0.1f);
        Assert.False(Result.gameObject.activeSelf);
        EngineHost.StepSeconds(0.2f);
        Assert.Equal("GameOver", State);
        Assert.Equal("Game Over", Summary("titleText"));
    }

    [Fact]
    public void NormalResult() {
        InGameMgr mgr = Play();
        // Stage 0 gets a stored best of 1 star beforehand, so a 2-star win shows "2 (+1)".
        Data.SetStageHistory(PlayMode.Normal, 0, 1, 1, false);
        // 2 critical hits out of 5 gives the 40% asserted below; "1/1" is the one critical kill
        // out of one kill, the self-destruct not counting.
        WeaponMgr.Instance.hitWithCritical = 2;
        WeaponMgr.Instance.hitWithNoCritical = 3;
        Kill("alpaca", true);
        Kill("rabbit", false, true);
        mgr.SetWin();
        EngineHost.StepSeconds(1.5f);
        // basic 35, extra 10: stars at 17, 28 and 35 + 2
        StarProgressBarCtrl bar = Get<StarProgressBarCtrl>(Result, "starBar");
        Assert.Equal((17 / 37f, 28 / 37f), (Get<float>(bar, "star1ratio"), Get<float>(bar, "star2ratio")));
        string[] texts = { "titleText", "scoreText", "starText", "criticalText", "criticalPerText", "coinText", "bonusText", "achieveText" };
        // 10 coins * (1 + 0.2 + 0.5 * 40%) = 14, up to 20
        Assert.Equal(new[] { "You Win!", "30", "2 (+1)", "1/1", "40%", "20", "140%", "Veteran Lv.1" }, texts.Select(Summary));
        Assert.Equal((80, 1, 1), (Data.GameCoin, Data.GameToken, Data.GetHistoryRecord(HistoryRecordType.StarCount)));
        // Winning reveals the next-stage mark and unlocks normal stage 1.
        Assert.True(Get<GameObject>(Result, "nextStageMark").activeSelf);
        Assert.False(Data.GetStageHistory(PlayMode.Normal, 1).locked);
        // Reloading Data shows the new best of 30 points and 2 stars was saved, not only held in
        // memory.
        Data.Load();
        Assert.Equal((30, 2), (Data.GetStageHistory(PlayMode.Normal, 0).score, Data.GetStageHistory(PlayMode.Normal, 0).star));

        // A later loss on the same stage keeps the saved best and adds no coins or tokens.
        Lose();
        Assert.Equal("Game Over", Summary("titleText"));
        Assert.Equal((30, 2), (Data.GetStageHistory(PlayMode.Normal, 0).score, Data.GetStageHistory(PlayMode.Normal, 0).star));
        Assert.Equal((80, 1), (Data.GameCoin, Data.GameToken));
    }

    [Fact]
    public void ChallengeResult() {
        InGameMgr mgr = Play(PlayMode.Challenge);
        Assert.Equal("1", M<Text>("playerWaveUI").text);
        Kill("e_ironbearbig");
        // Two wave clears move the display from "1" to "3".
        mgr.PlayerWaveClear();
        mgr.PlayerWaveClear();
        Assert.Equal("3", M<Text>("playerWaveUI").text);
        // Setting the monster wave to 9 does not change the record: ChallengeWaveBest becomes 2,
        // the waves the player cleared.
        mgr.monsterMgr.NowWave = 9;
        mgr.HurtGate(1000);
        EngineHost.StepSeconds(1.5f);
        Assert.Equal(2, Data.GetHistoryRecord(HistoryRecordType.ChallengeWaveBest));
        // 30 coins * BonusCoinCfg[3] 0.5 = 15, up to 20
        Assert.Equal(("2", "20", "50%", "50"), (Summary("waveText"), Summary("coinText"), Summary("bonusText"), Summary("scoreText")));
        // 50 coins are the 30 earned plus the bonus of 20, and 50 is also stored as the challenge
        // stage score.
        Assert.Equal(50, Data.GameCoin);
        Assert.Equal(50, Data.GetStageHistory(PlayMode.Challenge, 0).score);
    }

    [Fact]
    public void StoryEndComic() {
        // Winning normal stage 2 shows the ending comic instead of the result page.
        Play(PlayMode.Normal, 2).SetWin();
        EngineHost.StepSeconds(1.5f);
        GameObject comic = M<GameObject>("comicObj");
        Assert.True(comic.activeSelf);
        Assert.False(Result.gameObject.activeSelf);
        AudioSource bgm = Channel(AudioChannel.BGM);
        // After "fadeout" and 1 s the background music is at half volume.
        Mgr.ComicMusicHandler("fadeout");
        EngineHost.StepSeconds(1);
        Assert.Equal(0.5f, bgm.volume, 2);
        // "comic01" then plays once, not looped, back at full volume 1.5 s later; "latch" plays
        // its clip on the Sound channel instead.
        Mgr.ComicMusicHandler("comic01");
        EngineHost.StepSeconds(1.5f);
        Assert.Equal(("comic01", false, true, 1f), (bgm.clip.name, bgm.loop, bgm.isPlaying, bgm.volume));
        Mgr.ComicMusicHandler("latch");
        Assert.Equal("comiclatch", Channel(AudioChannel.Sound).clip.name);
        // Ending the comic hides it and brings up the win summary.
        Mgr.ComicEnd();
        Assert.False(comic.activeSelf);
        Assert.Equal("You Win!", Summary("titleText"));

        // Losing stage 2 shows no comic, only "Game Over".
        Lose(2);
        Assert.False(M<GameObject>("comicObj").activeSelf);
        Assert.Equal("Game Over", Summary("titleText"));
    }

    [Fact]
    public void Achievements() {
        InitialProxy.Instance.Initial();
        Data.SetHistoryRecord(HistoryRecordType.CoinSpend, 999);
        Data.SetHistoryRecord(HistoryRecordType.IAPCount, 1);
        Data.SetHistoryRecord(HistoryRecordType.MonsterKillCount, 1000);
        Data.SetHistoryRecord(HistoryRecordType.CriticalKillCount, 50);
        Data.SetHistoryRecord(HistoryRecordType.UpgradeCount, 10);
        Data.SetHistoryRecord(HistoryRecordType.WeaponUnlockCount, 99);
        // Levels set here are starting points: Terminator and Rise Up go from 1 to 2 at game end,
        // Shootthemup stays at 2 and BigSpender stays at 0.
        Data.SetAchieveLv(AchievementType.Terminator, 1);
        Data.SetAchieveLv(AchievementType.RiseUp, 1);
        Data.SetAchieveLv(AchievementType.Shootthemup, 2);
        // Achievements are judged when the stage ends, so a loss is enough to award them.
        Lose();
        Assert.Equal("Thank You Lv.1\nRise Up Lv.2\nTerminator Lv.2\nKilling Machine Lv.1", Summary("achieveText"));
        // 500 + 50 coins, Thank You's token, Terminator's drop bonus, Rise Up's discount
        Assert.Equal((550, 1, 0.05f, 0.05f), (Data.GameCoin, Data.GameToken, Data.DropCoinBonus, Data.AmmoDiscountBonus));
        Assert.Equal((0, 1, 2), (Data.GetAchieveLv(AchievementType.BigSpender), Data.GetAchieveLv(AchievementType.KillingMachine),
            Data.GetAchieveLv(AchievementType.Shootthemup)));
    }

    [Fact]
    public void KillAfterRetry() {
        // After retry and three steps the scene is reloaded; a kill must still reach the new
        // scene's coin display.
        Play().RetryGame();
        EngineHost.Step(3);
        Kill("horse");
        EngineHost.StepSeconds(1);
        Assert.Equal("5", Shown("coinUI"));
    }

    [Fact]
    public void PauseResume() {
        InGameMgr mgr = Play();
        GameObject page = M<GameObject>("pausePage");
        Button resume = page.GetComponentsInChildren<Button>(true).Single(b => b.name == "Resume");
        // Pausing the application opens the pause page, shows the banner ad, stops time and has
        // the store's three packs loaded.
        EngineHost.SendApplicationPause(true);
        Assert.True(page.activeSelf && AdMgr.Instance.BannerShown);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(new[] { "coin_small", "coin_medium", "coin_large" }, IABManager.Instance.marketItems.Select(i => i.ProductId));
        Data.GameCoin = 40;
        // With 40 coins the first ammo row buys 12 pistol bullets.
        page.GetComponentsInChildren<ShopAmmoItemUICtrl>(true)[0].OnBuyBtnClick();
        Assert.Equal(12, WeaponMgr.Instance.allWeapons["pistol"].remainBullet);
        // Escape on the pause page resumes: page and banner hidden, time scale back to 1; a second
        // Escape pauses again.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.False(page.activeSelf || AdMgr.Instance.BannerShown);
        Assert.Equal(1, Time.timeScale);

        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.True(page.activeSelf);
        Assert.Equal(0, Time.timeScale);
        resume.onClick.Invoke();

        // After the game is lost, an application pause opens no page and keeps time running, but
        // still saves: the 33 bullets set just before are in the stored JSON.
        mgr.HurtGate(1000);
        EngineHost.Step();
        WeaponMgr.Instance.allWeapons["pistol"].remainBullet = 33;
        EngineHost.SendApplicationPause(true);
        Assert.False(page.activeSelf);
        Assert.Equal(1, Time.timeScale);
        GameSaveData saved = JsonUtility.FromJson<GameSaveData>(PlayerPrefs.GetString("GameSaveData"));
        Assert.Equal(33, saved.bullets.Find(b => b.name == "pistol").remain);
    }

    [Fact]
    public void SceneChanges() {
        // Each of the three loads below raises interstitialCount by one, from retry to next stage
        // to title.
        InGameMgr first = Play();
        first.RetryGame();
        EngineHost.Step(3);
        Assert.NotSame(first, Mgr);
        Assert.Equal(("game", 1, "1"), (Application.loadedLevelName, Data.interstitialCount, M<Text>("normalStageText").text));
        Mgr.NextGame();
        EngineHost.Step(3);
        Assert.Equal((2, 1, "2"), (Data.interstitialCount, Data.nowStageNumber, M<Text>("normalStageText").text));
        Mgr.OnPauseButtonClick();
        // Going back to the title from a paused game leaves the time scale at 1 again.
        Mgr.BackTitle();
        EngineHost.Step(3);
        Assert.Equal(("frontpage", 3, 1f), (Application.loadedLevelName, Data.interstitialCount, Time.timeScale));
    }

    [Fact]
    public void WeaponUnlockPage() {
        InGameMgr mgr = Play();
        // 1200 coins less the 200 left after unlocking the shotgun.
        Data.GameCoin = 1200;
        int starts = 0;
        // Counts game starts to show that closing the rules below returns to the pause page
        // instead of starting play.
        mgr.onGameStart.AddListener(() => starts++);
        mgr.OnPauseButtonClick();
        GameObject page = M<GameObject>("pausePage");
        page.GetComponentsInChildren<ShopAmmoItemUICtrl>(true).Single(r => r.Weapon == "shotgun").OnBuyUnlockBtnClick();
        Assert.True(Data.IsWeaponUnlock("shotgun"));
        Assert.Equal(200, Data.GameCoin);
        // The unlock raises ruleDelayBlock; the shotgun's rule page shows only between 0.9 s and
        // 1.1 s after Escape, then the block drops.
        Assert.True(M<GameObject>("ruleDelayBlock").activeSelf);
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.StepSeconds(0.9f);
        Assert.True(page.activeSelf);
        Assert.False(Rules.gameObject.activeSelf);
        EngineHost.StepSeconds(0.2f);
        Assert.False(M<GameObject>("ruleDelayBlock").activeSelf);
        Assert.True(Rules.gameObject.activeSelf);
        Assert.Equal("shotgun", Rules.members.Single(m => m.IsOn).name);
        // Escape on those rules goes back to the still-open pause page, with the state "InGame"
        // and no game start fired.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.False(Rules.gameObject.activeSelf);
        Assert.True(page.activeSelf);
        Assert.Equal(("InGame", 0), (State, starts));
    }

    [Fact]
    public void WebViewAndUrl() {
        InGameMgr mgr = Play();
        GameObject view = M<GameObject>("uniWebViewObj"), close = M<GameObject>("webViewCloseBtn");
        Assert.False(close.activeInHierarchy);
        // At a screen height of 960 the view's top inset is 60.
        EngineHost.ScreenHeight = 960;
        // Opening the view hides the banner; the view and its close button appear one step later.
        mgr.OpenWebView("https://example.com/help");
        Assert.False(AdMgr.Instance.BannerShown);
        EngineHost.Step();
        UniWebView web = view.GetComponent<UniWebView>();
        Assert.True(web.Shown && close.activeInHierarchy);
        Assert.Equal(60, web.insets.top);
        // Closing hides both objects and removes the UniWebView component.
        close.GetComponent<Button>().onClick.Invoke();
        Assert.False(view.activeSelf || close.activeInHierarchy);
        Assert.Null(view.GetComponent<UniWebView>());

        // A bad address fails on the next step with a warning, hides the view, removes its
        // component and shows the banner again.
        mgr.OpenWebView("not an address");
        Assert.True(view.activeSelf);
        Assert.False(AdMgr.Instance.BannerShown);
        Assert.Contains("Warning: Something wrong in webview loading", Log(() => EngineHost.Step()));
        Assert.False(view.activeSelf);
        Assert.True(AdMgr.Instance.BannerShown);
        Assert.Null(view.GetComponent<UniWebView>());
        Assert.Contains("OpenURL: https://example.com/", Log(() => mgr.OpenURL("https://example.com/")));
    }

    [Fact]
    public void DebugKeys() {
        InGameMgr mgr = Play();
        // Test objects stay hidden until IdentificationSetting.IsTest is set and a new stage is
        // played.
        Assert.False(M<List<GameObject>>("testObjects")[0].activeSelf);
        mgr.DebugKeyAddCoin(100);
        mgr.DebugKeyAddToken(2);
        mgr.DebugKeyUnlockAll();
        Assert.Equal((100, "100", 2), (Data.GameCoin, Shown("coinUI"), Data.GameToken));
        Assert.False(Data.GetStageHistory(PlayMode.Normal, 2).locked);
        // Outside challenge mode the bonus table is not computed, only the message is logged.
        Assert.Contains("Not in Suvival Mode. ignore.", Log(mgr.DebugKeyCalcZombieBonus));

        // Each row's total is earnMax plus coinBonus: 25 + 10 = 35, 58 + 20 = 78, 118 + 40 = 158,
        // 171 + 90 = 261.
        ScriptableSingleton<IdentificationSetting>.Instance.IsTest = true;
        mgr = Play(PlayMode.Challenge);
        Assert.True(M<List<GameObject>>("testObjects")[0].activeSelf);
        // earnMax is the running total of the waves' monster coins; the bonus is CeilToTen of it times BonusCoinCfg
        Assert.Contains("wave,earnMax,coinBonus,total,,this wave mobs\n1,25,10,35,,horse:5\n2,58,20,78,,horse:2,bear:1,rabbit:1\n"
            + "3,118,40,158,,horsebig:2,alpaca:2\n4,171,90,261,,e_ironbearbig:1,bear:1,rabbit:1", Log(mgr.DebugKeyCalcZombieBonus));
    }
}
