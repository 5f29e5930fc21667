/*
 * Fills one coin-pack row of the shop with its icon, coin amount, price text and optional bonus
 * badge, and forwards a click to ShopCtrl.BuyItem with the stored product id. Initial must run
 * before OnBuyBtnClick, because it caches the audio manager and the shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCoinItemCtrl : MonoBehaviour {

    [SerializeField]
    private Image coinIconUI;
    [SerializeField]
    private Text coinNumberUI;
    [SerializeField]
    private Text realMoneyUI;
    [SerializeField]
    private GameObject bonusObj;
    [SerializeField]
    private Text bonusTextUI;
    [SerializeField]
    private Text buyBtnText;
    [SerializeField][ReadOnly]
    private string productid;

    private AudioMgr audioMgr;
    private ShopCtrl shopCtrl;

	public void Initial (Sprite sr, int _coinNumber, string _realmoney, string _productid, int bonus, ShopCtrl _shop, string buyText)
    {
        audioMgr = MonoSingleton<AudioMgr>.Instance;
        shopCtrl = _shop;

        productid = _productid;
        
        coinIconUI.sprite = sr;
        // Resizes the icon to its sprite's own size, so icons of different sizes keep their
        // proportions.
        coinIconUI.SetNativeSize();
        coinNumberUI.text = _coinNumber.ToString();
        realMoneyUI.text = _realmoney;

        // A bonus of zero or less hides the badge; a bonus of 20 shows "20%".
        if (bonus <= 0)
        {
            bonusObj.SetActive(false);
            bonusTextUI.text = string.Empty;
        }
        else
        {
            bonusObj.SetActive(true);
            bonusTextUI.text = bonus.ToString() + "%";
        }
        
        buyBtnText.text = buyText;
	}

    public void OnBuyBtnClick()
    {
        audioMgr.Play("click");
        // The product id from Initial is passed with an empty string as the second argument.
        shopCtrl.BuyItem(productid, string.Empty);
    }
}
