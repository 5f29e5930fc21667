/*
 * Builds the "game" and "frontpage" scenes from builder methods registered with EngineHost under
 * those names. Small helpers make named GameObjects under a parent, add components, labels
 * carrying a language key, buttons with one listener, and on/off switches. Set, Get and Field
 * reach fields by name through reflection, so private scene references can be filled here and read
 * back by Program. BuildGame wires InGameMgr to its pages, tutorial, pause shop, summary and
 * pooled prefabs. BuildFrontPage builds the shop and stage buttons, whose rows FillFrontPage fills
 * in Start once LangMgr has its texts.
 */
using System.Collections.Generic;
using System.Reflection;
using Soomla.Store;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the "game" and "frontpage" scenes in code, as their scene files would: the objects, the
/// serialized fields (private ones by reflection, as Unity's loader sets them), the listeners the
/// scene files hold, and blank sprites and fonts.
/// </summary>
public static class Scenes {
    public const int MonsterLayer = 8;

    public static void Register() {
        // Only registration happens here; each builder is stored under the scene name that
        // LoadScene and LoadLevelAsync use.
        EngineHost.RegisterScene("game", BuildGame);
        EngineHost.RegisterScene("frontpage", BuildFrontPage);
    }

    /// <summary>Sets fields by name, public or private, from pairs of name and value.</summary>
    public static void Set(object target, params object[] pairs) {
        // Pairs are read two at a time. An odd count throws when the missing value is indexed, and
        // a name that isn't a string throws on the cast.
        for (int i = 0; i < pairs.Length; i += 2) {
            Field(target.GetType(), (string)pairs[i]).SetValue(target, pairs[i + 1]);
        }
    }

    public static object Get(object target, string field) {
        return Field(target.GetType(), field).GetValue(target);
    }

    /// <summary>
    /// Walks from the runtime type up through its base types, checking only each type's own fields,
    /// so a private field declared on a base class is still found. The most derived match wins, and
    /// a name found nowhere throws MissingFieldException carrying that name.
    /// </summary>
    static FieldInfo Field(System.Type type, string name) {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (; type != null; type = type.BaseType) {
            FieldInfo f = type.GetField(name, flags);
            if (f != null) {
                return f;
            }
        }
        throw new System.MissingFieldException(name);
    }

