/*
 * Fills one gem pack row from the purchase info and the store product: the amount, the localized
 * price, the click action, the offer badges and the original price when there is one.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class ShopBtn : MonoBehaviour {
	public UISprite spr_gem;
	public UILabel lbl_gem;

	public UILabel lbl_price;
	public GenericMenuViewBtn btn;

	[Space(20F)]
	public GameObject go_offer;
	public GameObject go_offer2;
	public GameObject go_discount;
	public UILabel lbl_offerGem;
	public UILabel lbl_d;
	public UILabel lbl_orgPrice;

	public void Init(InAppPurchaseInfo _info, CN_PB.Product _prod, Action _callback, bool _offer = false){
		// Several widgets are optional per prefab, so each is filled only when it is assigned.
		if(spr_gem != null){
			spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
			spr_gem.MakePixelPerfect();
		}
		if(lbl_gem != null){
			lbl_gem.text = _info.amount.ToString();
		}
		lbl_price.text = _prod.metadata.localizedPriceString;
		btn.SetCallback (_callback);

		go_offer.SetActive (_offer);
		go_offer2.SetActive (_offer);

		if (lbl_offerGem != null) {
			lbl_offerGem.text = "+" + _info.amount;
		}

		if (lbl_d != null) {
			lbl_d.text = _info.productIdentifier;
		}

		if(go_discount != null && lbl_orgPrice != null){
			// An original price of zero or less means there is no discount, so the discount block
			// is hidden. Any positive value shows the block with the localized original price.
			if(_prod.f_orgPrice <= 0){
				go_discount.SetActive(false);
			} else {
				go_discount.SetActive(true);
				lbl_orgPrice.text = _prod.metadata.localizedOrgPriceString;
			}
		}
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
