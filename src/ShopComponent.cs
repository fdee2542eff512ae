/*
 * Shows the in-app purchase shop in two tabs, gems and bundles. _currentShopType picks the tab.
 * RefreshList destroys the table's children and makes one row per product id for that tab from the
 * hidden template buttons, and updateTypeButton colours the tab buttons to match. OnBeginShow does
 * not reset the tab field, so reopening the shop shows the last tab used. Each row's callback
 * passes its product identifier to UIController to start the purchase.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixnonia;
using DG.Tweening;
using Newtonsoft.Json;

public class ShopComponent : GenericMenuViewComponent {
	[Space(20F)]
	public UITable table;

	[Space(20F)]
	public ShopPackageBtn btn_bundle;
	public ShopBtn btn_IAP;

	[Space(20F)]
	public GameObject btn_AD;
	public UISprite spr_gem;

	[Space(20F)]
	public GenericMenuViewBtn btn_close;
	public GenericMenuViewBtn btn_type_gem;
	public GenericMenuViewBtn btn_type_pack;
	public UISprite uis_type_gem;
	public UISprite uis_type_pack;
	public Color c_selected;
	public Color c_deselected;


	private ShopType _currentShopType = ShopType.Gem;


	private void RefreshList(){
		NGUITools.DestroyChildren (table.transform);
	
		// Default bundle ids. The remote config value "shopIAP_bundle" replaces the whole list
		// when it is present, and that value must be a JSON array of strings.
		List<string> bundle_ids = new List<string>{
			"bundle_newbie",
			"bundle_daily",
			"bundle_monthly",
			"bundle_theme_all"
		};

		if (_currentShopType == ShopType.Pack) {
			var shopIAP_bundle = AppConfigController.GetInstance().getCustomData<string>("shopIAP_bundle");
			if(shopIAP_bundle != null){
				bundle_ids = JsonConvert.DeserializeObject<List<string>>(shopIAP_bundle);
			}
			for (int i = 0; i < bundle_ids.Count; i++) {
				// Bundles that GameUtils.CanShowBundle rejects are skipped, and no row is made for
				// them.
				if (GameUtils.CanShowBundle(bundle_ids[i])) {
					ShopPackageBtn btn_new = table.transform.InstantiateTo<ShopPackageBtn>(btn_bundle, true);

					var _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(bundle_ids[i]);
					var _prod = IAPController.GetInstance().getStoreKitProductByID(_info.ID);
					// _info is declared inside the loop, so each callback opens its own product.
					btn_new.Init(_info, _prod, () => {
						UIController.Instance.Shop_IAP_Bundle(_info.productIdentifier);
					}, _info.f_percent_off > 0);
				}
			}
		} else if (_currentShopType == ShopType.Gem) {
			var list_IAP_gem = new List<string> {
				"coinPack1",
				"coinPack2",
				"coinPack3",
				"coinPack4"
			};
			var shopIAP_gem = AppConfigController.GetInstance().getCustomData<string>("shopIAP_gem");
			if(shopIAP_gem != null){
				list_IAP_gem = JsonConvert.DeserializeObject<List<string>>(shopIAP_gem);
			}
			for(int i = 0; i < list_IAP_gem.Count; i++){
				var _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID (list_IAP_gem[i]);
				var _prod = IAPController.GetInstance().getStoreKitProductByID(_info.ID);
				// Gem packs with no matching store product are skipped, so the list can be shorter
				// than the id list.
				if (_prod == null) {
					continue;
				}
				ShopBtn btn_new = table.transform.InstantiateTo<ShopBtn>(btn_IAP, true);
				btn_new.Init (_info, _prod, () => {
					UIController.Instance.Shop_IAP(_info.productIdentifier);
				}, _info.f_percent_off > 0);
			}
		}


		// Asks the table to lay out the new rows on its next update.
		table.repositionNow = true;
	}

	/// <summary>
	/// Rebuilds the rows and scrolls back to the start. It expects the UIPanel to be on the table's
	/// direct parent.
	/// </summary>
	public void Refresh(){
		RefreshList ();
		Utils.ResetScroll (table.transform.parent.GetComponent<UIPanel> ());
	}

	#region implemented abstract members of GenericMenuViewComponent

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();

		spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
		spr_gem.MakePixelPerfect ();

		// The templates are hidden so that only their instantiated copies show.
		btn_AD.gameObject.SetActive (false);
		btn_IAP.gameObject.SetActive (false);
		btn_bundle.gameObject.SetActive (false);

		updateTypeButton ();
		RefreshList ();
		Utils.ResetScroll (table.transform.parent.GetComponent<UIPanel> ());

		btn_close.SetCallback (()=>{
			UIController.Instance.Back();
		});
		btn_type_gem.SetCallback (() => {
			updateShopType(ShopType.Gem);
		});
		btn_type_pack.SetCallback (() => {
			updateShopType(ShopType.Pack);
		});

	}
	#endregion


	/// <summary>
	/// Any value other than Gem or Pack leaves the tab and the rows unchanged, but the tab buttons
	/// are still recoloured.
	/// </summary>
	public void updateShopType(ShopType type){
		switch (type) {
		case ShopType.Gem:
			_currentShopType = ShopType.Gem;
			Refresh ();
			break;
		case ShopType.Pack:
			_currentShopType = ShopType.Pack;
			Refresh ();
			break;
		default:
			break;
		}
		updateTypeButton ();
	}

	public void updateTypeButton(){
		uis_type_gem.color = _currentShopType == ShopType.Gem ? c_selected : c_deselected;
		uis_type_pack.color = _currentShopType == ShopType.Pack ? c_selected : c_deselected;
	}

	public void LateUpdate () {
		if(!isShowing){
			return;
		}

		if(UIController.Instance == null){
			return;
		}
		if(UIController.Instance.LateUpdate_BackBtn(UIView.IAP)){
			UIController.Instance.Back();
		}
	}

	[ContextMenu("Debug")]
	private void d_debug(){
	}
}