    /// <summary>
    /// The parent is set before SetActive, so an object made inactive under an active parent starts
    /// inactive. An object with no parent stays at the scene root.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true) {
        GameObject go = new GameObject(name);
        if (parent != null) {
            go.transform.SetParent(parent.transform);
        }
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent, bool active = true) where T : Component {
        return Make(name, parent, active).AddComponent<T>();
    }

    static Text Label(string name, GameObject parent, string langKey = null) {
        Text text = Add<Text>(name, parent);
        if (langKey != null) {
            text.gameObject.AddComponent<LangTextCtrl>().langKey = langKey;
        }
        return text;
    }

    static IntegerRunner Runner(string name, GameObject parent) {
        GameObject go = Make(name, parent);
        go.AddComponent<Text>();
        // The Text is added first, so it is already on the object when IntegerRunner is added
        // beside it.
        return go.AddComponent<IntegerRunner>();
    }

    static Button ButtonOf(string name, GameObject parent, UnityAction click) {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(click);
        return button;
    }

    /// <summary>An ObjectSwitch whose one on-object is a child named "On".</summary>
    static ObjectSwitch Switch(string name, GameObject parent, bool on) {
        ObjectSwitch sw = Add<ObjectSwitch>(name, parent);
        // The content child starts active only when the switch starts on, so it agrees with isOn
        // from the start.
        GameObject content = Make("On", sw.gameObject, on);
        Set(sw, "onObjects", new List<GameObject> { content }, "isOn", on);
        return sw;
    }

    static ObjectSwitchGroup Group(string name, GameObject parent, params string[] members) {
        ObjectSwitchGroup group = Add<ObjectSwitchGroup>(name, parent);
        foreach (string member in members) {
            // Every member starts off; callers turn one on, as BuildGame does with the rule page's
            // first member.
            group.members.Add(Switch(member, group.gameObject, false));
        }
        return group;
    }

    static Sprite Blank(string name) {
        // A sprite that carries only a name, enough for code that picks or prints a sprite to tell
        // them apart.
        return new Sprite { name = name };
    }

    static LangMgr MakeLangMgr() {
        LangMgr langMgr = Make("LangMgr").AddComponent<LangMgr>();
        var fonts = new List<LangFontData>();
        // One named font per supported language; the names only tell them apart.
        foreach (SystemLanguage lang in new[] { SystemLanguage.English, SystemLanguage.Chinese, SystemLanguage.Japanese }) {
            fonts.Add(new LangFontData { lang = lang, font = new Font { name = "font_" + lang } });
        }
        var sprites = new List<LangSpriteData> {
            new LangSpriteData { key = "logo", eng = Blank("logo_eng"), cht = Blank("logo_cht"), jap = Blank("logo_jap") }
        };
        // The language table loads from a Resources folder at Configs/lang. The single "logo"
        // entry gives one sprite per language.
        Set(langMgr, "langAsset", Resources.Load<TextAsset>("Configs/lang"), "langFont", fonts, "langSprite", sprites);
        return langMgr;
    }

    /// <summary>The root named "UI" that LangMgr localises, with a logo image and sign sprite.</summary>
    static GameObject MakeUI() {
        GameObject ui = Make("UI");
        // The image and the sign both use the key "logo", so one LangSpriteData entry serves the
        // UI image and the world sprite.
        Add<Image>("Logo", ui).gameObject.AddComponent<LangImageCtrl>().langKey = "logo";
        Add<SpriteRenderer>("Sign", ui).gameObject.AddComponent<LangSpriteCtrl>().langKey = "logo";
        return ui;
    }

    /// <summary>A shop with its message line and an ammo row for each weapon.</summary>
    static ShopCtrl Shop(GameObject parent) {
        ShopCtrl shop = Add<ShopCtrl>("Shop", parent);
        Set(shop, "messageText", Label("Message", shop.gameObject));
        // Makes one row per first-column value of the weapon table. Each row's GameObject is named
        // after its weapon, and FillAmmoRows later uses that name to look up the weapon's config.
        foreach (string weapon in FirstColumn("Configs/weapon")) {
            ShopAmmoItemUICtrl row = Add<ShopAmmoItemUICtrl>(weapon, shop.gameObject);
            GameObject go = row.gameObject;
            // The last two values are clip names, in the plain form AudioMgr.Play takes, and are
            // loaded from Resources/Audio.
            Set(row, "ammoItemBg", Add<Image>("Bg", go), "lockStatusBgColor", Color.black, "unlockStatusBgColor", Color.white,
                "ammoItemIcon", Add<Image>("Icon", go), "nowNumberUI", Runner("Now", go), "maxNumberUI", Label("Max", go),
                "itemNumberUI", Label("Item", go), "coinNumberUI", Label("Coin", go), "buyBtnText", Label("Buy", go, "ui_buy"),
                "unlockBtnText", Label("Unlock", go, "ui_unlock"), "lockedMsgText", Label("Locked", go, "ui_locked"),
                "buyAmmoSound", "buy", "buyAmmoErrorSound", "buyerror");
        }
        return shop;
    }

    static void BuildGame() {
        // LangMgr starts first, so a new save's language is chosen before the menus show it.
        LangMgr langMgr = MakeLangMgr();
        GameObject ui = MakeUI();
        InGameMgr mgr = Make("InGameMgr").AddComponent<InGameMgr>();
        Label("StageLabel", ui, "ui_stage");
        Label("ScoreLabel", ui, "ui_score");

        GameObject gate = Make("Gate");
        GameObject flag = Make("TargetFlag");
        flag.transform.position = new Vector3(0, -4);

        TutorialCtrl tutorial = Add<TutorialCtrl>("Tutorial", ui);
        // The single tutorial flow starts hidden. Its close button hides it and hands control back
        // with RulePageByStageEnd.
        GameObject flow = Make("01", tutorial.gameObject, false);
        ButtonOf("Close", flow, () => {
            flow.SetActive(false);
            mgr.RulePageByStageEnd();
        });
        Set(tutorial, "flows", new List<GameObject> { flow });

        // The general page ends with RulePageEnd, a stage or weapon page with RulePageByStageEnd; Escape
        // does what the shown page's close does.
        ObjectSwitchGroup rulePage = Group("RulePage", ui, "general", "02", "03", "shotgun", "machinegun", "minigun", "grenade", "nuke", "tacticalmine");
        rulePage.members[0].IsOn = true;
        // Maps each rule page member to its own close button, so Escape can press the one for the
        // member that is showing.
        var closes = new Dictionary<ObjectSwitch, Button>();
        foreach (ObjectSwitch member in rulePage.members) {
            // The flag is taken before the lambda is made, so each close keeps the value for its
            // own member.
            bool general = member.name == "general";
            closes[member] = ButtonOf("Close", member.gameObject, () => {
                rulePage.gameObject.SetActive(false);
                if (general) {
                    mgr.RulePageEnd();
                } else {
                    mgr.RulePageByStageEnd();
                }
            });
        }
        // Escape presses the close of the first member that is on. If no member is on, it does
        // nothing.
        rulePage.gameObject.AddComponent<EscapeBehaviour>().onEscape.AddListener(() => {
            foreach (ObjectSwitch member in rulePage.members) {
                if (member.IsOn) {
                    closes[member].onClick.Invoke();
                    break;
                }
            }
        });

        GameObject pausePage = Make("PausePage", ui, false);
        Label("Title", pausePage, "ui_pause");
        ShopCtrl shop = Shop(pausePage);
        EscapeBehaviour pauseEsc = pausePage.AddComponent<EscapeBehaviour>();
        // However the page opens (the pause button, Escape or leaving the app), its shop page fills
        // the rows and it takes Escape.
        pausePage.AddComponent<PageScript>().onShow.AddListener(() => {
            FillAmmoRows(shop);
            pauseEsc.Focus();
        });
        // One action hides the page and resumes, and both the Resume button and Escape use it, so
        // the two exits behave the same.
        UnityAction resume = () => {
            pausePage.SetActive(false);
            mgr.PauseOrResume(false);
        };
        ButtonOf("Resume", pausePage, resume);
        pauseEsc.onEscape.AddListener(resume);

        // The summary starts inactive. Its private text fields are the ones Program reads back
        // after a win.
        SummaryUICtrl summary = Add<SummaryUICtrl>("Summary", ui, false);
        Set(summary, "titleText", Label("Title", summary.gameObject), "scoreText", Label("Score", summary.gameObject),
            "starText", Label("Star", summary.gameObject), "criticalText", Label("Critical", summary.gameObject),
            "criticalPerText", Label("CriticalPer", summary.gameObject), "coinText", Label("Coin", summary.gameObject),
            "bonusText", Label("Bonus", summary.gameObject), "waveText", Label("Wave", summary.gameObject),
            "achieveText", Label("Achieve", summary.gameObject), "newRecordMark", Make("NewRecord", summary.gameObject, false),
            "nextStageMark", Make("NextStage", summary.gameObject, false), "starBar", StarBar(summary.gameObject));

        SlaughterUICtrl slaughter = Add<SlaughterUICtrl>("Slaughter", ui);
        Text plusScore = Label("Plus", slaughter.gameObject);
        plusScore.gameObject.SetActive(false);
        Animator numberAnim = Add<Animator>("Number", slaughter.gameObject, false), plusScoreAnim = Add<Animator>("PlusAnim", slaughter.gameObject);
        // The clips' animation events: the number's clip ends by showing "+N", whose move-up clip hides it.
        numberAnim.AddEvent("slaughternumber", 1f, slaughter, "ShowPlusScore");
        plusScoreAnim.AddEvent("moveup", 0.8f, slaughter, "HidePlusScore");
        Set(slaughter, "titleAnim", Add<Animator>("Title", slaughter.gameObject, false), "numberAnim", numberAnim,
            "numberUI", Runner("NumberUI", slaughter.gameObject), "plusScoreAnim", plusScoreAnim, "plusScoreUI", plusScore);

        GameObject webView = Make("WebView", ui, false);
        // The web view's close button calls InGameMgr.ManualDestroyWebView directly.
        RectTransform webCloseBtn = ButtonOf("WebViewClose", webView, mgr.ManualDestroyWebView).transform as RectTransform;
        webCloseBtn.sizeDelta = new Vector2(120, 120);
        RectTransform pauseArea = Make("PauseArea", ui).transform as RectTransform;
        pauseArea.sizeDelta = new Vector2(1080, 1500);
        GameObject pauseTrigger = Make("PauseTrigger", ui);

        var gateRatios = new List<InGameMgr.GateRatioValue>();
        // Three gate levels, each with a picture and a music name built from its ratio; ratio 50,
        // for example, pairs with "gate50" and "bgm_gate50".
        foreach (int ratio in new[] { 100, 50, 20 }) {
            gateRatios.Add(new InGameMgr.GateRatioValue { ratio = ratio, pic = Blank("gate" + ratio), music = "bgm_gate" + ratio });
        }

        DropMgr dropMgr = Make("DropMgr").AddComponent<DropMgr>();
        GameObject coin = EngineHost.CreatePrefab("Coin");
        coin.AddComponent<SpriteRenderer>();
        Set(dropMgr, "dropPrefabs", new List<GameObject> { coin });

        // Fills every serialized reference InGameMgr reads in one call by field name. A misspelt
        // name throws MissingFieldException from Field before the scene finishes building. The
        // pause trigger is listed both as its own field and in hideInGameEnd.
        Set(mgr, "dropMgr", dropMgr, "gameFieldBlock", Make("GameFieldBlock"), "targetFlag", flag.transform,
            "gateShakeBeh", gate.AddComponent<ShakeBehaviour>(), "tutorialCtrl", tutorial, "rulePage", rulePage,
            "ruleDelayBlock", Make("RuleDelayBlock", ui, false), "pausePage", pausePage, "gateHPUI", Add<Slider>("GateHP", ui),
            "gateHPAni", Add<Animator>("GateHPAni", ui), "scoreUI", Runner("Score", ui), "coinUI", Runner("Coin", ui),
            "playerWaveUI", Label("Wave", ui), "normalStageText", Label("Stage", ui), "hurtEffect", Add<Animator>("Hurt", ui, false),
            "slaughterUI", slaughter, "versionUI", Label("Version", ui), "soundSwitch", Add<Toggle>("Sound", ui),
            "musicSwitch", Add<Toggle>("Music", ui), "summaryUICtrl", summary, "gatePic", gate.AddComponent<SpriteRenderer>(),
            "pausearea", pauseArea, "pauseTriggerObj", pauseTrigger, "autoBuyAmmoMenu", Group("AutoBuy", ui, "On", "Off"),
            "langMenu", Group("Lang", ui, "English", "Chinese", "Japanese"), "bahamutBtn", Make("Bahamut", ui),
            "uniWebViewObj", webView, "webViewCloseBtn", webCloseBtn.gameObject,
            "hideInGameStart", new List<GameObject> { Make("StartHint", ui) }, "hideInGameEnd", new List<GameObject> { pauseTrigger },
            "gateRatioValue", gateRatios, "testObjects", new List<GameObject> { Make("DebugKeys", ui) },
            "comicObj", Make("Comic", ui, false), "comicLatchSound", "comiclatch",
            "onGameStart", new UnityEvent(), "onGameEnd", new UnityEvent(), "onMonsterDead", new UnityEvent(),
            "onPauseButtonClick", new UnityEvent(), "langMgr", langMgr, "monsterMgr", Make("MonsterMgr").AddComponent<MonsterMgr>(),
            "spurtingPrefab", Pooled<Spurting>("Spurting"), "criticalkillPrefab", Pooled<CriticalKillUICtrl>("CriticalKill"),
            "criticalPrefab", Pooled<AnimEvent>("Critical"), "laserPrefab", Pooled<RemoteAttackBehaviour>("Laser"),
            "bulletflyPrefab", Pooled<BulletFlyBeh>("BulletFly"), "monsterPrefab", Pooled<MonsterCtrl>("Monster"));
        Make("WeaponMgr").AddComponent<WeaponMgr>();

        // This listener is added after the Set call above, which replaced onPauseButtonClick with
        // a fresh UnityEvent. A listener added before that call would have been lost.
        mgr.onPauseButtonClick.AddListener(() => {
            pausePage.SetActive(true);
            mgr.PauseOrResume(true);
        });
    }

    /// <summary>Stands in for a page's own script: what it does when it starts and each time it is shown.</summary>
    sealed class PageScript : MonoBehaviour {
        public UnityEvent onStart = new UnityEvent();
        public UnityEvent onShow = new UnityEvent();

        void Start() {
            onStart.Invoke();
        }

        /// <summary>
        /// OnEnable fires every time the object becomes active, including the first, so a page that
        /// is shown again refills. Start, above, fires only once.
        /// </summary>
        void OnEnable() {
            onShow.Invoke();
        }
    }

    /// <summary>
    /// Fills a shop's ammo rows as the shop pages do: a magazine (or one) a pack, priced the same in
    /// both shops less the ammo discount, with the localised labels.
    /// </summary>
    static void FillAmmoRows(ShopCtrl shop) {
        LangMgr lang = LangMgr.Instance;
        // Every row gets the same price: 40 less the ammo discount, rounded. A 0.05 discount, for
        // example, gives 40 × 0.95 = 38.
        int price = Mathf.RoundToInt(40 * (1 - GameData.Instance.AmmoDiscountBonus));
        foreach (ShopAmmoItemUICtrl row in shop.GetComponentsInChildren<ShopAmmoItemUICtrl>(true)) {
            // The row's GameObject name is the weapon key, set when Shop built the row.
            WeaponConfig cfg = GlobalConfig.Instance.GetAllWeapon()[row.name];
            // A pack holds LoadedMax rounds, or 1 when LoadedMax is not positive; a weapon with
            // LoadedMax 0 sells one at a time.
            row.Initial(row.name, cfg.LoadedMax > 0 ? cfg.LoadedMax : 1, price, 1000, Blank(row.name), shop,
                lang.GetText("ui_buy"), lang.GetText("ui_unlock"), lang.GetText("ui_locked"));
        }
    }

    static StarProgressBarCtrl StarBar(GameObject parent) {
        StarProgressBarCtrl bar = Add<StarProgressBarCtrl>("StarBar", parent);
        ((RectTransform)bar.transform).sizeDelta = new Vector2(400, 20);
        Set(bar, "progressbar", bar.gameObject.AddComponent<Slider>());
        for (int i = 1; i <= 3; i++) {
            ObjectSwitch star = Switch("Star" + i, bar.gameObject, false);
            // Fields are built from the index, so i = 2 sets star2 and star2Ani. A missing field
            // name throws in Set.
            Set(bar, "star" + i, star.transform, "star" + i + "Ani", star.gameObject.AddComponent<Animator>());
        }
        return bar;
    }

    static GameObject Pooled<T>(string name) where T : Component {
        GameObject prefab = EngineHost.CreatePrefab(name);
        T piece = prefab.AddComponent<T>();
        // Only Spurting and MonsterCtrl get extra parts: Spurting gets its sprite and a child
        // animator, and the monster gets MonsterLayer and a collider of radius 0.5.
        if (piece is Spurting spurting) {
            spurting.sprite = prefab.AddComponent<SpriteRenderer>();
            spurting.ani = Add<Animator>("Ani", prefab);
        } else if (piece is MonsterCtrl) {
            prefab.layer = MonsterLayer;
            prefab.AddComponent<Collider2D>().radius = 0.5f;
        }
        return prefab;
    }

    static void BuildFrontPage() {
        // FrontPage and LangMgr are made before the UI, whose labels carry language keys.
        Make("FrontPage").AddComponent<FrontPage>();
        MakeLangMgr();
        GameObject ui = MakeUI();
        Label("ShopTitle", ui, "ui_shop");
        ShopCtrl shop = Shop(ui);
        var stages = new List<StageSelectUICtrl>();
        // The page fills its rows when it starts, after LangMgr has loaded the texts.
        shop.gameObject.AddComponent<PageScript>().onStart.AddListener(() => FillFrontPage(shop, stages));
        // Makes one coin row per first-column value of the IAB table. FillFrontPage later pairs
        // these rows with the store's packs by index, so both lists need the same order and count.
        foreach (string pack in FirstColumn("Configs/iab")) {
            ShopCoinItemCtrl row = Add<ShopCoinItemCtrl>(pack, shop.gameObject);
            GameObject go = row.gameObject;
            Set(row, "coinIconUI", Add<Image>("Icon", go), "coinNumberUI", Label("Coin", go), "realMoneyUI", Label("Money", go),
                "bonusObj", Make("Bonus", go), "bonusTextUI", Label("BonusText", go), "buyBtnText", Label("Buy", go, "ui_buy"));
        }
        // A click on a stage selects it in place of the one selected before; its play button starts it.
        StageSelectUICtrl selected = null;
        for (int i = 0; i < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount; i++) {
            StageSelectUICtrl stage = Add<StageSelectUICtrl>("Stage" + (i + 1), ui);
            stages.Add(stage);
            GameObject go = stage.gameObject;
            // Copied on each pass, so each play button keeps its own stage number rather than the
            // loop variable's final value.
            int number = i;
            stage.stageButton = ButtonOf("Button", go, () => {
                // The previous stage is deselected only when a different one is clicked. Clicking
                // the selected stage again just selects it again.
                if (selected != null && selected != stage) {
                    selected.SetSelected(false);
                }
                selected = stage;
                stage.SetSelected(true);
            });
            stage.playButton = ButtonOf("Play", go, () => {
                GameData.Instance.nowPlayMode = PlayMode.Normal;
                GameData.Instance.nowStageNumber = number;
                // The game scene loads asynchronously, so its objects appear only after later
                // frame steps.
                Application.LoadLevelAsync("game");
            });
            stage.text = Label("Number", go);
            stage.bg = Add<Image>("Bg", go);
            stage.unlockBg = Blank("stage_unlock");
            stage.lockBg = Blank("stage_lock");
            stage.selectedBg = Blank("stage_selected");
            stage.bgAni = stage.bg.gameObject.AddComponent<Animator>();
            stage.unselectedObj = Make("Unselected", go);
            stage.lockObj = Make("Lock", go);
            stage.star1 = Switch("Star1", go, false);
            stage.star2 = Switch("Star2", go, false);
            stage.star3 = Switch("Star3", go, false);
        }
    }

    /// <summary>
    /// The table is read only once the sequence is enumerated. Each row then yields the value of
    /// the header's first column.
    /// </summary>
    static IEnumerable<string> FirstColumn(string path) {
        string[] header;
        foreach (Dictionary<string, string> row in GlobalConfig.ReadTable(path, out header)) {
            yield return row[header[0]];
        }
    }

    /// <summary>
    /// Fills the front page's rows, as the pages that open them would: ammo rows, coin rows from the
    /// store's packs with an icon by coin amount, stage buttons from the saved stars.
    /// </summary>
    static void FillFrontPage(ShopCtrl shop, List<StageSelectUICtrl> stages) {
        FillAmmoRows(shop);

        var icons = new IntegerSpriteData();
        Set(icons, "spriteList", new List<IntegerSprite> {
            new IntegerSprite { integer = 12000, sprite = Blank("coin_l") },
            new IntegerSprite { integer = 1000, sprite = Blank("coin_s") },
            new IntegerSprite { integer = 5500, sprite = Blank("coin_m") }
        });
        icons.Initial();
        VirtualCurrencyPack[] packs = new CosmoIABAsset("Configs/iab").GetCurrencyPacks();
        // The first pack sets the base coins per dollar, and each pack's bonus is how much more it
        // gives per dollar, in whole percent. If pack 0 gives 1000 for 1.0 and another gives 5500
        // for 5.0, the second gives 1100 per dollar, 10% over the base; pack 0 itself gives 0.
        double basePerDollar = packs[0].CurrencyAmount / packs[0].MarketItem.Price;
        ShopCoinItemCtrl[] rows = shop.GetComponentsInChildren<ShopCoinItemCtrl>(true);
        for (int i = 0; i < rows.Length; i++) {
            VirtualCurrencyPack pack = packs[i];
            int bonus = (int)System.Math.Round((pack.CurrencyAmount / pack.MarketItem.Price / basePerDollar - 1) * 100);
            // The price is formatted with the invariant culture, so the decimal point does not
            // change with the device's locale.
            rows[i].Initial(icons.GetSprite(pack.CurrencyAmount), pack.CurrencyAmount, "$" + pack.MarketItem.Price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                pack.ItemId, bonus, shop, LangMgr.Instance.GetText("ui_buy"));
        }

        GameData gdata = GameData.Instance;
        for (int number = 0; number < stages.Count; number++) {
            StageHistory history = gdata.GetStageHistory(PlayMode.Normal, number);
            // Stage labels are two digits, so stage index 0 shows "01" and index 9 shows "10".
            stages[number].Initial((number + 1).ToString("d2"), history.star, history.locked);
        }
    }
}
