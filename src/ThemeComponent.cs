/*
 * Lists the themes in two modes. InitAsFree lets the player pick one theme to unlock at no cost
 * and hides the back and buy-all buttons. Init lets them switch to unlocked themes, buy locked
 * ones by IAP or coins, or buy all. In both modes, themes that have a button but are absent from
 * GameSettings.themes get the soon state, and each choice is handed to UIController with the theme
 * name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixnonia;
using DG.Tweening;

public class ThemeComponent : GenericMenuViewComponent {
	public UIPanel panel;
	public UIGrid grid;

	public UILabel lbl_title;

	public List<ThemeComponent_Btn> l_btns;

	public ThemeComponent_Btn btn_buyAll;

	public GenericMenuViewBtn btn_back;
	public GameObject go_back;
	public GameObject go_free;

	[Space(20F)]
	public Transform trans_panel_org;
	public Transform trans_top;
	public Transform trans_bottom;

	public void InitAsFree(){
		lbl_title.text = Localization.Get("startSelectingTheme");
		for(int i = 0; i < l_btns.Count; i++){
			// Declared inside the loop so each callback captures its own theme name.
			string s = l_btns[i].s_theme;
			if (!GameSettings.themes.Contains(s)) {
				Debug.Log("Not contains: " + s);
				l_btns[i].InitSoon();
			} else {
				Debug.Log("Contains: " + s);
				l_btns[i].InitSelect(()=>{
					SelectThemeFree(s);
				});
			}

		}
		Utils.SetActive (go_free, true);
		btn_buyAll.gameObject.SetActive (false);
		grid.repositionNow = true;
		
		go_back.SetActive (false);
	}

	public void Init(){
		lbl_title.text = Localization.Get("selectingTheme");
		for(int i = 0; i < l_btns.Count; i++){
			string s = l_btns[i].s_theme;
			if (!GameSettings.themes.Contains(s)) {
				Debug.Log("Not contains: " + s);
				l_btns[i].InitSoon();
			} else {
				Debug.Log("Contains: " + s);
				if(PlayerData.Instance.IsThemeUnlocked(s)){
					l_btns[i].InitSelect(()=>{
						SelectTheme(s);
					});
				}else{
					Debug.Log("Not owned: " + s);
					l_btns[i].InitBuy(()=>{
						BuyWithIap(s);
					},()=>{
						BuyWithCoin(s);
					});
				}
			}

		}
		Utils.SetActive (go_free, false);
		// Buy-all is offered only while PlayerData.b_allTheme is false.
		if (!PlayerData.Instance.b_allTheme) {
			btn_buyAll.gameObject.SetActive(true);
			btn_buyAll.InitBuyAll(BuyAll);
		} else {
			btn_buyAll.gameObject.SetActive(false);
		}
		
		go_back.SetActive (true);
		grid.repositionNow = true;
	}

	/// <summary>
	/// Calls Bought on every button and then rebuilds them all with Init, so the new ownership
	/// shows.
	/// </summary>
	public void BoughtTheme(){
		for(int i = 0; i < l_btns.Count; i++){
				l_btns[i].Bought();
		}
		Init ();
	}

	#region implemented abstract members of GenericMenuViewComponent

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();


		btn_back.SetCallback (()=>{
			UIController.Instance.Back();
		});

		Utils.ResetScroll (panel);
	}

	protected override void OnBeginShowStartTweens ()
	{
		base.OnBeginShowStartTweens ();

		// Converts the top and bottom markers into the local space of the panel origin and fits
		// the clip region between them, keeping its x and width. For example, top y 300 and bottom
		// y -200 give centre y 50 and height 500.
		Vector3 v3_top = trans_panel_org.InverseTransformPoint (trans_top.position);
		Vector3 v3_bottom = trans_panel_org.InverseTransformPoint (trans_bottom.position);
		
		Vector3 v3_center = (v3_top + v3_bottom) * 0.5f;
		float f_sizeY = v3_top.y - v3_bottom.y;

		panel.baseClipRegion = new Vector4 (panel.baseClipRegion.x, v3_center.y, panel.baseClipRegion.z, f_sizeY);
	}
	#endregion

	private void SelectThemeFree (string _s)
	{
		UIController.Instance.Theme_UnlockFree (_s);
	}

	private void SelectTheme (string _s)
	{
		UIController.Instance.Theme_Change (_s, true);
	}

	private void BuyWithIap (string _s)
	{
		UIController.Instance.Theme_Buy_IAP (_s);
	}

	private void BuyWithCoin (string _s)
	{
		UIController.Instance.Theme_Buy_Coin (_s);
	}

	private void BuyAll ()
	{
		UIController.Instance.Theme_Buy_All ();
	}

	public void LateUpdate(){
		// On the back key, removes the top view through RemoveViewOnTop rather than Back.
		if(UIController.Instance != null && UIController.Instance.LateUpdate_BackBtn(UIView.Theme)){
			UIController.Instance.RemoveViewOnTop();
		}
	}
}
