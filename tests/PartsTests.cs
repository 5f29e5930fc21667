/*
 * Tests that drive the game's scenes through EngineHost and check audio, language switching,
 * object pools, config tables, shop purchases and progress widgets. Most tests start from the
 * inherited Play helper or from Front, then read private fields by name through the inherited Get
 * helper. Several values are often packed into one tuple so a single Assert.Equal checks them
 * together. Calling Data.Load or EngineHost.Reset before asserting rereads saved state, which
 * separates values that were persisted from values held only in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Soomla.Store;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class PartsTests : GameTest {
    /// <summary>
    /// Loads the front-page scene and steps one frame before searching, so the scene's objects are
    /// live when FindObjectOfType runs. It returns the first ShopCtrl found, or null if the scene
    /// has none.
    /// </summary>
    static ShopCtrl Front() {
        EngineHost.LoadScene("frontpage");
        EngineHost.Step();
        return UnityEngine.Object.FindObjectOfType<ShopCtrl>();
    }

    /// <summary>
    /// GameObject.Find only sees active objects, so an inactive or missing name makes the
    /// GetComponent call throw rather than return null.
    /// </summary>
    static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    /// <summary>
    /// Reads the text of the shop's private messageText field, where purchase results are reported.
    /// </summary>
    static string Msg(ShopCtrl shop) => Get<Text>(shop, "messageText").text;

    /// <summary>
    /// Returns the text shown by the row's IntegerRunner. This can trail the underlying count while
    /// the runner animates, which is why tests step frames before comparing it.
    /// </summary>
    static string Shown(ShopAmmoItemUICtrl row) => Get<IntegerRunner>(row, "nowNumberUI").GetComponent<Text>().text;

    /// <summary>
    /// The true argument includes inactive children, and the first LangImageCtrl under "UI" is
    /// taken, so the result depends on child order.
    /// </summary>
    static Sprite LogoSprite() => GameObject.Find("UI").GetComponentsInChildren<LangImageCtrl>(true)[0].GetComponent<Image>().sprite;

    [Fact]
    public void SoundAndMusic() {
        InGameMgr mgr = Play();
        Toggle sound = Get<Toggle>(mgr, "soundSwitch"), music = Get<Toggle>(mgr, "musicSwitch");
        AudioSource[] src = Get<AudioSource[]>(AudioMgr.Instance, "sources");
        Assert.Equal(("bgm_gate100", true), (src[0].clip.name, src[0].isPlaying));

        music.isOn = false;
        Assert.Equal((0, false, "click"), (PlayerPrefs.GetInt("MusicSwitch", 1), src[0].isPlaying, src[1].clip.name));
        mgr.HurtGate(30);
        Assert.False(src[0].isPlaying);

        // Stopping the click first means the isPlaying check below reflects the sound switch
        // alone.
        src[1].Stop();
        sound.isOn = false;
        Assert.Equal((0, true, false), (PlayerPrefs.GetInt("SoundSwitch", 1), src[1].mute, src[1].isPlaying));

        music.isOn = true;
        Assert.Equal((true, "bgm_gate50", true), (GamePrefs.MusicSwitch, src[0].clip.name, src[0].isPlaying));
    }

    [Fact]
    public void LanguageSwitch() {
        InGameMgr mgr = Play();
        ObjectSwitchGroup menu = Get<ObjectSwitchGroup>(mgr, "langMenu");
        GameObject bahamut = Get<GameObject>(mgr, "bahamutBtn");
        Text label = Find<Text>("StageLabel");
        Assert.Equal("Stage", label.text);

        mgr.OnClickSwitchLang(menu.members[2]);
        Assert.Equal(("ステージ", "font_Japanese", "font_Japanese", "logo_jap", true, false, false), (label.text,
            label.font.name, Get<Text>(mgr, "versionUI").font.name, LogoSprite().name, menu.members[2].IsOn, menu.members[0].IsOn, bahamut.activeSelf));

        mgr.OnClickSwitchLang(menu.members[1]);
        Assert.Equal("關卡", label.text);
        Assert.True(bahamut.activeSelf);
        Data.Load();
        Assert.Equal(SystemLanguage.Chinese, Data.Lang);
    }

    [Fact]
    public void AutoBuySwitch() {
        InGameMgr mgr = Play();
        ObjectSwitchGroup menu = Get<ObjectSwitchGroup>(mgr, "autoBuyAmmoMenu");
        Assert.True(menu.members[1].IsOn);
        mgr.OnClickSwitchAutoBuyAmmo(menu.members[0]);
        Data.Load();
        Assert.True(menu.members[0].IsOn && !menu.members[1].IsOn && Data.AutoBuyAmmo);
        mgr.OnClickSwitchAutoBuyAmmo(menu.members[1]);
        Data.Load();
        Assert.False(Data.AutoBuyAmmo);
    }

    /// <summary>
    /// Shared pool check. Ending an object must deactivate it. The next get must return that same
    /// instance active again. Its end event must hold exactly one entry in its calls list, so reuse
    /// does not stack a new listener each time. A second end-and-get must still return the first
    /// instance.
    /// </summary>
    static T Reuse<T>(InGameMgr mgr, Func<T> get, Action<T> end, Func<T, UnityEventBase> evt) where T : Component {
        T first = get();
        end(first);
        Assert.False(first.gameObject.activeSelf);
        T again = get();
        Assert.Same(first, again);
        Assert.True(again.gameObject.activeSelf);
        Assert.Single(Get<IList>(evt(again), "calls"));
        end(again);
        Assert.Same(first, get());
        return first;
    }

    [Fact]
    public void Pools() {
        InGameMgr mgr = Play();
        // The sorting order is raised to 3 before ending, and the assert below expects 0
        // afterwards, so a recycled Spurting must have its sortingOrder reset.
        Spurting spurting = Reuse(mgr, mgr.GetSpurtingFromPool, s => {
            s.sprite.sortingOrder = 3;
            s.OnSpurtingEnd();
        }, s => s.onEndEvent);
        Assert.Equal(0, spurting.sprite.sortingOrder);
        Reuse(mgr, mgr.GetCriticalKillFromPool, c => c.OnAnimEnd(), c => c.onEndEvent);
        Reuse(mgr, mgr.GetCriticalFromPool, c => c.OnAnimEnd("critical"), c => c.onAnimEnd);
        Reuse(mgr, mgr.GetLaserFromPool, l => l.OnAttackEnd(), l => l.onBehEnd);
        Reuse(mgr, mgr.GetBulletFlyFromPool, b => b.OnFlyEnd(), b => b.onBehEnd);
        // Monsters return to their pool through DiscardMonster with an instance ID, not an end
        // event. A get made while the pooled one is still active must create a different object.
        MonsterCtrl monster = mgr.GetMonsterFromPool();
        mgr.DiscardMonster(monster.gameObject.GetInstanceID());
        Assert.False(monster.gameObject.activeSelf);
        Assert.Same(monster, mgr.GetMonsterFromPool());
        Assert.NotSame(monster, mgr.GetMonsterFromPool());
    }

    [Fact]
    public void Localisation() {
        EngineHost.SystemLanguage = SystemLanguage.ChineseTraditional;
        Front();
        Text title = Find<Text>("ShopTitle");
        title.GetComponent<LangTextCtrl>().fontSize = new LangTextFontSizeData { engFontSize = 20, chtFontSize = 25, japFontSize = 30 };
        Assert.Equal((SystemLanguage.Chinese, "商店", "font_Chinese", "logo_cht", "logo_cht"),
            (Data.Lang, title.text, title.font.name, LogoSprite().name, Find<SpriteRenderer>("Sign").sprite.name));

        LangMgr lang = LangMgr.Instance;
        lang.LoadLangAssetAndUpdate(SystemLanguage.Japanese);
        Assert.Equal(30, title.fontSize);
        EngineHost.SystemLanguage = SystemLanguage.ChineseSimplified;
        lang.LoadLangAssetAndUpdate(SystemLanguage.Unknown);
        Assert.Equal((SystemLanguage.Chinese, 25), (Data.Lang, title.fontSize));

        lang.LoadLangAssetAndUpdate(SystemLanguage.French);
        Assert.Equal((SystemLanguage.French, "Shop", "font_English", 20, "logo_eng"), (Data.Lang, title.text, title.font.name, title.fontSize, LogoSprite().name));

        EngineHost.SystemLanguage = SystemLanguage.Japanese;
        ScriptableSingleton<IdentificationSetting>.Instance.ChineseOnly = true;
        lang.LoadLangAssetAndUpdate(SystemLanguage.Unknown);
        Assert.Equal("商店", title.text);
    }

    [Fact]
    public void CoinStore() {
        ShopCtrl shop = Front();
        IABManager iab = IABManager.Instance;
        Assert.True(iab.StoreInitial);
        iab.RefreshMarketItems();
        Assert.Equal(new[] { "coin_small", "coin_medium", "coin_large" }, iab.marketItems.ConvertAll(m => m.ProductId));
        StoreEvents.OnMarketItemsRefreshFinished(new List<MarketItem> { new MarketItem("b", 4.99), new MarketItem("c", 9.99), new MarketItem("a", 0.99) });
        Assert.Equal(new[] { "a", "b", "c" }, iab.marketItems.ConvertAll(m => m.ProductId));
        iab.RefreshMarketItems();

        var messages = new List<string>();
        iab.OnIABMessage += messages.Add;
        iab.Buy("coin_medium", "");
        Assert.Equal(new[] { "msg_purchaseStart", "msg_purchaseCancel" }, messages);
        Assert.Equal((0, "Purchase cancelled.", Color.red), (Data.GameCoin, Msg(shop), Get<Text>(shop, "messageText").color));

        // A completed purchase event must log an analytics line and post the purchased message.
        // Data.Load then shows 5500 coins and an IAPCount of 1 were saved.
        string log = Log(() => StoreEvents.OnMarketPurchase(iab.GetItem("coin_medium"), "", new Dictionary<string, string>()));
        Assert.Contains("GA business USD 4 coin coin_medium frontpage", log);
        Assert.Equal(("msg_purchased", "Purchase complete!"), (messages[2], Msg(shop)));
        Data.Load();
        Assert.Equal((5500, 1), (Data.GameCoin, Data.GetHistoryRecord(HistoryRecordType.IAPCount)));
    }

    [Fact]
    public void ImpactPush() {
        InGameMgr mgr = Play();
        MonsterCtrl near = mgr.GetMonsterFromPool(), far = mgr.GetMonsterFromPool(), other = mgr.GetMonsterFromPool();
        near.transform.position = new Vector3(-1.5f, -1.5f);
        far.transform.position = new Vector3(3, 0);
        other.transform.position = new Vector3(0.5f, -0.5f);
        other.gameObject.layer = 0;
        new GameObject("Impact").AddComponent<ImpactToHere>().Initial(1 << Scenes.MonsterLayer, 1, 2, 5);
        EngineHost.StepSeconds(1.2f);
        Vector3 p = near.transform.position;
        Assert.True(p.x >= 0 && p.x <= 1 && p.y >= 0 && p.y <= 1, p.ToString());
        Assert.Equal(new Vector3(3, 0), far.transform.position);
        Assert.Equal(new Vector3(0.5f, -0.5f), other.transform.position);
    }

    [Fact]
    public void MonsterTable() {
        Assert.True(GlobalConfig.Instance.Initial());
        var all = GlobalConfig.Instance.GetAllMonster();
        Assert.Equal(new[] { "horse", "alpaca", "horsebig", "bear", "rabbit", "e_ironbearbig" }, all.Keys);
        MonsterConfig bear = all["bear"], alpaca = all["alpaca"];
        Assert.Equal((2, 6f, 0.8f, "throw", 1.5f), (bear.RemoteBulletHP, bear.RemoteAttackDMax, bear.RemoteAttackProb, bear.RemoteAttackAnim, all["rabbit"].SelfDestructRange));
        WeakPointConfig weak = alpaca.WeakPoints[1];
        Assert.Equal((true, false, 2), (alpaca.ShowWeakUI, all["horse"].ShowWeakUI, alpaca.WeakPoints.Count));
        Assert.Equal((0.2f, 0.8f, 0.25f), (weak.relatedPos.x, weak.relatedPos.y, weak.radius));

        string[] header;
        GlobalConfig.ReadTable("Configs/monster", out header);
        var row = new Dictionary<string, string>();
        foreach (string column in header) {
            row[column] = "";
        }
        var cfg = new MonsterConfig();
        Assert.False(cfg.SetConfig(row));
        row["name"] = "x";
        row["remoteBulletHP"] = "5";
        row["selfDestructFuse"] = "4";
        row["showWeakUI"] = "2";
        Assert.True(cfg.SetConfig(row));
        Assert.Equal((1, 1f, 1, 1f, 10, 10, 10, 1f, 100), (cfg.HP, cfg.Speed, cfg.Attack, cfg.AttackPeriod, cfg.Score,
            cfg.ScoreCriticalExtra, cfg.ScoreMassExtra, cfg.CriticalKillLimit, cfg.Coin));
        Assert.Equal((0f, 0f, 0f, "blood", ""), (cfg.Scale, cfg.ImpactRatio, cfg.StayHurtTime, cfg.SpurtingAnim, cfg.HurtSound));
        Assert.Equal((0, 1f, false), (cfg.RemoteBulletHP, cfg.SelfDestructFuse, cfg.ShowWeakUI));
        // Once the damage columns are filled, the earlier values 5 and 4 take effect. In
        // weakPoints, entries are split on ';' and fields on '_'. "1_2_3_4_5" gives position (1,
        // 2) and maxTime 5. "1__2" has an empty field, so it is dropped with a warning, leaving
        // Count 1.
        row["remoteAttackDamage"] = "1";
        row["selfDestructDamage"] = "1";
        row["showWeakUI"] = "1";
        row["weakPoints"] = "1_2_3_4_5;1__2";
        string log = Log(() => Assert.True(cfg.SetConfig(row)));
        Assert.Equal((5, 4f, true, 1), (cfg.RemoteBulletHP, cfg.SelfDestructFuse, cfg.ShowWeakUI, cfg.WeakPoints.Count));
        Assert.Equal((1f, 2f, 5f), (cfg.WeakPoints[0].relatedPos.x, cfg.WeakPoints[0].relatedPos.y, cfg.WeakPoints[0].maxTime));
        Assert.Contains("Warning: weak point load error", log);

        // The files are changed on disk, so the finally block restores both tables and resets,
        // leaving the real configs for later tests.
        string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Configs");
        string pop = Path.Combine(dir, "popgroup.csv"), monster = Path.Combine(dir, "monster.csv");
        string text = File.ReadAllText(monster);
        // A missing popgroup table and a renamed monster header column must each make Initial
        // return false with their own warning. A reset before each attempt forces the tables to be
        // read again.
        try {
            File.Move(pop, pop + ".bak");
            EngineHost.Reset();
            log = Log(() => Assert.False(GlobalConfig.Instance.Initial()));
            Assert.Contains("Warning: Table not found: Configs/popgroup", log);
            File.Move(pop + ".bak", pop);
            File.WriteAllText(monster, text.Replace(",specialSpawnPoint", ",spawn"));
            EngineHost.Reset();
            log = Log(() => Assert.False(GlobalConfig.Instance.Initial()));
            Assert.Contains("Warning: Table header check failed: monster", log);
        } finally {
            if (File.Exists(pop + ".bak")) {
                File.Move(pop + ".bak", pop);
            }
            File.WriteAllText(monster, text);
            EngineHost.Reset();
        }
    }

    [Fact]
    public void ThresholdSprite() {
        // GetSprite on empty data returns null. The entries are added out of order as 50, 10, 100,
        // and Initial sorts them. In ascending mode: 7 gets s10, since values below the lowest
        // threshold take the first sprite. 10 gets s10. 11 gets s50, the next threshold up. 500
        // gets s100, the last one.
        var data = new IntegerSpriteData();
        Assert.Null(data.GetSprite(5));
        var sprites = new List<IntegerSprite>();
        foreach (int n in new[] { 50, 10, 100 }) {
            sprites.Add(new IntegerSprite { integer = n, sprite = new Sprite { name = "s" + n } });
        }
        Scenes.Set(data, "spriteList", sprites);
        data.Initial();
        Assert.Equal(new[] { "s10", "s10", "s50", "s100", "s100" }, Array.ConvertAll(new[] { 7, 10, 11, 100, 500 }, n => data.GetSprite(n).name));
        // Descending mode re-sorts the same list in place to 100, 50, 10, and 500 then maps to
        // s10.
        data.ascending = false;
        data.Initial();
        Assert.Equal(new[] { 100, 50, 10 }, sprites.ConvertAll(s => s.integer));
        Assert.Equal("s10", data.GetSprite(500).name);
    }

    [Fact]
    public void AmmoRowBuy() {
        ShopCtrl shop = Front();
        ShopAmmoItemUICtrl pistol = Find<ShopAmmoItemUICtrl>("pistol");
        Assert.Equal("12", Shown(pistol));
        Data.GameCoin = 150;
        pistol.OnBuyBtnClick();
        Assert.Equal("Ammo purchased!", Msg(shop));
        EngineHost.Step(40);
        Assert.Equal("24", Shown(pistol));

        EngineHost.Reset();
        Front();
        Assert.Equal((12, 110, 40), (FrontPage.Instance.allWeapons["pistol"].remainBullet, Data.GameCoin, Data.GetHistoryRecord(HistoryRecordType.CoinSpend)));
        Assert.Equal("24", Shown(Find<ShopAmmoItemUICtrl>("pistol")));
    }

    [Fact]
    public void AmmoRowRefusalsAndUnlock() {
        // With no coins, both the ammo buy and the nuke unlock are refused with no change. At 108
        // bullets, one buy of 12 reaches 120. The next buy is refused as over capacity, and coins
        // stay at 2300 - 40 = 2260.
        ShopCtrl shop = Front();
        Dictionary<string, WeaponData> w = FrontPage.Instance.allWeapons;
        ShopAmmoItemUICtrl pistol = Find<ShopAmmoItemUICtrl>("pistol"), grenade = Find<ShopAmmoItemUICtrl>("grenade");
        pistol.OnBuyBtnClick();
        Assert.Equal(("Not enough coins!", 0, 0), (Msg(shop), w["pistol"].remainBullet, Data.GetHistoryRecord(HistoryRecordType.CoinSpend)));

        Find<ShopAmmoItemUICtrl>("nuke").OnBuyUnlockBtnClick();
        Assert.Equal(("Not enough coins!", false), (Msg(shop), Data.IsWeaponUnlock("nuke")));

        Data.GameCoin = 2300;
        w["pistol"].remainBullet = 108;
        pistol.OnBuyBtnClick();
        Assert.Equal(120, w["pistol"].remainBullet);
        pistol.OnBuyBtnClick();
        Assert.Equal(("Cannot carry more!", 120, 2260), (Msg(shop), w["pistol"].remainBullet, Data.GameCoin));

        // Before unlock the row's price shows the unlock cost, 1000, and afterwards the ammo
        // price, 40. The second unlock click spends nothing: 2260 - 1000 = 1260 coins, CoinSpend
        // is 40 + 1000 = 1040, and WeaponUnlockCount is 1.
        Assert.Equal("1000", Get<Text>(grenade, "coinNumberUI").text);
        grenade.OnBuyUnlockBtnClick();
        Assert.Equal(("Weapon unlocked!", true, true, "40"), (Msg(shop), w["grenade"].unlock, Data.IsWeaponUnlock("grenade"), Get<Text>(grenade, "coinNumberUI").text));
        grenade.OnBuyUnlockBtnClick();
        Assert.Equal((1260, 1040, 1), (Data.GameCoin, Data.GetHistoryRecord(HistoryRecordType.CoinSpend),
            Data.GetHistoryRecord(HistoryRecordType.WeaponUnlockCount)));

        // With 5 loaded and 5 remaining, buying is refused. At 4 remaining, a buy leaves
        // loadedBullet 6 and remainBullet 4 and costs 40, leaving 1220. Data.Load then confirms
        // the unlock was saved.
        w["grenade"].loadedBullet = 5;
        w["grenade"].remainBullet = 5;
        grenade.OnBuyBtnClick();
        Assert.Equal("Cannot carry more!", Msg(shop));
        w["grenade"].remainBullet = 4;
        grenade.OnBuyBtnClick();
        Assert.Equal((6, 4, 1220), (w["grenade"].loadedBullet, w["grenade"].remainBullet, Data.GameCoin));
        Data.Load();
        Assert.True(Data.IsWeaponUnlock("grenade"));
    }

    [Fact]
    public void AmmoRowInGame() {
        InGameMgr mgr = Play();
        Data.AmmoDiscountBonus = 0.25f;
        mgr.OnPauseButtonClick();
        EngineHost.Step();
        GameObject page = Get<GameObject>(mgr, "pausePage");
        ShopAmmoItemUICtrl row = page.GetComponentsInChildren<ShopAmmoItemUICtrl>(true)[0];
        Assert.Equal(("0", "30", "Buy"), (Shown(row), Get<Text>(row, "coinNumberUI").text, Get<Text>(row, "buyBtnText").text));
        Data.GameCoin = 100;
        string saved = PlayerPrefs.GetString("GameSaveData");
        row.OnBuyBtnClick();
        Assert.Equal((12, 70), (WeaponMgr.Instance.allWeapons["pistol"].remainBullet, Data.GameCoin));
        EngineHost.Step(40);
        Assert.Equal("12", Shown(row));
        Assert.Equal(saved, PlayerPrefs.GetString("GameSaveData"));
    }

    [Fact]
    public void CoinRow() {
        Play().BackTitle();
        EngineHost.Step(3);
        ShopCoinItemCtrl small = Find<ShopCoinItemCtrl>("coin_small"), large = Find<ShopCoinItemCtrl>("coin_large");
        Assert.Equal((false, "", true, "Buy"), (Get<GameObject>(small, "bonusObj").activeSelf, Get<Text>(small, "bonusTextUI").text,
            Get<GameObject>(large, "bonusObj").activeSelf, Get<Text>(small, "buyBtnText").text));
        int started = 0;
        IABManager.Instance.OnIABStart.AddListener(() => started++);
        large.OnBuyBtnClick();
        Assert.Equal(1, started);
    }

    [Fact]
    public void StreakPopup() {
        InGameMgr mgr = Play();
        SlaughterUICtrl popup = Get<SlaughterUICtrl>(mgr, "slaughterUI");
        Animator title = Get<Animator>(popup, "titleAnim"), number = Get<Animator>(popup, "numberAnim");
        Text plus = Get<Text>(popup, "plusScoreUI");
        Text shown = Get<IntegerRunner>(popup, "numberUI").GetComponent<Text>();
        MonsterConfig horse = GlobalConfig.Instance.GetMonster("horse");
        mgr.MonsterDead(horse, false, false, Vector3.zero);
        mgr.MonsterDead(horse, false, false, Vector3.zero);
        Assert.True(title.gameObject.activeSelf && number.gameObject.activeSelf && title.GetBool("slaughtertitle"));
        Assert.Equal("2", shown.text);
        EngineHost.StepSeconds(0.9f);
        Assert.False(plus.gameObject.activeSelf);
        EngineHost.StepSeconds(0.2f);
        Assert.Equal(("+10", true, false, false), (plus.text, plus.gameObject.activeSelf, title.gameObject.activeSelf, number.gameObject.activeSelf));
        EngineHost.StepSeconds(0.8f);
        Assert.False(plus.gameObject.activeSelf);
        popup.SetSlaughter(5, 50);
        EngineHost.Step(40);
        Assert.Equal("5", shown.text);
    }

    /// <summary>
    /// Builds a three-digit string from the star toggles, for example "110" when the first two
    /// stars are on.
    /// </summary>
    static string Stars(StageSelectUICtrl s) => "" + (s.star1.IsOn ? 1 : 0) + (s.star2.IsOn ? 1 : 0) + (s.star3.IsOn ? 1 : 0);

    [Fact]
    public void StageButton() {
        InitialProxy.Instance.Initial();
        Data.SetStageHistory(PlayMode.Normal, 0, 500, 2, false);
        Data.SetStageHistory(PlayMode.Normal, 1, 0, 0, false);
        Front();
        StageSelectUICtrl first = Find<StageSelectUICtrl>("Stage1"), second = Find<StageSelectUICtrl>("Stage2"), third = Find<StageSelectUICtrl>("Stage3");
        Assert.Equal(("01", true, false, "110"), (first.text.text, first.stageButton.interactable, first.lockObj.activeSelf, Stars(first)));
        Assert.Equal((false, true, false), (third.stageButton.interactable, third.lockObj.activeSelf, third.star1.gameObject.activeSelf));

        var lit = new List<string>();
        foreach (int star in new[] { 0, 1, 3, 2 }) {
            third.Initial("03", star, false);
            lit.Add(Stars(third));
        }
        Assert.Equal(new[] { "000", "100", "111", "110" }, lit);

        // Selecting the first stage and then the second must leave only the second expanded with
        // its play button. Playing it loads the game scene in Normal mode with stage text "2".
        first.stageButton.onClick.Invoke();
        second.stageButton.onClick.Invoke();
        var looks = new List<(bool, bool, string, bool)>();
        foreach (StageSelectUICtrl stage in new[] { first, second }) {
            looks.Add((stage.playButton.gameObject.activeSelf, stage.unselectedObj.activeSelf, stage.bg.sprite.name, stage.bgAni.GetBool("expansion_light")));
        }
        Assert.Equal(new[] { (false, true, "stage_unlock", false), (true, false, "stage_selected", true) }, looks);
        second.playButton.onClick.Invoke();
        EngineHost.Step(2);
        Assert.Equal(("game", PlayMode.Normal, "2"), (Application.loadedLevelName, Data.nowPlayMode, Get<Text>(InGameMgr.Instance, "normalStageText").text));
    }

    [Fact]
    public void StarBar() {
        InGameMgr mgr = Play();
        StarProgressBarCtrl bar = Get<StarProgressBarCtrl>(Get<SummaryUICtrl>(mgr, "summaryUICtrl"), "starBar");
        Slider slider = Get<Slider>(bar, "progressbar");
        var events = new List<int>();
        bar.onStarOnEvent.AddListener(events.Add);
        bar.UpdateRatio(1);
        Assert.Equal((0f, 0), (slider.value, events.Count));

        bar.Initial(0.25f, 0.5f);
        Assert.Equal(new[] { 100f, 200f, 400f }, Array.ConvertAll(new[] { "star1", "star2", "star3" }, s => Get<RectTransform>(bar, s).anchoredPosition.x));
        bar.UpdateRatio(0.2f);
        Assert.Equal((0.2f, 0), (slider.value, events.Count));
        bar.UpdateRatio(1);
        Assert.Equal(new[] { 3, 2, 1 }, events);
        Assert.True(Get<Animator>(bar, "star2Ani").GetBool("expansion"));
        bar.UpdateRatio(1);
        Assert.Equal(3, events.Count);
    }
}
