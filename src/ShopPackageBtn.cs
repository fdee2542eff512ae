/*
 * Fills one bundle row from the bundle resource, the purchase info and the store product. This
 * includes the original price and a days-left counter for bundles the player has already bought.
 */
using UnityEngine;
using System;
using Ixnonia;
using DG.Tweening;

public class ShopPackageBtn : MonoBehaviour {
	public UITexture tex_title;
	public UISprite spr_title;
	public UILabel lbl_desc;

	[Space(20F)]
	public UILabel lbl_price;
	public GenericMenuViewBtn btn;
	public UILabel lbl_d;

	[Space(20F)]
	public GameObject go_orgPrice;
	public UILabel lbl_orgPrice;

	[Space(20F)]
	public GameObject go_counter;
	public UILabel lbl_counter;


	public void Init(InAppPurchaseInfo _info, CN_PB.Product _prod, Action _callback, bool _offer = false){
		var bundle = ResourceController.Instance.GetBundle (_info.ID);
		// Without a bundle resource the row keeps its prefab content and gets no click action.
		if (bundle == null) {
			return;
		}

		tex_title.mainTexture = bundle.tex;
		// The title sprite name is the bundle's base name plus a suffix for the current language.
		spr_title.spriteName = bundle.s_sprName + Utils.LangToSuffix (Localization.language);
		spr_title.MakePixelPerfect ();

		lbl_desc.text = Localization.Get(bundle.s_desc);

		lbl_price.text = _prod.metadata.localizedPriceString;
		btn.SetCallback (_callback);

		if (lbl_d != null) {
			lbl_d.text = _info.productIdentifier;
		}

		if(go_orgPrice != null && lbl_orgPrice != null){
			if(_prod.f_orgPrice <= 0){
				go_orgPrice.SetActive(false);
			} else {
				go_orgPrice.SetActive(true);
				lbl_orgPrice.text = _prod.metadata.localizedOrgPriceString;
			}
		}
		if(_prod.timeUntilExpiry != -1 && PlayerData.Instance.boughtBundleIDs.ContainsKey(_prod.id)){
			go_counter.SetActive(true);
			// Days left = max(0, expiry time - now in seconds) / 86400, rounded. For example,
			// 100000 seconds left gives 1.16, shown as 1. The counter is shown only when
			// timeUntilExpiry is not -1 and the product id is in the bought bundles.
			updateExpiryCounterTime(Mathf.RoundToInt(Mathf.Max(0f, PlayerData.Instance.boughtBundleIDs[_prod.id].expiryTime - (float)Utils.DateTimeToUnixTimestamp(DateTime.Now)) / 24f / 60f / 60f));
		}else{
			go_counter.SetActive(false);
		}
	}
	private void updateExpiryCounterTime(int days){
		lbl_counter.text = Localization.Get("timeLeft") + ": " + days + "天";
	}

	public void addListeners(){
	}

	public void removeListeners(){
	}

	void Awake(){
	}

	void Start(){
		addListeners();
	}

	void OnDestroy(){
		removeListeners();
	}

	void Update(){
	}

	[ContextMenu("Debug")]
	private void d_debug(){
	}
}
