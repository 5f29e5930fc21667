// Stand-in for the game's ad service, not the real thing: there is no ad network; the banner is only a flag and no interstitial ever loads.
using UnityEngine;
using UnityEngine.Events;

public class AdMgr : MonoBehaviour {
    static AdMgr instance;
    public static AdMgr Instance {
        get {
            if (!instance) instance = FindObjectOfType<AdMgr>();
            return instance;
        }
    }

    public UnityEvent onInterstitialClosed = new UnityEvent();
    public UnityEvent onInterstitialFailedToLoad = new UnityEvent();
    public bool BannerShown { get; private set; }
    // No banner is drawn, so it takes no room.
    public float AdHeight { get { return 0f; } }

    void Awake() {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Initial() { Debug.Log("AdMgr: no ad network"); }
    public void ShowBanner() { BannerShown = true; }
    public void HideBanner() { BannerShown = false; }
    public bool RequestInterstitial() { return false; }
}
