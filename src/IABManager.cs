/*
 * Connects the game to the Soomla in-app purchase store. Start builds the store asset from
 * iapSource and initializes the store, while OnEnable and OnDisable attach and detach handlers on
 * StoreEvents. The handlers record when the store is ready, keep a price-sorted copy of the market
 * items and, after a purchase, credit game coins, save, and report revenue to analytics. Each
 * purchase start raises OnIABStart and each outcome raises OnIABEnd, and every one passes a
 * message key to OnIABMessage listeners.
 */
using UnityEngine;
using System.Collections.Generic;
using Soomla;
using Soomla.Store;
using UnityEngine.Events;

public class IABManager : MonoSingleton<IABManager> {
	const string iapSource = "Configs/iab";

	public delegate void IABMessageEvent(string message);
	public event IABMessageEvent OnIABMessage;

	[SerializeField, ReadOnly]
	bool storeInitial = false;
	public bool StoreInitial
	{
		get{ return storeInitial; }
		private set{ storeInitial = value; }
	}

	[SerializeField, ReadOnly]
	bool serviceOn = false;
	public bool ServiceOn
	{
		get{ return serviceOn; }
		private set{ serviceOn = value; }
	}

	public CosmoIABAsset cosmoIABAsset = null;
	public List<MarketItem> marketItems = new List<MarketItem>();

	public UnityEvent OnIABStart = new UnityEvent();
	public UnityEvent OnIABEnd = new UnityEvent();

	void Awake()
	{
		// Keeps the object alive across scene loads, so its store event subscriptions are not
		// dropped when the scene changes.
		DontDestroyOnLoad(gameObject);
	}

	void OnEnable()
	{
		// StoreEvents members are static, so every subscription here is paired with a removal in
		// OnDisable to stop calls reaching a disabled instance.
		StoreEvents.OnSoomlaStoreInitialized += 	OnSoomlaStoreInitialized;
		StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
		StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;

		StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;

	}

	void OnDisable()
	{
		StoreEvents.OnSoomlaStoreInitialized -= 	OnSoomlaStoreInitialized;
		StoreEvents.OnMarketItemsRefreshFinished -= OnMarketItemsRefreshFinished;
		StoreEvents.OnMarketPurchaseStarted -= OnMarketPurchaseStarted;
		StoreEvents.OnMarketPurchase -= OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;

		StoreEvents.OnUnexpectedErrorInStore -= OnUnexpectedErrorInStore;

	}

	void Start()
	{
		// The store is initialized in Start, after OnEnable has subscribed, so
		// OnSoomlaStoreInitialized can receive the initialized event.
		cosmoIABAsset = new CosmoIABAsset( iapSource );
		SoomlaStore.Initialize(cosmoIABAsset);
	}

	public void SetService(bool on)
	{
		// The store is called only when the state changes, so repeated SetService(true) calls
		// start the background service once.
		if (serviceOn != on) {
			serviceOn = on;
			if (serviceOn) {
				SoomlaStore.StartIabServiceInBg();
			} else {
				SoomlaStore.StopIabServiceInBg();
			}
		}
	}
	public void RefreshMarketItems()
	{
		SoomlaStore.RefreshMarketItemsDetails();
	}
	public void Buy(string productId, string payload)
	{
		SoomlaStore.BuyMarketItem(productId, payload);
	}
	public PurchasableVirtualItem GetItem(string productid)
	{
		return StoreInfo.GetPurchasableItemWithProductId(productid);
	}

	public void OnSoomlaStoreInitialized () {
		storeInitial = true;
	}
	/// <summary>
	/// Keeps the given list object itself and sorts it in place by ascending Price; for example,
	/// prices 2.99, 0.99 become 0.99, 2.99.
	/// </summary>
	public void OnMarketItemsRefreshFinished (List<MarketItem> items) {
		marketItems = items;
		marketItems.Sort((MarketItem a, MarketItem b) => {
			return a.Price.CompareTo(b.Price);

		});
	}

	void OnMarketPurchaseStarted(PurchasableVirtualItem pvi)
	{
		OnIABStart.Invoke();
		CallIABMessage("msg_purchaseStart");
	}

	public void OnMarketPurchase (PurchasableVirtualItem pvi, string payload , Dictionary<string,string> extra) {

		OnIABEnd.Invoke();
		VirtualCurrencyPack package = pvi as VirtualCurrencyPack;
		// Only currency packs with a positive amount are credited; any other item still raises
		// OnIABEnd and the purchased message.
		if( package != null && package.CurrencyAmount > 0 )
		{
			GameData data = GameData.Instance;
			data.GameCoin += package.CurrencyAmount;
			data.SetHistoryRecordAdd(HistoryRecordType.IAPCount, 1);
			// After GameCoin is credited, the same amount is removed from the store inventory for
			// that currency, and then the game data is saved.
			StoreInventory.TakeItem(package.CurrencyItemId , package.CurrencyAmount);
			data.Save();


			MarketItem mItem = null;
			// A linear search matches ProductId against the purchased ItemId; with no match, a
			// warning is logged and no analytics event is sent.
			foreach(MarketItem item in marketItems)
			{
				if( item.ProductId == pvi.ItemId )
				{
					mItem = item;
					break;
				}
			}
			if( mItem == null ) {
				Log.W("[OnMarketPurchase] find market item error! itemid: " + pvi.ItemId );
			}else{
				// Integer division turns micros into whole units and drops the fraction; for
				// example, 2990000 micros becomes 2.
				GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(mItem.MarketCurrencyCode , (int)( mItem.MarketPriceMicros / 1000000 ) , package.CurrencyItemId , pvi.ItemId , Application.loadedLevelName );
			}
		}

		CallIABMessage("msg_purchased");
	}

	void OnMarketPurchaseCancelled(PurchasableVirtualItem pvi)
	{
		OnIABEnd.Invoke();
		CallIABMessage("msg_purchaseCancel");
	}

	public void OnUnexpectedErrorInStore(string message) {

		Log.W("UnexpectedErrorInStore:\n" + message);
		OnIABEnd.Invoke();
		CallIABMessage("msg_purchaseError");
	}

	void CallIABMessage(string msg)
	{
		if (OnIABMessage != null) {
			OnIABMessage(msg);
		}
	}
}
