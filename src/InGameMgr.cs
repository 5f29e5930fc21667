/*
 * Runs one play session in the game scene. Start pulls the shared singletons, loads the current
 * stage, sets up the settings menus, the effect and monster pools and the monster animator
 * controllers, then decides whether a rule or tutorial page comes before play. The UpdateBeh
 * coroutine drives the status: Ready becomes InGame, and play ends when gate HP reaches zero or
 * SetWin is called. OnGameEnd then schedules the comic or HandleGameResult, which scores stars,
 * pays coins, records history and achievements, and saves. Scene changes go through
 * ShowAdToNextScene, which preloads the next scene and activates it only once goNextScene is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript;
using Brivavan;
using UnityEngine.UI;
using System.Text;
using GameAnalyticsSDK;

public class InGameMgr : MonoSingleton<InGameMgr>
{
    /// <summary>
    /// The order of these values matters because the code compares them with "&lt;". For example,
    /// status &lt; Status.InGame means play has not started, and status &lt; Status.GameEnd means
    /// play has not ended. Win and GameOver come after GameEnd, so both count as ended.
    /// </summary>
    private enum Status
    {
        Init,
        RulePage,
        Ready,
        InGame,
        GameEnd,
        Win,
        GameOver,
    }

    /// <summary>
    /// Describes one gate-damage band. ratio is a percentage threshold, since FindGateRatio divides
    /// it by 100; pic is the gate sprite and music the BGM key for that band. Entries must run from
    /// the highest threshold down, because FindGateRatio takes the first entry the current HP
    /// fraction reaches.
    /// </summary>
    [System.Serializable]
    public class GateRatioValue
    {
        public float ratio;
        public Sprite pic;
        public string music;
    }

    public DropMgr dropMgr;

    [SerializeField]
    private GameObject gameFieldBlock;
    [SerializeField]
    private Transform targetFlag;
    [SerializeField]
    private ShakeBehaviour gateShakeBeh;

    /// <summary>
    /// The maximum gate HP. UpdateGateHPLimit replaces this value from the upgrade config, so the
    /// inspector value only lasts until Start runs.
    /// </summary>
    [SerializeField, ReadOnly, Header("Read Only Values")]
    private int gateHP = 50;
    /// <summary>
    /// The current gate HP. HurtGate and CureGate keep it within 0..gateHP, and UpdateBeh ends the
    /// game when it reaches 0.
    /// </summary>
    [SerializeField, ReadOnly]
    private int gateNowHP = 50;
    /// <summary>
    /// -1 means no band has been chosen yet. The first UpdateGateHPUI call therefore always sees a
    /// change and sets both the gate sprite and the music.
    /// </summary>
    [SerializeField, ReadOnly]
    private int gateRatioIndex = -1;

    /// <summary>
    /// Counts only the coins from kills in this session. gdata.GameCoin has already received these
    /// coins during play; this total is the base for the end-of-stage bonus.
    /// </summary>
    [SerializeField, ReadOnly]
    private int earnGameCoin = 0;
    /// <summary>
    /// finalScore is what the player earned, including critical and chain extras. stageScoreBasic
    /// and stageScoreStarExtra add up the full value of every monster death, self-destructs
    /// included, and act as the reference for the star thresholds.
    /// </summary>
    [SerializeField, ReadOnly]
    private int finalScore = 0;
    [SerializeField, ReadOnly]
    private int stageScoreBasic = 0;
    [SerializeField, ReadOnly]
    private int stageScoreStarExtra = 0;
    [SerializeField, ReadOnly]
    private int monsterKillNum = 0;
    /// <summary>
    /// criticalKillNum counts kills made by a critical hit. criticalKillAllNum counts every death
    /// of a monster whose CriticalKillLimit is above 0, including self-destructs.
    /// </summary>
    [SerializeField, ReadOnly]
    private int criticalKillNum = 0;
    [SerializeField, ReadOnly]
    private int criticalKillAllNum = 0;
    [SerializeField, ReadOnly]
    private int slaughterNum = 0;
    [SerializeField, ReadOnly]
    private int bigHorseKillNum = 0;
    [SerializeField, ReadOnly]
    private int bigAlpacaKillNum = 0;
    [SerializeField, ReadOnly]
    private int bigBearKillNum = 0;
    [SerializeField, ReadOnly]
    private int bigRabbitKillNum = 0;
    [SerializeField, ReadOnly]
    private int bigIronKillNum = 0;
    [SerializeField, ReadOnly]
    private int playerWaveClearNum = 0;

    [SerializeField, ReadOnly]
    private Status status = Status.Init;

    [SerializeField, ReadOnly]
    private string nextScene = string.Empty;

    /// <summary>
    /// The Time.time deadline for chaining the next kill into the current chain.
    /// slaughterInTurnCounter counts the kills in the chain, and slaughterInTurnExtraScore adds up
    /// their mass extra.
    /// </summary>
    [SerializeField, ReadOnly]
    private float slaughterEndTime = 0;
    [SerializeField, ReadOnly]
    public int slaughterInTurnCounter = 0;
    [SerializeField, ReadOnly]
    public int slaughterInTurnExtraScore = 0;
    /// <summary>
    /// Only SetWin sets this. It stays false when the game ends because gate HP ran out.
    /// </summary>
    [SerializeField, ReadOnly]
    private bool gameWin = false;
    /// <summary>
    /// Cached in Start from the target flag's world y.
    /// </summary>
    [SerializeField, ReadOnly]
    private float wallY;

    [SerializeField, Header("UI")]
    private TutorialCtrl tutorialCtrl;
    [SerializeField]
    private ObjectSwitchGroup rulePage;
    [SerializeField]
    private GameObject ruleDelayBlock;
    [SerializeField]
    private GameObject pausePage;
    [SerializeField]
    private Slider gateHPUI;
    [SerializeField]
    private Animator gateHPAni;
    [SerializeField]
    private IntegerRunner scoreUI;
    [SerializeField]
    private IntegerRunner coinUI;
    [SerializeField]
    private Text playerWaveUI;
    [SerializeField]
    private Text normalStageText;
    [SerializeField]
    private Animator hurtEffect;
    [SerializeField]
    private SlaughterUICtrl slaughterUI;
    [SerializeField]
    private Text versionUI;
    [SerializeField]
    private Toggle soundSwitch;
    [SerializeField]
    private Toggle musicSwitch;
    [SerializeField]
    private SummaryUICtrl summaryUICtrl;
    [SerializeField]
    private SpriteRenderer gatePic;
    [SerializeField]
    private RectTransform pausearea;
    [SerializeField]
    private GameObject pauseTriggerObj;
    [SerializeField]
    private ObjectSwitchGroup autoBuyAmmoMenu;
    [SerializeField]
    private ObjectSwitchGroup langMenu;
    [SerializeField]
    private GameObject bahamutBtn;
    [SerializeField]
    private GameObject uniWebViewObj;
    [SerializeField]
    private GameObject webViewCloseBtn;

    /// <summary>
    /// Compared with the slider value, which is a 0..1 HP fraction; it is not a percentage.
    /// </summary>
    [SerializeField, Header("InGame Params")]
    private float gateHPWarningRatio = 0.3f;
    [SerializeField]
    private List<GameObject> hideInGameStart = new List<GameObject>();
    [SerializeField]
    private List<GameObject> hideInGameEnd = new List<GameObject>();
    [SerializeField]
    private List<GateRatioValue> gateRatioValue = new List<GateRatioValue>();
    /// <summary>
    /// These objects are active only when IdentificationSetting reports a test build.
    /// </summary>
    [SerializeField]
    private List<GameObject> testObjects = new List<GameObject>();
    /// <summary>
    /// Counted in real seconds, so the delay still runs while timeScale is 0.
    /// </summary>
    [SerializeField]
    private float unlockRuleUIDelay = 1;
    /// <summary>
    /// slaughterValidTime is the chain window in seconds. gameEndDelayTime is passed to Invoke,
    /// which uses scaled time.
    /// </summary>
    public float slaughterValidTime = 3;
    public float gameEndDelayTime = 1;

    [SerializeField, ReadOnly]
    private bool allowInterstitialAd = true;

    [SerializeField]
    private GameObject comicObj;
    [SerializeField]
    private float comicFadeoutSec = 2;
    [SerializeField]
    private string comicLatchSound;

    [Header("Events")]
    public UnityEngine.Events.UnityEvent onGameStart;
    public UnityEngine.Events.UnityEvent onGameEnd;
    public UnityEngine.Events.UnityEvent onMonsterDead;
    public UnityEngine.Events.UnityEvent onPauseButtonClick;

    AudioMgr audioMgr;
    GameData gdata;
    WeaponMgr weaponMgr;
    IABManager iabMgr;
    AdMgr adMgr;
    GlobalConfig gcfg;
    public LangMgr langMgr;
    EscapeMgr escMgr;

    public MonsterMgr monsterMgr;

    /// <summary>
    /// Each pool is built in Start from its prefab. Every Get*FromPool method except the monster
    /// one hooks the object's end event back to the matching Discard method.
    /// </summary>
    [SerializeField]
    private Object spurtingPrefab;
    private AutoMonoPool spurtingPool;
    [SerializeField]
    private Object criticalkillPrefab;
    private AutoMonoPool criticalkillPool;
    [SerializeField]
    private Object criticalPrefab;
    private AutoMonoPool criticalPool;
    [SerializeField]
    private Object laserPrefab;
    private AutoMonoPool laserPool;
    [SerializeField]
    private Object bulletflyPrefab;
    private AutoMonoPool bulletflyPool;
    [SerializeField]
    private Object monsterPrefab;
    private AutoMonoPool monsterPool;

    /// <summary>
    /// Keyed by the monster config key and filled in Start from Resources path
    /// "2DAni/&lt;AnimCtrl&gt;/&lt;AnimCtrl&gt;". A missing asset leaves null, because the "as"
    /// cast gives null.
    /// </summary>
    private Dictionary<string, RuntimeAnimatorController> monsterAniCtrl = new Dictionary<string, RuntimeAnimatorController>();

    public int EarnGameCoin { get { return earnGameCoin; } }
    public Transform TargetFlag { get { return this.targetFlag; } private set { this.targetFlag = value; } }
    public float WallY { get { return this.wallY; } }

    public bool InGame { get { return this.status == Status.InGame; } }
    /// <summary>
    /// False while paused. Update and OnApplicationPause check it before pausing.
    /// </summary>
    public bool IsPlay { get; private set; }

    public bool AllowInterstitialAd { get { return this.allowInterstitialAd; } set { this.allowInterstitialAd = value; } }

    /// <summary>
    /// adMgr is fetched here rather than in Start because OnEnable runs right after Awake and
    /// subscribes to its events.
    /// </summary>
    void Awake()
    {
        InitialProxy.Instance.Initial();
        adMgr = AdMgr.Instance;
    }

    /// <summary>
    /// Both a closed ad and a failed load lead to OnInterstitialClosed, so a pending scene change
    /// goes ahead either way.
    /// </summary>
    void OnEnable()
    {
        adMgr.onInterstitialClosed.AddListener(OnInterstitialClosed);
        adMgr.onInterstitialFailedToLoad.AddListener(OnInterstitialClosed);
    }

    void OnDisable()
    {
        adMgr.onInterstitialClosed.RemoveListener(OnInterstitialClosed);
        adMgr.onInterstitialFailedToLoad.RemoveListener(OnInterstitialClosed);
    }

    void OnDestroy()
    {
        // GameData outlives the scene, so its coin event must not keep calling this manager.
        if (this.gdata != null)
            this.gdata.GameCoinChanged.RemoveListener(UpdateCoinUI);
    }

    // Use this for initialization
    void Start()
    {
        // Test objects are switched on or off to match the build flag before anything else is set
        // up.
        bool isTest = ScriptableSingleton<IdentificationSetting>.Instance.IsTest;
        for (int i = 0; i < testObjects.Count; ++i)
            testObjects[i].SetActive(isTest);

        this.audioMgr = AudioMgr.Instance;
        this.gdata = GameData.Instance;
        this.weaponMgr = WeaponMgr.Instance;
        this.gcfg = GlobalConfig.Instance;
        this.escMgr = EscapeMgr.Instance;

        // The banner is hidden during play, and PauseOrResume shows it while paused. The pause
        // area is shortened by AdHeight to allow for it.
        adMgr.HideBanner();
        this.pausearea.sizeDelta = new Vector2(this.pausearea.sizeDelta.x, this.pausearea.sizeDelta.y - adMgr.AdHeight);

        // OnDestroy removes this listener.
        gdata.GameCoinChanged.AddListener(UpdateCoinUI);

        // The stage must be loaded before anything reads gdata.stageCfg, such as HandleGameResult
        // or the star thresholds.
        gdata.LoadStage(gdata.nowPlayMode, gdata.nowStageNumber);
        // With init set to true, current HP is set to the new maximum and the UI is not touched.
        // The HP bar is drawn later by UpdateGateHPUI, after the rule-page decision.
        UpdateGateHPLimit(true);

        weaponMgr.InitialWeapon();

        this.coinUI.SetNumber(gdata.GameCoin, false);
        versionUI.text = "V " + ScriptableSingleton<IdentificationSetting>.Instance.GetVersion();

        this.iabMgr = IABManager.Instance;
        this.iabMgr.enabled = true;

        this.soundSwitch.isOn = GamePrefs.SoundSwitch;
        this.musicSwitch.isOn = GamePrefs.MusicSwitch;
        // The listeners are added after isOn is assigned, so restoring the saved settings triggers
        // no click sound or audio switch.
        this.soundSwitch.onValueChanged.AddListener((bool ison) => { OnSoundChanged(ison); });
        this.musicSwitch.onValueChanged.AddListener((bool ison) => { OnMusicChanged(ison); });

        // Selects the member whose name, compared case-insensitively, is "on" or "off" to match
        // the saved setting.
        string onOff = gdata.AutoBuyAmmo ? "on" : "off";
        foreach (ObjectSwitch objSwitch in this.autoBuyAmmoMenu.members)
        {
            if (objSwitch.name.ToLower() == onOff)
            {
                this.autoBuyAmmoMenu.SetOn(objSwitch);
                break;
            }
        }

        // Menu members are named after SystemLanguage values. In a ChineseOnly build, every member
        // except "Chinese" is hidden.
        foreach (ObjectSwitch objSwitch in this.langMenu.members)
        {
            if (objSwitch.name.ToLower() == gdata.Lang.ToString().ToLower())
            {
                this.langMenu.SetOn(objSwitch);
                break;
            }
        }
        if (ScriptableSingleton<IdentificationSetting>.Instance.ChineseOnly)
        {
            foreach (ObjectSwitch objSwitch in this.langMenu.members)
            {
                if (objSwitch.name != "Chinese")
                    objSwitch.gameObject.SetActive(false);
            }
        }

        this.bahamutBtn.SetActive(gdata.Lang == SystemLanguage.Chinese);

        this.IsPlay = true;

        wallY = this.targetFlag.transform.position.y;

        spurtingPool = new AutoMonoPool(this.spurtingPrefab, this.gameObject);
        criticalkillPool = new AutoMonoPool(this.criticalkillPrefab, this.gameObject);
        criticalPool = new AutoMonoPool(this.criticalPrefab, this.gameObject);
        laserPool = new AutoMonoPool(this.laserPrefab, this.gameObject);
        bulletflyPool = new AutoMonoPool(this.bulletflyPrefab, this.gameObject);
        monsterPool = new AutoMonoPool(this.monsterPrefab, this.gameObject);

        // Loads one animator controller per configured monster up front. GetMonsterAniCtrl then
        // looks them up without touching Resources.
        var mongroup = gcfg.GetAllMonster();
        foreach (var kv in mongroup)
        {
            this.monsterAniCtrl[kv.Key] = Resources.Load("2DAni/" + kv.Value.AnimCtrl + "/" + kv.Value.AnimCtrl) as RuntimeAnimatorController;
        }

        foreach (GameObject obj in this.hideInGameStart)
        {
            obj.SetActive(false);
        }

        // Challenge mode shows a wave counter starting at "1". Normal mode shows a 1-based stage
        // number, so stage index 0 shows "1".
        if (gdata.nowPlayMode == PlayMode.Challenge)
        {
            playerWaveUI.text = "1";
            playerWaveUI.gameObject.SetActive(true);
            normalStageText.gameObject.SetActive(false);
        }
        else
        {
            playerWaveUI.gameObject.SetActive(false);
            normalStageText.text = (gdata.nowStageNumber + 1).ToString();
            normalStageText.gameObject.SetActive(true);
        }

        // While InGameDirectionCount is above 0, the general rule page opens first, and
        // RulePageEnd goes on to the stage check. Otherwise the stage check runs now and either
        // opens a stage page or sets Ready.
        this.tutorialCtrl.Initial();
        if (gdata.InGameDirectionCount > 0)
        {
            rulePage.gameObject.SetActive(true);
            EscapeBehaviour escBeh = rulePage.GetComponent<EscapeBehaviour>();
            if (escBeh != null)
            {
                escBeh.Focus();
            }
        }
        else
        {
            rulePage.gameObject.SetActive(false);
            CheckRulePageByStage();
        }

        // gateRatioIndex is still -1 here, so this call picks the band, sets the gate sprite and
        // starts the band's BGM.
        UpdateGateHPUI();

        langMgr = LangMgr.Instance;
        langMgr.Initial();

        // RetryGame and NextGame reload this scene without resetting timeScale, so it is restored
        // here for the fresh session.
        Time.timeScale = 1;

        StartCoroutine(this.UpdateBeh());

        // The stage label is two-digit and 1-based; for example, stage index 4 gives "Stage05".
        if (gdata.nowPlayMode == PlayMode.Normal)
        {
            GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, gdata.nowPlayMode.ToString(), "Stage" + (gdata.nowStageNumber + 1).ToString("d2"));
        }
        else
        {
            GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, gdata.nowPlayMode.ToString());
        }
    }

    /// <summary>
    /// Escape acts like the pause button only during play, while not paused, when nothing is on
    /// EscapeMgr's stack and it accepts input. Further escapes are then ignored for 0.5 s.
    /// </summary>
    void Update()
    {
        if (status == Status.InGame && Input.GetKeyDown(KeyCode.Escape))
        {
            if (this.IsPlay && this.escMgr.StackCount == 0 && this.escMgr.AcceptEscape)
            {
                this.StartCoroutine(this.escMgr.IgnoreEscape(0.5f));
                this.onPauseButtonClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Polls once per frame. Ready turns into InGame on the next pass. During play, HP at or below
    /// 0 ends the game and stops the loop; the loop also exits once SetWin moves the status to
    /// GameEnd.
    /// </summary>
    IEnumerator UpdateBeh()
    {
        while (this.status != Status.GameEnd)
        {
            if (this.status == Status.InGame)
            {
                if (this.gateNowHP <= 0)
                {
                    OnGameEnd();
                    break;
                }
            }
            else if (this.status == Status.Ready)
            {
                OnGameStart();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Sending the app to the background during play opens the pause page, and pausing also saves.
    /// In any other state the data is saved directly. The null check covers a pause that arrives
    /// before Start has set gdata.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (this.InGame && this.IsPlay)
            {
                this.pausePage.SetActive(true);
                this.PauseOrResume(true);
            }
            else
            {
                if (this.gdata != null)
                {
                    this.gdata.SaveBullet(this.weaponMgr.allWeapons);
                    this.gdata.Save();
                }
            }
        }
    }

    /// <summary>
    /// Ammo and game data are saved on both pause and resume. A pause freezes scaled-time gameplay
    /// with timeScale 0, blocks the field and shows the banner. Coroutines that wait in real
    /// seconds, such as ShowUnlockUI, keep running.
    /// </summary>
    public void PauseOrResume(bool pause)
    {
        this.IsPlay = !pause;
        this.gdata.SaveBullet(this.weaponMgr.allWeapons);
        this.gdata.Save();

        if (pause)
        {
            this.audioMgr.Pause(AudioChannel.Any);
            this.gameFieldBlock.SetActive(true);
            // Market items are fetched only if none have been loaded yet.
            if (this.iabMgr.marketItems.Count == 0)
            {
                this.iabMgr.RefreshMarketItems();
            }
            adMgr.ShowBanner();
            Time.timeScale = 0;
        }
        else
        {
            this.gameFieldBlock.SetActive(false);
            // On resume, weapon unlock status is refreshed and active touches are cleared, so
            // touches that began while paused do not carry into play.
            this.weaponMgr.UpdateUnlockStatus();
            Time.timeScale = 1;
            this.audioMgr.Resume(AudioChannel.Any);
            adMgr.HideBanner();
            TouchManager.Instance.ActiveTouches.Clear();
        }
    }

    public void OnPauseButtonClick()
    {
        this.onPauseButtonClick.Invoke();
    }

    public void RetryGame()
    {
        this.gdata.SaveBullet(this.weaponMgr.allWeapons);
        this.gdata.Save();
        ShowAdToNextScene("game");
    }

    public void BackTitle()
    {
        this.gdata.SaveBullet(this.weaponMgr.allWeapons);
        this.gdata.Save();

        Time.timeScale = 1;
        ShowAdToNextScene("frontpage");
    }

    /// <summary>
    /// The stage index is raised before the reload, so the new scene's Start calls LoadStage for
    /// the next stage.
    /// </summary>
    public void NextGame()
    {
        this.gdata.SaveBullet(this.weaponMgr.allWeapons);
        this.gdata.Save();

        this.gdata.nowStageNumber += 1;
        ShowAdToNextScene("game");
    }

    /// <summary>
    /// Starts preloading the next scene first, then decides whether to show an interstitial.
    /// interstitialCount rises on each scene change, and an ad is requested once it reaches
    /// GlobalSetting.InterstitialCount. For example, with a threshold of 3 the count goes 1 and 2
    /// with no ad, then 3 requests one and resets to 0 if the request succeeds. A refused or failed
    /// request keeps the count, so the next change tries again.
    /// </summary>
    void ShowAdToNextScene(string scene)
    {
        this.audioMgr.StopAll();
        this.nextScene = scene;
        this.gdata.interstitialCount++;

        StartCoroutine("LoadNextScene");

        if (this.gdata.interstitialCount < ScriptableSingleton<GlobalSetting>.Instance.InterstitialCount)
        {
            OnInterstitialClosed();
        }
        else if (AllowInterstitialAd && adMgr.RequestInterstitial())
        {
            this.gdata.interstitialCount = 0;
        }
        else
        {
            OnInterstitialClosed();
        }
    }

    /// <summary>
    /// Ad events can arrive with no scene chosen, and an empty nextScene falls back to "frontpage".
    /// Setting goNextScene releases LoadNextScene.
    /// </summary>
    private void OnInterstitialClosed()
    {
        if (this.nextScene.Length <= 0)
        {
            Log.W("nextScene Error! go to frontpage");
            this.nextScene = "frontpage";
        }
        this.goNextScene = true;
    }
    [SerializeField, ReadOnly]
    bool goNextScene = false;
    /// <summary>
    /// With allowSceneActivation off, Unity stops progress at 0.9 and isDone stays false. The first
    /// loop therefore breaks at 0.9 instead of waiting for isDone. The scene is then activated only
    /// after goNextScene is set.
    /// </summary>
    IEnumerator LoadNextScene()
    {
        // IABManager is disabled before the scene switch; Start enables it again.
        IABManager.Instance.enabled = false;

        AsyncOperation async = Application.LoadLevelAsync(nextScene);
        async.allowSceneActivation = false;

        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                break;
            }

            yield return null;
        }

        while (!this.goNextScene)
        {
            yield return null;
        }

        async.allowSceneActivation = true;
        yield return async;
    }

    /// <summary>
    /// Each close of the general rule page uses up one of the InGameDirectionCount showings, then
    /// goes on to the stage-specific page check.
    /// </summary>
    public void RulePageEnd()
    {
        gdata.InGameDirectionCount--;

        CheckRulePageByStage();
    }

    /// <summary>
    /// A stage page is considered only in Normal mode and for a stage whose stored score is 0. The
    /// key is the 1-based two-digit stage number; for example, index 2 gives "03". A tutorial flow
    /// for that key takes priority over a rule-page member with the same name. If nothing opens,
    /// the game goes straight to Ready; otherwise Ready waits for RulePageByStageEnd.
    /// </summary>
    public void CheckRulePageByStage()
    {
        bool pageWillShow = false;

        if (gdata.nowPlayMode == PlayMode.Normal && gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber).score == 0)
        {
            string key = (gdata.nowStageNumber + 1).ToString("d2");
            if (this.tutorialCtrl.SetTutorialFlow(key))
            {
                pageWillShow = true;
            }
            else
            {
                foreach (ObjectSwitch member in rulePage.members)
                {
                    if (member.name == key)
                    {
                        pageWillShow = true;
                        rulePage.gameObject.SetActive(true);
                        rulePage.SetOn(member);
                        EscapeBehaviour escBeh = rulePage.GetComponent<EscapeBehaviour>();
                        if (escBeh != null)
                        {
                            escBeh.Focus();
                        }

                        break;
                    }
                }
            }
        }

        if (!pageWillShow)
        {
            OnGameReady();
        }
    }

    /// <summary>
    /// The guard stops a rule page closed during play, such as one opened by ShowUnlockUI, from
    /// resetting the status to Ready.
    /// </summary>
    public void RulePageByStageEnd()
    {
        if (this.status < Status.InGame)
        {
            OnGameReady();
        }
    }

    /// <summary>
    /// audioMgr is null until Start runs. The click plays after the switch, so it follows the new
    /// setting.
    /// </summary>
    public void OnSoundChanged(bool isOn)
    {
        if (this.audioMgr != null)
        {
            this.audioMgr.SoundSwitch(isOn);
            BtnClick();
        }
    }

    /// <summary>
    /// UpdateBGM is forced, so it plays the current band's music or stops BGM according to
    /// GamePrefs.MusicSwitch.
    /// </summary>
    public void OnMusicChanged(bool isOn)
    {
        if (this.audioMgr != null)
        {
            this.audioMgr.MusicSwitch(isOn);
            UpdateBGM(true);
            BtnClick();
        }
    }

    public void BtnClick()
    {
        if (this.audioMgr != null)
        {
            this.audioMgr.Play("click");
        }
    }

    public void PlaySound(string sound)
    {
        if (this.audioMgr != null)
        {
            audioMgr.Play(sound);
        }
    }

    /// <summary>
    /// Reads the upgrade config entry at (upgrade level - 1), so level 1 reads index 0, and rounds
    /// its value to an int. With init set to false, current HP is kept and only the UI is
    /// refreshed. For example, 40 HP with the maximum raised from 50 to 60 moves the bar from 0.8
    /// to about 0.67.
    /// </summary>
    public void UpdateGateHPLimit(bool init)
    {
        UpgradeConfig cfg = GlobalConfig.Instance.GetUpgrade("gatehpgatehp");
        this.gateHP = Mathf.RoundToInt(cfg.AbilityWithCostList[gdata.GetUpgradeLv("gatehpgatehp") - 1].val);
        if (init)
            this.gateNowHP = this.gateHP;
        else
            UpdateGateHPUI();
    }

    /// <summary>
    /// Opens the rule-page member whose name matches the weapon config Name. If no member matches,
    /// nothing opens. An unknown weapon key only logs a warning.
    /// </summary>
    public void OnUnlockWeapon(string weapon)
    {
        WeaponData data;
        if (this.weaponMgr.allWeapons.TryGetValue(weapon, out data))
        {
            foreach (ObjectSwitch member in this.rulePage.members)
            {
                if (member.name == data.cfg.Name)
                {
                    this.StartCoroutine("ShowUnlockUI", member);
                    break;
                }
            }
        }
        else
        {
            Log.W("OnUnlockWeapon error: " + weapon);
        }
    }

    /// <summary>
    /// Escape is disabled while ruleDelayBlock shows. The wait uses real seconds, so it finishes
    /// even at timeScale 0. Escape is enabled again once the page is open and focused.
    /// </summary>
    IEnumerator ShowUnlockUI(ObjectSwitch m)
    {
        this.escMgr.AcceptEscape = false;

        this.ruleDelayBlock.SetActive(true);
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(this.unlockRuleUIDelay));
        this.ruleDelayBlock.SetActive(false);

        this.rulePage.gameObject.SetActive(true);
        this.rulePage.SetOn(m);
        EscapeBehaviour escBeh = this.rulePage.GetComponent<EscapeBehaviour>();
        if (escBeh != null)
        {
            escBeh.Focus();
        }

        this.escMgr.AcceptEscape = true;
    }

    /// <summary>
    /// Only sets the status. UpdateBeh sees it on its next pass and calls OnGameStart.
    /// </summary>
    void OnGameReady()
    {
        this.status = Status.Ready;
    }

    void OnGameStart()
    {
        this.status = Status.InGame;

        this.gameFieldBlock.SetActive(false);
        this.onGameStart.Invoke();
    }

    /// <summary>
    /// The guard makes this run once, even if SetWin and the HP check both fire. StoryEndStage is
    /// 1-based, hence the -1. Winning that Normal stage shows the comic, whose ComicEnd leads to
    /// HandleGameResult. Every other case goes to HandleGameResult directly. Both are delayed by
    /// gameEndDelayTime in scaled time.
    /// </summary>
    void OnGameEnd()
    {
        if (this.status < Status.GameEnd)
        {
            this.status = Status.GameEnd;

            foreach (GameObject obj in this.hideInGameEnd)
            {
                obj.SetActive(false);
            }

            this.onGameEnd.Invoke();

            this.weaponMgr.CalcEquipWeaponTime(string.Empty);

            if (gdata.nowPlayMode == PlayMode.Normal && gdata.nowStageNumber == ScriptableSingleton<GlobalSetting>.Instance.StoryEndStage - 1 && this.gameWin)
            {
                this.Invoke("ComicStart", this.gameEndDelayTime);
            }
            else
            {
                this.Invoke("HandleGameResult", this.gameEndDelayTime);
            }
        }
    }

    /// <summary>
    /// Below a ratio of 1, the threshold is that fraction of basic. From 1 upward, it is all of
    /// basic plus a share of extra. For example, with basic 1000 and extra 400, ratio 0.8 gives 800
    /// and ratio 1.5 gives 1000 + 200 = 1200.
    /// </summary>
    private int CalcStarScore(int basic, int extra, float starRatio)
    {
        int result = 0;
        if (starRatio < 1)
        {
            result = Mathf.FloorToInt(basic * starRatio);
        }
        else
        {
            result = basic + Mathf.FloorToInt(extra * (starRatio - 1));
        }
        return result;
    }

    private void ComicStart()
    {
        this.comicObj.SetActive(true);
    }

    public void ComicEnd()
    {
        this.comicObj.SetActive(false);
        HandleGameResult();
    }

    /// <summary>
    /// "fadeout" fades the BGM over comicFadeoutSec, and "latch" plays comicLatchSound. Any other
    /// key cancels a running fade and is played as a BGM key.
    /// </summary>
    public void ComicMusicHandler(string key)
    {
        if (key == "fadeout")
        {
            this.audioMgr.FadeOut(AudioChannel.BGM, this.comicFadeoutSec);
        }
        else if (key == "latch")
        {
            this.audioMgr.Play(comicLatchSound);
        }
        else
        {
            this.audioMgr.StopFadeOut();
            this.audioMgr.Play(key, AudioChannel.BGM, true);
        }
    }

    /// <summary>
    /// The order matters here. history is read before SetStageHistory overwrites it, so the token
    /// gain and new-record check compare against the old values. The history counters are added
    /// before UpdateAchieveHistory, so achievements see this session's numbers.
    /// </summary>
    void HandleGameResult()
    {
        this.status = this.gameWin ? Status.Win : Status.GameOver;

        StageHistory history = gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber);

        int starLevel = 0;
        int starLevelUpCount = 0;

        if (gdata.nowPlayMode == PlayMode.Challenge && gdata.GetHistoryRecord(HistoryRecordType.ChallengeWaveBest) < this.playerWaveClearNum)
        {
            gdata.SetHistoryRecord(HistoryRecordType.ChallengeWaveBest, this.playerWaveClearNum);
        }

        int star1score = CalcStarScore(this.stageScoreBasic, this.stageScoreStarExtra, gdata.stageCfg.ScoreStar1);
        int star2score = CalcStarScore(this.stageScoreBasic, this.stageScoreStarExtra, gdata.stageCfg.ScoreStar2);
        int star3score = CalcStarScore(this.stageScoreBasic, this.stageScoreStarExtra, gdata.stageCfg.ScoreStar3);
        // Stars are only scored on a win; a loss keeps starLevel 0.
        if (this.gameWin)
        {
            if (finalScore >= star3score)
            {
                starLevel = 3;
            }
            else if (finalScore >= star2score)
            {
                starLevel = 2;
            }
            else if (finalScore >= star1score)
            {
                starLevel = 1;
            }
            else
            {
                starLevel = 0;
            }

            // Tokens are paid only for stars above the stage's previous best. For example, an old
            // best of 1 and a new result of 3 give 2 tokens, and the clamp gives 0 when the result
            // is worse.
            if (gdata.nowPlayMode == PlayMode.Normal)
            {
                starLevelUpCount = Mathf.Clamp(starLevel - history.star, 0, 3);
                this.gdata.GameToken += starLevelUpCount;
                this.gdata.SetHistoryRecordAdd(HistoryRecordType.StarCount, starLevelUpCount);
            }
            this.gdata.SetHistoryRecordAdd(HistoryRecordType.WinCount, 1);
        }
        else
        {
            this.gdata.SetHistoryRecordAdd(HistoryRecordType.GameOverCount, 1);
        }

        gdata.SetHistoryRecordAdd(HistoryRecordType.UseGrenadeCount, weaponMgr.useGrenadeCount);
        gdata.SetHistoryRecordAdd(HistoryRecordType.UseNukeCount, weaponMgr.useNukeCount);
        gdata.SetHistoryRecordAdd(HistoryRecordType.UseTacticalmineCount, weaponMgr.useTacticalmineCount);

        gdata.SetHistoryRecordAdd(HistoryRecordType.CriticalKillCount, criticalKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.MonsterKillCount, monsterKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigHorseKillCount, bigHorseKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigAlpacaKillCount, bigAlpacaKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigBearKillCount, bigBearKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigRabbitKillCount, bigRabbitKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigIronKillCount, bigIronKillNum);

        Queue<SummaryUICtrl.AchieveRankUpData> rankupdata = new Queue<SummaryUICtrl.AchieveRankUpData>();
        UpdateAchieveHistory(ref rankupdata);

        // A percentage from 0 to 100.
        float critPer = this.CalcCriticalAccruacy();
        if (gdata.nowPlayMode == PlayMode.Normal)
        {
            bool unlockNextStage = false;

            // When a next stage exists, a win writes its history unlocked with zero score and
            // stars. A loss only reports whether it was already unlocked.
            if (gdata.nowStageNumber + 1 < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount)
            {
                if (this.gameWin)
                {
                    this.gdata.SetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber + 1, 0, 0, false);
                    unlockNextStage = true;
                }
                else
                {
                    unlockNextStage = !this.gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber + 1).locked;
                }
            }

            float starBonus =
                starLevel >= 3 ? gdata.stageCfg.Star3CoinBonus :
                starLevel >= 2 ? gdata.stageCfg.Star2CoinBonus :
                starLevel >= 1 ? gdata.stageCfg.Star1CoinBonus : 0;

            // Earned coins times (base + star bonus + CriticalN × critPer/100), rounded up to a
            // multiple of ten. For example, 230 coins with base 0.5, bonus 0.2, CriticalN 0.3 and
            // critPer 40 gives 230 × 0.82 = 188.6, which rounds to 189 and then to 190.
            int realCoinGet = CeilToTen(this.earnGameCoin * (gdata.stageCfg.BaseCoinBonusN + starBonus + gdata.stageCfg.CriticalN * critPer / 100));

            this.summaryUICtrl.SetFinalNormalMode(star1score, star2score, star3score, this.status == Status.Win, finalScore, starLevel,
                this.criticalKillNum, this.criticalKillAllNum, critPer,
                this.gameWin && finalScore > history.score,
                unlockNextStage,
                starLevelUpCount,
                rankupdata, realCoinGet, (gdata.stageCfg.BaseCoinBonusN + starBonus) * 100f, gdata.stageCfg.CriticalN * critPer);

            string gaStageName = "Stage" + (gdata.nowStageNumber + 1).ToString("d2");
            if (this.gameWin)
            {
                // realCoinGet goes to the summary on both outcomes but is added to GameCoin only
                // on a win.
                gdata.GameCoin += realCoinGet;
                GameAnalytics.NewDesignEvent(Common.StringJoin(":", gdata.nowPlayMode.ToString(), "StageWin", gaStageName + "Star"), starLevel);
                GameAnalytics.NewDesignEvent("NormalWinCriticalRate:" + gaStageName, critPer / 100f);
                float cf = 0;
                // Guards the division when no monster in this session could be critically killed.
                if (criticalKillAllNum > 0)
                    cf = (float)criticalKillNum / criticalKillAllNum;
                GameAnalytics.NewDesignEvent("NormalWinCriticalKill:" + gaStageName, cf);
                GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, gdata.nowPlayMode.ToString(), gaStageName, finalScore);
            }
            else
            {
                // The summary already received the real score. The zero applies only to the
                // analytics event and the stored stage history.
                finalScore = 0;
                GameAnalytics.NewDesignEvent(Common.StringJoin(":", gdata.nowPlayMode.ToString(), "StageLose", gaStageName + "Lose"));
                GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, gdata.nowPlayMode.ToString(), gaStageName, finalScore);
            }

            gdata.SetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber, finalScore, starLevel, false);
        }
        else
        {
            GameAnalytics.NewDesignEvent(Common.StringJoin(":", gdata.nowPlayMode.ToString(), "ClearWave" + this.playerWaveClearNum.ToString("d2")));
            GameAnalytics.NewProgressionEvent(this.gameWin ? GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete : GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, gdata.nowPlayMode.ToString(), this.finalScore);

            // The bonus ratio is chosen by the reached wave, clamped into the config range. For
            // example, NowWave 7 with 5 entries uses index 4. Challenge coins are paid whether the
            // player won or lost.
            int ci = Mathf.Clamp(this.monsterMgr.NowWave, 0, gdata.stageCfg.BonusCoinCfg.Count - 1);
            float ratio = gdata.stageCfg.BonusCoinCfg[ci];
            int coinget = CeilToTen(this.earnGameCoin * ratio);
            this.summaryUICtrl.SetFinalChallengeMode(this.status == Status.Win, this.finalScore, this.criticalKillNum, this.criticalKillAllNum, critPer,
                (finalScore > history.score),
                this.playerWaveClearNum, rankupdata, coinget, ratio * 100);
            gdata.GameCoin += coinget;

            gdata.SetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber, finalScore, starLevel, false);
        }

        adMgr.ShowBanner();

        this.GAEquipTimeEvent("pistol");
        this.GAEquipTimeEvent("shotgun");
        this.GAEquipTimeEvent("machinegun");
        this.GAEquipTimeEvent("minigun");
        this.GABulletEvent("grenade", this.weaponMgr.useGrenadeCount);
        this.GABulletEvent("nuke", this.weaponMgr.useNukeCount);
        this.GABulletEvent("tacticalmine", this.weaponMgr.useTacticalmineCount);
        GameAnalytics.NewDesignEvent("AllTimeCriticalRate", critPer / 100f);

        // Saves last, so every history, coin and achievement change above is persisted together.
        this.gdata.SaveBullet(this.weaponMgr.allWeapons);
        this.gdata.Save();
    }

    /// <summary>
    /// Rounds to the nearest int, then up to the next multiple of ten. For example, 188.6 gives 189
    /// and then 190, while 120 stays 120. A negative result has a remainder of 0 or less, so it is
    /// returned only rounded.
    /// </summary>
    private int CeilToTen(float f)
    {
        int ret = Mathf.RoundToInt(f);
        int last = ret % 10;
        if (last > 0)
        {
            ret += 10 - last;
        }
        return ret;
    }

    /// <summary>
    /// weapon must be a key of equipWeaponTime, because the indexer throws for a missing key. Zero
    /// time sends no event.
    /// </summary>
    private void GAEquipTimeEvent(string weapon)
    {
        float counter = this.weaponMgr.equipWeaponTime[weapon];
        if (counter > 0)
        {
            GameAnalytics.NewDesignEvent("WeaponEquip:" + weapon, counter);

        }
    }

    private void GABulletEvent(string weapon, int count)
    {
        if (count > 0)
        {
            GameAnalytics.NewDesignEvent("Bullet:" + weapon, count);
        }
    }

    /// <summary>
    /// Does nothing once the game has ended. gameWin is set before OnGameEnd so the comic-or-result
    /// branch sees the win.
    /// </summary>
    public void SetWin()
    {
        if (this.status < Status.GameEnd)
        {
            this.gameWin = true;

            OnGameEnd();
        }
    }

    /// <summary>
    /// Returns critical hits as a percentage of all hits. For example, 30 of 120 gives 25, and no
    /// hits gives 0.
    /// </summary>
    float CalcCriticalAccruacy()
    {
        int allHit = weaponMgr.hitWithCritical + weaponMgr.hitWithNoCritical;
        if (allHit > 0)
        {
            return (weaponMgr.hitWithCritical * 100f) / allHit;
        }
        return 0;
    }

    /// <summary>
    /// The label shows the wave being played, so after the first clear it reads "2".
    /// </summary>
    public void PlayerWaveClear()
    {
        playerWaveClearNum++;
        playerWaveUI.text = (playerWaveClearNum + 1).ToString();
    }

    /// <summary>
    /// Each achievement is checked once per result, so it can rise at most one level per session.
    /// BigSpender counts its history in units of 1000.
    /// </summary>
    void UpdateAchieveHistory(ref Queue<SummaryUICtrl.AchieveRankUpData> rankupdata)
    {
        CheckAchieve(AchievementType.BigSpender, ref rankupdata, 1000);
        CheckAchieve(AchievementType.Thankyou, ref rankupdata);
        CheckAchieve(AchievementType.StarsCollector, ref rankupdata);
        CheckAchieve(AchievementType.Veteran, ref rankupdata);
        CheckAchieve(AchievementType.Survivor, ref rankupdata);
        CheckAchieve(AchievementType.RiseUp, ref rankupdata);
        CheckAchieve(AchievementType.Shootthemup, ref rankupdata);
        CheckAchieve(AchievementType.GrenadeDozer, ref rankupdata);
        CheckAchieve(AchievementType.NukeDozer, ref rankupdata);
        CheckAchieve(AchievementType.MineDozer, ref rankupdata);
        CheckAchieve(AchievementType.PistolMaster, ref rankupdata);
        CheckAchieve(AchievementType.ShotgunMaster, ref rankupdata);
        CheckAchieve(AchievementType.MachinegunMaster, ref rankupdata);
        CheckAchieve(AchievementType.MinigunMaster, ref rankupdata);
        CheckAchieve(AchievementType.GrenadeMaster, ref rankupdata);
        CheckAchieve(AchievementType.NukeMaster, ref rankupdata);
        CheckAchieve(AchievementType.TacticalmineMaster, ref rankupdata);
        CheckAchieve(AchievementType.GateHPMaster, ref rankupdata);
        CheckAchieve(AchievementType.Terminator, ref rankupdata);
        CheckAchieve(AchievementType.KillingMachine, ref rankupdata);
        CheckAchieve(AchievementType.HorseHunter, ref rankupdata);
        CheckAchieve(AchievementType.AlpacaHunter, ref rankupdata);
        CheckAchieve(AchievementType.BearHunter, ref rankupdata);
        CheckAchieve(AchievementType.RabbitHunter, ref rankupdata);
        CheckAchieve(AchievementType.IronBreaker, ref rankupdata);
    }

    /// <summary>
    /// lv is both the number of levels reached and the index of the next level's config. A level is
    /// granted only while lv is below the level count and history / custom reaches that level's
    /// ConditionVal. The division is integer, so 2500 with custom 1000 counts as 2. The reward then
    /// follows the level's type.
    /// </summary>
    void CheckAchieve(AchievementType atype, ref Queue<SummaryUICtrl.AchieveRankUpData> rankupdata, int custom = 1)
    {
        HistoryRecordType histype = GameSaveData.GetRelatedHistoryRecordType(atype);
        int lv = gdata.GetAchieveLv(atype);
        AchievementConfig cfg = this.gcfg.GetAchieve(atype);
        if (lv < cfg.LevelCfg.Count &&
            gdata.GetHistoryRecord(histype) / custom >= cfg.LevelCfg[lv].ConditionVal)
        {
            this.gdata.SetAchieveLv(atype, lv + 1);

            AchievementLevelConfig lvCfg = cfg.LevelCfg[lv];

            rankupdata.Enqueue(new SummaryUICtrl.AchieveRankUpData(lv + 1, cfg.Title, lvCfg));

            switch (lvCfg.AchieveRewardType)
            {
                case RewardType.Normal:
                    this.gdata.GameCoin += lvCfg.Coin;
                    this.gdata.GameToken += lvCfg.Token;
                    break;

                case RewardType.DropCoin:
                    this.gdata.DropCoinBonus += lvCfg.SpVal;
                    break;

                case RewardType.AmmoDiscount:
                    this.gdata.AmmoDiscountBonus += lvCfg.SpVal;
                    break;

                default:
                    Log.W("miss Reward Type!");
                    break;
            }
        }
    }

    /// <summary>
    /// Every death, self-destructs included, raises the star reference scores. Only a kill that is
    /// not a self-destruct pays coins, score and counters and can drop items. onMonsterDead fires
    /// in both cases.
    /// </summary>
    public void MonsterDead(MonsterConfig monsterCfg, bool selfdestruct, bool criticalDead, Vector3 dropWorldPos)
    {
        this.stageScoreBasic += monsterCfg.Score;
        if (monsterCfg.CriticalKillLimit > 0)
        {
            this.criticalKillAllNum++;
            this.stageScoreStarExtra += monsterCfg.ScoreCriticalExtra;
        }

        if (!selfdestruct)
        {
            // DropCoinBonus scales the coin drop and the result is floored; for example, 15 coins
            // with a bonus of 0.2 gives 18. The coins go into GameCoin at once and into
            // earnGameCoin for the end bonus.
            int coinget = Mathf.FloorToInt(monsterCfg.Coin * (1 + gdata.DropCoinBonus));
            gdata.GameCoin += coinget;
            this.earnGameCoin += coinget;
            finalScore += monsterCfg.Score;
            monsterKillNum++;
            if (monsterCfg.Name.EndsWith("big"))
            {
                // Strips "big" and "e_" and lowercases, so a name like "e_bearbig" becomes "bear".
                // Names that match no case are counted nowhere.
                string bigname = monsterCfg.Name.Replace("big", string.Empty).Replace("e_", string.Empty).ToLower();
                switch (bigname)
                {
                    case "horse":
                        this.bigHorseKillNum++;
                        break;

                    case "alpaca":
                        this.bigAlpacaKillNum++;
                        break;

                    case "bear":
                        this.bigBearKillNum++;
                        break;

                    case "rabbit":
                        this.bigRabbitKillNum++;
                        break;

                    case "ironbear":
                        this.bigIronKillNum++;
                        break;
                }
            }

            if (criticalDead)
            {
                finalScore += monsterCfg.ScoreCriticalExtra;
                criticalKillNum++;
            }

            // A kill inside the window extends the chain. On the second kill (counter 1), the
            // first kill's held mass extra is paid retroactively. For example, A (extra 10) then B
            // (extra 20) within the window adds 10 + 20 to the score; the chain then holds 30 and
            // counter 2, which the UI shows.
            if (Time.time <= this.slaughterEndTime)
            {
                if (this.slaughterInTurnCounter == 1)
                {
                    finalScore += this.slaughterInTurnExtraScore;
                    this.slaughterNum++;
                }

                finalScore += monsterCfg.ScoreMassExtra;
                this.slaughterInTurnExtraScore += monsterCfg.ScoreMassExtra;
                this.slaughterNum++;
                this.slaughterInTurnCounter++;
                this.slaughterUI.SetSlaughter(this.slaughterInTurnCounter, this.slaughterInTurnExtraScore);
            }
            else
            {
                // A kill outside the window starts a new chain. Its mass extra is held back and
                // paid only if another kill follows in time.
                this.slaughterInTurnCounter = 1;
                this.slaughterInTurnExtraScore = monsterCfg.ScoreMassExtra;
            }
            // Every kill restarts the window from now.
            this.slaughterEndTime = Time.time + this.slaughterValidTime;

            UpdateScoreUI();

            // The drop waits 0.1 s of scaled time, so it is held back while paused.
            StartCoroutine(DelayDropItem(dropWorldPos, 0.1f));
        }

        onMonsterDead.Invoke();
    }

    IEnumerator DelayDropItem(Vector3 dropWorldPos, float t)
    {
        yield return new WaitForSeconds(t);
        this.dropMgr.Drop(dropWorldPos);
    }

    /// <summary>
    /// Returns the first band whose threshold the HP fraction reaches. For example, thresholds 70,
    /// 30 and 0 with 25/50 HP (0.5) give index 1. If none is reached it returns the last index,
    /// which is -1 for an empty list.
    /// </summary>
    int FindGateRatio()
    {
        float ratio = (float)this.gateNowHP / this.gateHP;
        for (int i = 0; i < this.gateRatioValue.Count; i++)
        {
            if (ratio >= this.gateRatioValue[i].ratio / 100f)
            {
                return i;
            }
        }
        return this.gateRatioValue.Count - 1;
    }

    /// <summary>
    /// HP is clamped at 0 here, but the game does not end here: UpdateBeh notices it on its next
    /// frame.
    /// </summary>
    public void HurtGate(int attack)
    {
        this.gateNowHP -= attack;
        if (this.gateNowHP <= 0)
            this.gateNowHP = 0;

        this.hurtEffect.gameObject.SetActive(true);
        this.hurtEffect.SetTrigger("gethurt");

        UpdateGateHPUI();
        this.gateShakeBeh.Shake(0f, 0f);
    }

    public void CureGate(int hp)
    {
        this.gateNowHP += hp;
        if (this.gateNowHP > this.gateHP)
            this.gateNowHP = this.gateHP;

        UpdateGateHPUI();
    }

    /// <summary>
    /// Depth grows with height above the target flag, taken modulo 1000. For example, 5 units above
    /// the flag gives (1 + 5) × 0.001 = 0.006. C# "%" keeps the sign, so positions below the flag
    /// get smaller values.
    /// </summary>
    public float CalcZByY(float y)
    {
        return (1 + (y - this.TargetFlag.position.y) % 1000) * 0.001f;
    }

    /// <summary>
    /// Plays the band's music when forced, or when it differs from the previous band's. At band 0
    /// the comparison is against an empty string, so a non-empty key there always plays.
    /// gateRatioIndex must already be valid. With music off, BGM is stopped instead.
    /// </summary>
    void UpdateBGM(bool musicForceChange = false, int oldIndex = 0)
    {
        if (GamePrefs.MusicSwitch)
        {
            if (musicForceChange || this.gateRatioValue[this.gateRatioIndex].music != (this.gateRatioIndex > 0 ? this.gateRatioValue[oldIndex].music : string.Empty))
            {
                this.audioMgr.Play(this.gateRatioValue[this.gateRatioIndex].music, AudioChannel.BGM, false);
            }
        }
        else
        {
            this.audioMgr.Stop(AudioChannel.BGM);
        }
    }

    private void UpdateGateHPUI()
    {
        // With a warning ratio of 0.3, 15/50 HP (exactly 0.3) already sets "hpnormal" to 2,
        // because only values strictly above the ratio count as normal.
        this.gateHPUI.value = (float)gateNowHP / this.gateHP;
        this.gateHPAni.SetInteger("hpnormal", gateHPUI.value > this.gateHPWarningRatio ? 1 : 2);
        int oldIndex = this.gateRatioIndex;
        this.gateRatioIndex = this.FindGateRatio();
        // The sprite and music change only when the band changes, so small hits inside one band do
        // not restart the music.
        if (this.gateRatioIndex != oldIndex)
        {
            gatePic.sprite = this.gateRatioValue[this.gateRatioIndex].pic;
            UpdateBGM(false, oldIndex);
        }
    }

    private void UpdateScoreUI()
    {
        this.scoreUI.SetNumber(this.finalScore, true);
    }

    /// <summary>
    /// Listens to GameData.GameCoinChanged; the change is shown animated.
    /// </summary>
    private void UpdateCoinUI()
    {
        this.coinUI.SetNumber(this.gdata.GameCoin, true);
    }

    /// <summary>
    /// selfDestroy is turned off so the object comes back through its end event. Discard removes
    /// that listener, so a reused object does not build up handlers.
    /// </summary>
    public Spurting GetSpurtingFromPool()
    {
        Spurting obj = spurtingPool.GetToUse<Spurting>(true);
        obj.selfDestroy = false;
        obj.onEndEvent.AddListener(delegate(int id)
        {
            DiscardSpurting(id);
        });
        return obj;
    }

    /// <summary>
    /// Resets the sorting order and the animation transform, which callers may have changed, before
    /// the object returns to the pool.
    /// </summary>
    public void DiscardSpurting(int gameObjectId)
    {
        Spurting obj = spurtingPool.GetUsing<Spurting>(gameObjectId);
        obj.sprite.sortingOrder = 0;
        obj.ani.transform.localPosition = new Vector3(0, 0, obj.ani.transform.localPosition.z);
        obj.ani.transform.localRotation = Quaternion.identity;
        obj.ani.transform.localScale = Vector3.one;

        obj.onEndEvent.RemoveAllListeners();
        spurtingPool.DiscardByKey(gameObjectId);
    }

    public CriticalKillUICtrl GetCriticalKillFromPool()
    {
        CriticalKillUICtrl obj = criticalkillPool.GetToUse<CriticalKillUICtrl>(true);
        obj.onEndEvent.AddListener(delegate(int id)
        {
            DiscardCriticalKill(id);
        });
        return obj;
    }

    public void DiscardCriticalKill(int gameObjectId)
    {
        CriticalKillUICtrl obj = criticalkillPool.GetUsing<CriticalKillUICtrl>(gameObjectId);
        obj.onEndEvent.RemoveAllListeners();
        criticalkillPool.DiscardByKey(gameObjectId);
    }

    /// <summary>
    /// Unlike the other pools, this one discards through the AnimEvent that the closure captures,
    /// not through an id. It also deactivates the object before returning it.
    /// </summary>
    public AnimEvent GetCriticalFromPool()
    {
        AnimEvent obj = criticalPool.GetToUse<AnimEvent>(true);
        obj.onAnimEnd.AddListener(delegate(string str)
        {
            DiscardCritical(obj);
        });
        return obj;
    }

    public void DiscardCritical(AnimEvent obj)
    {
        obj.onAnimEnd.RemoveAllListeners();
        obj.gameObject.SetActive(false);
        criticalPool.Discard(obj.gameObject);
    }

    public RemoteAttackBehaviour GetLaserFromPool()
    {
        RemoteAttackBehaviour obj = laserPool.GetToUse<RemoteAttackBehaviour>(true);
        obj.onBehEnd.AddListener(delegate(int id)
        {
            DiscardLaser(id);
        });
        return obj;
    }

    public void DiscardLaser(int gameObjectId)
    {
        RemoteAttackBehaviour obj = laserPool.GetUsing<RemoteAttackBehaviour>(gameObjectId);
        obj.onBehEnd.RemoveAllListeners();
        laserPool.DiscardByKey(gameObjectId);
    }

    public BulletFlyBeh GetBulletFlyFromPool()
    {
        BulletFlyBeh obj = bulletflyPool.GetToUse<BulletFlyBeh>(true);
        obj.onBehEnd.AddListener(delegate(int id)
        {
            DiscardBulletFly(id);
        });
        return obj;
    }

    public void DiscardBulletFly(int gameObjectId)
    {
        BulletFlyBeh obj = bulletflyPool.GetUsing<BulletFlyBeh>(gameObjectId);
        obj.onBehEnd.RemoveAllListeners();
        bulletflyPool.DiscardByKey(gameObjectId);
    }

    /// <summary>
    /// Monsters have no end event hook, so the caller must return them with DiscardMonster.
    /// </summary>
    public MonsterCtrl GetMonsterFromPool()
    {
        return this.monsterPool.GetToUse<MonsterCtrl>(true);
    }

    public void DiscardMonster(int gameObjectId)
    {
        this.monsterPool.DiscardByKey(gameObjectId);
    }

    /// <summary>
    /// Returns null for a monster key that Start did not load.
    /// </summary>
    public RuntimeAnimatorController GetMonsterAniCtrl(string monster)
    {
        RuntimeAnimatorController ctrl = null;
        this.monsterAniCtrl.TryGetValue(monster, out ctrl);
        return ctrl;
    }

    /// <summary>
    /// Clicks on the language that is already on are ignored. The member name is parsed as a
    /// SystemLanguage name; if parsing throws, the GlobalSetting default language is used.
    /// </summary>
    public void OnClickSwitchLang(ObjectSwitch objSwitch)
    {
        if (objSwitch.IsOn)
            return;
        this.PlaySound("click");
        this.langMenu.SetOn(objSwitch);

        SystemLanguage lang = (SystemLanguage)ScriptableSingleton<GlobalSetting>.Instance.DefaultLanguage;
        try
        {
            lang = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), objSwitch.name);
        }
        catch (System.Exception)
        {
            Log.W("Switch Lang got exception!");
        }

        this.langMgr.LoadLangAssetAndUpdate(lang);
        this.bahamutBtn.SetActive(gdata.Lang == SystemLanguage.Chinese);
    }

    /// <summary>
    /// The member named "on", compared case-insensitively, turns auto-buy on, and the choice is
    /// saved at once.
    /// </summary>
    public void OnClickSwitchAutoBuyAmmo(ObjectSwitch objSwitch)
    {
        if (objSwitch.IsOn)
            return;
        this.PlaySound("click");
        this.autoBuyAmmoMenu.SetOn(objSwitch);
        this.gdata.AutoBuyAmmo = objSwitch.name.ToLower() == "on";
        this.gdata.Save();
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Adds a new UniWebView component on each call and shows it only after OnWebViewLoadComplete
    /// succeeds. The top inset scales the close button's height from a 1920-pixel reference; for
    /// example, 120 on a 1280-pixel screen gives 80.
    /// </summary>
    public void OpenWebView(string url)
    {
        uniWebViewObj.SetActive(true);
        webViewCloseBtn.SetActive(true);
        adMgr.HideBanner();

        UniWebView webView = uniWebViewObj.AddComponent<UniWebView>();
        webView.OnLoadComplete += OnWebViewLoadComplete;
        webView.OnWebViewShouldClose += OnWebViewShouldClose;
        webView.url = url;
        webView.insets.top = this.CalcWebViewInsetTop(this.webViewCloseBtn.GetComponent<RectTransform>().sizeDelta.y);
        webView.loadOnStart = true;
        webView.immersiveMode = false;
    }

    /// <summary>
    /// Runs the same hide-and-banner step as a requested close, then unsubscribes and destroys the
    /// component.
    /// </summary>
    public void ManualDestroyWebView()
    {
        UniWebView webView = uniWebViewObj.GetComponent<UniWebView>();
        OnWebViewShouldClose(webView);
        webView.OnLoadComplete -= OnWebViewLoadComplete;
        webView.OnWebViewShouldClose -= OnWebViewShouldClose;
        Destroy(webView);
    }
    
    int CalcWebViewInsetTop(float uih)
    {
        return (int)(uih * Screen.height / 1920f);
    }

    void OnWebViewLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
            webView.Show();
            webView.ShowToolBar(false);
        }
        else
        {
            Log.W("Something wrong in webview loading: " + errorMessage);
            ManualDestroyWebView();
        }
    }

    /// <summary>
    /// Returning true lets the web view close. The object is hidden and the banner comes back.
    /// </summary>
    bool OnWebViewShouldClose(UniWebView webView)
    {
        uniWebViewObj.SetActive(false);
        adMgr.ShowBanner();
        return true;
    }

    public void DebugKeyAddCoin(int add)
    {
        this.gdata.GameCoin = this.gdata.GameCoin + add;
        this.coinUI.SetNumber(this.gdata.GameCoin, false);
    }

    public void DebugKeyAddToken(int add)
    {
        this.gdata.GameToken = this.gdata.GameToken + add;
    }

    public void DebugKeyUnlockAll()
    {
        for (int i = 0; i < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount; ++i)
        {
            this.gdata.SetStageHistory(PlayMode.Normal, i, 0, 0, false);
        }
    }

    /// <summary>
    /// Logs one CSV row per Challenge wave. eachWaveCoinBase is a running total across waves and is
    /// never reset. Each monster entry in a wave's pop-group sections counts once. BonusCoinCfg
    /// needs at least as many entries as there are waves.
    /// </summary>
    public void DebugKeyCalcZombieBonus()
    {
        if (gdata.nowPlayMode == PlayMode.Challenge)
        {
            StringBuilder result = new StringBuilder("wave,earnMax,coinBonus,total,,this wave mobs");
            List<WaveConfig> list = gdata.stageCfg.WaveCfgList;
            int eachWaveCoinBase = 0;
            Dictionary<string, int> tempWaveMobs = new Dictionary<string, int>();
            int counter = 0;
            foreach (WaveConfig cfg in list)
            {
                ++counter;
                tempWaveMobs.Clear();
                foreach (string groupName in cfg.PopGroups)
                {
                    PopGroupConfig pgCfg = gcfg.GetPopGroup(groupName);
                    foreach (List<string> monsters in pgCfg.Sections)
                    {
                        foreach (string mons in monsters)
                        {
                            if (!tempWaveMobs.ContainsKey(mons))
                            {
                                tempWaveMobs[mons] = 1;
                            }
                            else
                            {
                                tempWaveMobs[mons]++;
                            }
                        }
                    }
                }
                StringBuilder mobdetail = new StringBuilder();
                foreach (var kv in tempWaveMobs)
                {
                    MonsterConfig monCfg = gcfg.GetMonster(kv.Key);
                    if (monCfg != null)
                    {
                        eachWaveCoinBase += monCfg.Coin * kv.Value;
                        mobdetail.Append("," + monCfg.Name + ":" + kv.Value);
                    }
                }
                // For example, with a running base of 340 and a ratio of 0.5, 170 is already a
                // multiple of ten, so the row reads 340,170,510.
                int eachWaveCoinBonus = CeilToTen(eachWaveCoinBase * gdata.stageCfg.BonusCoinCfg[counter - 1]);
                result.Append("\n" + counter + "," + eachWaveCoinBase + "," + eachWaveCoinBonus + "," + (eachWaveCoinBase + eachWaveCoinBonus) + "," + mobdetail.ToString());
            }
            Log.L(result.ToString());
        }
        else
        {
            Log.L("Not in Suvival Mode. ignore.");
        }
    }
}
