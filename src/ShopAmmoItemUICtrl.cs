/*
 * Drives one ammo row of the shop: it shows a weapon's current ammo, capacity, pack size and
 * price, and lets the player either buy an ammo pack or pay coins to unlock the weapon. Initial
 * must run first, since it caches the GameData, AudioMgr and ShopCtrl references and the row's
 * prices, and OnEnable refreshes the count only after that. The loaded scene decides where weapon
 * data lives: WeaponMgr in the "game" scene, FrontPage elsewhere, and outside "game" each purchase
 * is followed by gdata.Save. Results reach the player through shopCtrl.UpdateMessage and the
 * inspector-named sounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopAmmoItemUICtrl : MonoBehaviour {

    [SerializeField][Header("UI")]
    private Image ammoItemBg;
    [SerializeField]
    private Color lockStatusBgColor;
    [SerializeField]
    private Color unlockStatusBgColor;
    [SerializeField]
    private Image ammoItemIcon;
    [SerializeField]
    private IntegerRunner nowNumberUI;
    [SerializeField]
    private Text maxNumberUI;
    [SerializeField]
    private Text itemNumberUI;
    [SerializeField]
    private Text coinNumberUI;
    [SerializeField]
    private Text buyBtnText;
    [SerializeField]
    private Text unlockBtnText;
    [SerializeField]
    private Text lockedMsgText;
    [SerializeField]
    private string buyAmmoSound;
    [SerializeField]
    private string buyAmmoErrorSound;
    /// <summary>
    /// Objects shown only while the weapon is locked; unlockStatusInfo holds those shown only once
    /// it is unlocked, and UpdateLockStatus toggles both lists together.
    /// </summary>
    [SerializeField]
    private System.Collections.Generic.List<GameObject> lockStatusInfo = new System.Collections.Generic.List<GameObject>();
    [SerializeField]
    private System.Collections.Generic.List<GameObject> unlockStatusInfo = new System.Collections.Generic.List<GameObject>();

    [SerializeField][Header("Read Only Values")]
    [ReadOnly]
    private string weapon;
    [SerializeField]
    [ReadOnly]
    private int itemNumber;
    [SerializeField]
    [ReadOnly]
    private int coinNumber;
    /// <summary>
    /// Unlock price, shown in coinNumberUI while the weapon is locked; coinNumber is the ammo pack
    /// price shown once it is unlocked.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private int buyUnlockCoinNumber;

    /// <summary>
    /// Stays false until Initial runs, so OnEnable does not read weapon data before weapon and the
    /// singletons are set.
    /// </summary>
    private bool initial = false;

    private GameData gdata;
    private ShopCtrl shopCtrl;
    private AudioMgr audioMgr;

    public string Weapon
    {
        get { return weapon; }
    }

    void OnEnable()
    {
        // Re-enabling the row refreshes the count without the number effect, so ammo changed while
        // it was hidden shows up.
        if (initial == true)
            UpdateNowNumberUI(false);
    }

    public void Initial(string _weapon, int item_number, int coin_number, int buyunlockCoin_number, Sprite pic, ShopCtrl _shop, string buyText, string unlockText, string lockedText)
    {
        initial = true;

        gdata = MonoSingleton<GameData>.Instance;
        audioMgr = MonoSingleton<AudioMgr>.Instance;
        shopCtrl = _shop;

        weapon = _weapon;
        itemNumber = item_number;
        coinNumber = coin_number;
        buyUnlockCoinNumber = buyunlockCoin_number;

        ammoItemIcon.sprite = pic;
        itemNumberUI.text = itemNumber.ToString();
        var allWeapon = MonoSingleton<GlobalConfig>.Instance.GetAllWeapon();
        // The weapon's config supplies CarryMax, shown after a slash as the capacity, e.g. "/90"
        // beside the current count.
        var weaponcfg = allWeapon[weapon];
        maxNumberUI.text = "/" + weaponcfg.CarryMax.ToString();
        buyBtnText.text = buyText;
        unlockBtnText.text = unlockText;
        lockedMsgText.text = lockedText;


        // Both calls need weapon and gdata, which is why they come after the fields above are
        // assigned.
        UpdateNowNumberUI(false);
        UpdateLockStatus();
    }

    void UpdateLockStatus()
    {
        bool isunlock = gdata.IsWeaponUnlock(weapon);

        foreach(var go in lockStatusInfo)
            go.SetActive(!isunlock);
        foreach (var go in unlockStatusInfo)
            go.SetActive(isunlock);

        // The same price label serves both states: the ammo price once unlocked, the unlock price
        // while locked.
        if (isunlock == true)
        {
            coinNumberUI.text = coinNumber.ToString();
            ammoItemBg.color = unlockStatusBgColor;
        }
        else
        {
            coinNumberUI.text = buyUnlockCoinNumber.ToString();
            ammoItemBg.color = lockStatusBgColor;
        }

    }

    /// <summary>
    /// Returns whether an ammo purchase may go ahead; on refusal it already shows the message and
    /// plays the error sound, so callers act only on true. Coins are checked before capacity.
    /// </summary>
    bool CheckBtnEnable()
    {
        // Having exactly the price is enough: with 100 coins a 100-coin pack passes.
        if (coinNumber > gdata.GameCoin)
        {
            shopCtrl.UpdateMessage("msg_notEnoughCoin", false);
            audioMgr.Play(buyAmmoErrorSound);
            return false;
        }

        WeaponData weapondata;
        if (Application.loadedLevelName == "game")
            weapondata = MonoSingleton<WeaponMgr>.Instance.allWeapons[weapon];
        else
            weapondata = MonoSingleton<FrontPage>.Instance.allWeapons[weapon];

        // A negative LoadedMax counts loaded plus remaining bullets against CarryMax; otherwise
        // only remaining bullets count. With loaded 10, remain 70, pack 30 and CarryMax 100, the
        // first case refuses (110 > 100) and the second allows (100 is not above 100).
        if (weapondata.cfg.LoadedMax < 0)
        {
            if (weapondata.loadedBullet + weapondata.remainBullet + itemNumber > weapondata.cfg.CarryMax)
            {
                shopCtrl.UpdateMessage("msg_notCarryMore", false);
                audioMgr.Play(buyAmmoErrorSound);
                return false;
            }
        }
        else if (weapondata.remainBullet + itemNumber > weapondata.cfg.CarryMax)
        {
            shopCtrl.UpdateMessage("msg_notCarryMore", false);
            audioMgr.Play(buyAmmoErrorSound);
            return false;
        }

        return true;
    }

    public void OnBuyBtnClick()
    {
        if (CheckBtnEnable() == true)
        {
            shopCtrl.UpdateMessage("msg_itemPurchased", true);
            // Coins are deducted and the spend recorded before bullets are added.
            gdata.GameCoin -= coinNumber;
            gdata.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, coinNumber);
            if (Application.loadedLevelName == "game")
            {
                // In the game scene bullets go through WeaponMgr; elsewhere the FrontPage weapon
                // data takes them and the game data is saved.
                MonoSingleton<WeaponMgr>.Instance.AddBullet(weapon, itemNumber, false);
            }
            else
            {
                MonoSingleton<FrontPage>.Instance.allWeapons[weapon].AddBullet(itemNumber, false);
                gdata.Save();
            }
            // Passes true so the count change plays its effect, unlike the refreshes in OnEnable
            // and Initial.
            UpdateNowNumberUI(true);
            audioMgr.Play(buyAmmoSound);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BuyAmmo:" + weapon);
        }
    }

    public void OnBuyUnlockBtnClick()
    {
        // An already unlocked weapon makes the button do nothing, not even play a sound.
        if (gdata.IsWeaponUnlock(weapon) == false)
        {
            if (buyUnlockCoinNumber > gdata.GameCoin)
            {
                shopCtrl.UpdateMessage("msg_notEnoughCoin", false);
                audioMgr.Play(buyAmmoErrorSound);
            }
            else
            {
                shopCtrl.UpdateMessage("msg_weaponUnlock", true);

                gdata.GameCoin -= buyUnlockCoinNumber;
                gdata.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, buyUnlockCoinNumber);
                gdata.SetHistoryRecordAdd(HistoryRecordType.WeaponUnlockCount, 1);
                gdata.SetWeaponUnlock(weapon);

                // Called after SetWeaponUnlock so the row swaps to the unlocked objects, color and
                // ammo price.
                UpdateLockStatus();
                if (Application.loadedLevelName == "game")
                {
                    InGameMgr ingame = MonoSingleton<InGameMgr>.Instance;
                    // InGameMgr is told of the unlock only while InGame is true.
                    if (ingame.InGame == true)
                        ingame.OnUnlockWeapon(weapon);
                }
                else
                {
                    MonoSingleton<FrontPage>.Instance.OnUnlockWeapon(weapon);
                    gdata.Save();
                }

                audioMgr.Play(buyAmmoSound);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("WeaponUnlock:" + weapon);
            }
        }

    }

    /// <summary>
    /// In the game scene a negative LoadedMax shows loadedBullet, otherwise remainBullet; elsewhere
    /// the sum of both is shown. enableEffect is handed to IntegerRunner.SetNumber.
    /// </summary>
    void UpdateNowNumberUI(bool enableEffect)
    {
        if (Application.loadedLevelName == "game")
        {
            WeaponData weapondata = MonoSingleton<WeaponMgr>.Instance.allWeapons[weapon];
            nowNumberUI.SetNumber(weapondata.cfg.LoadedMax < 0 ? weapondata.loadedBullet : weapondata.remainBullet, enableEffect);
        }
        else
        {
            WeaponData weapondata = MonoSingleton<FrontPage>.Instance.allWeapons[weapon];
            nowNumberUI.SetNumber(weapondata.loadedBullet + weapondata.remainBullet, enableEffect);
        }
    }

}
