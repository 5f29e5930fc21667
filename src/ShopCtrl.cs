/*
 * Shows in-app purchase messages in a Text, coloured by outcome, and forwards purchases to
 * IABManager. It listens only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCtrl : MonoBehaviour {

    [SerializeField]
    private Text messageText;
    [SerializeField]
    private Color successColor = Color.white;
    [SerializeField]
    private Color failureColor = Color.red;

    // Kept so that OnDisable during a scene teardown never creates a new IABManager.
    private IABManager iabMgr;

    void OnEnable()
    {
        iabMgr = IABManager.Instance;
        // The handler is removed in OnDisable, so repeated enabling never adds a second handler.
        iabMgr.OnIABMessage += OnIABMessage;
    }

    void OnDisable()
    {
        if (iabMgr != null)
            iabMgr.OnIABMessage -= OnIABMessage;
        iabMgr = null;
    }

    void OnIABMessage(string message)
    {
        // Every message except these two keys counts as success.
        UpdateMessage(message, message != "msg_purchaseCancel" && message != "msg_purchaseError");
    }

    public void UpdateMessage(string langKey, bool success)
    {
        // The message is a language key, turned into text by LangMgr.
        messageText.text = LangMgr.Instance.GetText(langKey);
        messageText.color = success ? successColor : failureColor;
    }

    public void BuyItem(string productId, string payload)
    {
        IABManager.Instance.Buy(productId, payload);
    }
}
