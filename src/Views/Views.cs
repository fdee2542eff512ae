/*
 * Menu and game-flow views: the top bar, the achievement list, theme buttons, game over, result
 * and the multiplayer screens. Most views bind their buttons to UIController methods in
 * OnBeginShow, so the bindings are renewed on every showing; TopComponent binds its buttons once,
 * in Start. AchievementComponent rebuilds one row per AchievementController profile on each
 * showing and refreshes the rows after a claim. GameOverComponent waits f_wait seconds on a
 * DOTween sequence, then switches to Result, but only if GameOver is still the current view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Ixnonia;

/// <summary>
/// The bar over the title and the game: gems, settings, shop, achievements and gift code.
/// </summary>
public class TopComponent : GenericMenuViewComponent {
	public UILabel lbl_coins;
	public GenericMenuViewBtn btn_settings;
	public GenericMenuViewBtn btn_shop;
	public GenericMenuViewBtn btn_ach;
	public GenericMenuViewBtn btn_gift;

	protected override void Start ()
	{
		base.Start ();
		// Bound once in Start, not on each showing.
		btn_settings.SetCallback (() => UIController.Instance.AddViewOnTop(UIView.Settings));
		btn_shop.SetCallback (() => UIController.Instance.AddViewOnTop(UIView.IAP));
		btn_ach.SetCallback (UIController.Instance.Achievement);
		btn_gift.SetCallback (() => UIController.Instance.AddViewOnTop(UIView.Gift_Code));
	}

	public override void Update(){
		base.Update();
		// The gem label copies PlayerData every frame only while comp_game's
		// f_nonGemAutoUpdateInterval is zero or less. While it is positive, the text is left as it
		// was.
		if (UIController.Instance.comp_game.f_nonGemAutoUpdateInterval <= 0) {
			lbl_coins.text = PlayerData.Instance.i_coins.ToString();
		}
	}
}

public class AchievementRow : MonoBehaviour {
	public UILabel lbl_name;
	public UILabel lbl_progress;
	public GenericMenuViewBtn btn_claim;
	/// <summary>
	/// Links the row to its achievement profile and is used for lookups.
	/// </summary>
	public string ID;
}

/// <summary>
/// Lists the achievements; a completed one can be claimed.
/// </summary>
public class AchievementComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_close; }
	}

	public UIGrid grid;
	public AchievementRow prefab_row;
	public GenericMenuViewBtn btn_close;

	List<AchievementRow> l_rows = new List<AchievementRow>();

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		// Rows from the last showing are destroyed and the list is cleared, so UpdateRows only
		// touches the new rows.
		NGUITools.DestroyChildren (grid.transform);
		l_rows.Clear ();
		prefab_row.gameObject.SetActive (false);
		foreach (var p in AchievementController.Instance.l_profiles) {
			AchievementRow row = grid.transform.InstantiateTo<AchievementRow> (prefab_row, true);
			row.ID = p.ID;
			row.lbl_name.text = Localization.Get("ach_" + p.ID);
			// Since C# 5 each foreach pass has its own p, so every button claims its own
			// achievement.
			row.btn_claim.SetCallback (() => UIController.Instance.Ach_Claim(p.ID));
			l_rows.Add (row);
		}
		UpdateRows ();
		grid.repositionNow = true;
		btn_close.SetCallback (UIController.Instance.Back);
	}

	void UpdateRows(){
		foreach (AchievementRow row in l_rows) {
			// For example, progress 3 against an i_target of 10 shows "3/10". The claim button is
			// visible only while HasCompleted is true.
			row.lbl_progress.text = AchievementController.Instance.GetProgress(row.ID) + "/" + AchievementController.Instance.GetProfile(row.ID).i_target;
			row.btn_claim.gameObject.SetActive (AchievementController.Instance.HasCompleted(row.ID));
		}
	}

	public void ClaimedAchievement(string _id){
		// Refreshes every row, not only the claimed one.
		UpdateRows ();
	}

	public Vector3 TrailPosition(string _id){
		AchievementRow row = l_rows.Find(x => x.ID == _id);
		// Falls back to the view's own position when no row has the id.
		return row != null ? row.btn_claim.transform.position : transform.position;
	}
}

public class ThemeComponent_Btn : MonoBehaviour {
	public string s_theme;
	public UILabel lbl_name;
	public UILabel lbl_price;
	public GameObject go_soon;
	public GameObject go_owned;
	public GenericMenuViewBtn btn_select;
	public GenericMenuViewBtn btn_iap;
	public GenericMenuViewBtn btn_coin;

	void Set(bool _soon, bool _select, bool _buy){
		// An empty s_theme marks the all-themes entry: its name key is "allThemes", and it never
		// shows a coin button.
		lbl_name.text = Localization.Get(string.IsNullOrEmpty(s_theme) ? "allThemes" : "theme_" + s_theme);
		go_soon.SetActive (_soon);
		// The owned mark appears only in select mode, and only for the current theme.
		go_owned.SetActive (_select && ThemeController.Instance.s_theme == s_theme);
		btn_select.gameObject.SetActive (_select);
		btn_iap.gameObject.SetActive (_buy);
		btn_coin.gameObject.SetActive (_buy && !string.IsNullOrEmpty(s_theme));
		lbl_price.gameObject.SetActive (_buy);
	}

	public void InitSoon(){
		Set(true, false, false);
	}

	public void InitSelect(Action _a){
		Set(false, true, false);
		btn_select.SetCallback (_a);
	}

	public void InitBuy(Action _iap, Action _coin){
		Set(false, false, true);
		btn_iap.SetCallback (_iap);
		btn_coin.SetCallback (_coin);
		// The coin price comes from GameSettings, the same for every theme.
		lbl_price.text = GameSettings.Instance.i_cost_theme.ToString();
	}

	public void InitBuyAll(Action _a){
		Set(false, false, true);
		btn_iap.SetCallback (_a);
		CN_PB.Product p = IAPController.GetInstance().getProductByIAPID("bundle_theme_all");
		// The price stays blank when the product is not found.
		lbl_price.text = p != null ? p.metadata.localizedPriceString : string.Empty;
	}

	public void Bought(){
		// Only refreshes the owned mark; the buttons keep their current layout.
		go_owned.SetActive (ThemeController.Instance.s_theme == s_theme);
	}
}

/// <summary>
/// Shows the final board for a moment, then the result.
/// </summary>
public class GameOverComponent : GenericMenuViewComponent {
	public float f_wait = 1.5f;

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		// The sequence is neither stored nor given an id, so a new one starts on each showing.
		DOTween.Sequence().AppendInterval(f_wait).AppendCallback(() => {
			// Skips the switch if another view replaced GameOver during the wait.
			if (UIController.Instance.currentViewEnum == UIView.GameOver) {
				UIController.Instance.RemoveAllViews();
				UIController.Instance.AddViewOnTop(UIView.Result, false, false);
			}
		});
	}
}

public class ResultComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_home; }
	}

	public UILabel lbl_score;
	public UILabel lbl_best;
	public GenericMenuViewBtn btn_home;
	public GenericMenuViewBtn btn_retry;

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		lbl_score.text = GameController.Instance.i_score.ToString();
		lbl_best.text = PlayerData.Instance.i_hScore.ToString();
		btn_home.SetCallback (UIController.Instance.Result_Home);
		btn_retry.SetCallback (() => {
			// Read before Result_Retry runs, so the choice to call Title_New uses the state from
			// before the retry.
			bool trial = !string.IsNullOrEmpty(PlayerData.Instance.beforeTrialTheme);
			UIController.Instance.Result_Retry();
			if (!trial) {
				UIController.Instance.Title_New();
			}
		});
	}
}

public class MPComponent_Start : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_back; }
	}

	public GenericMenuViewBtn btn_search;
	public GenericMenuViewBtn btn_back;

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		btn_search.SetCallback (UIController.Instance.MP_StartSearch);
		btn_back.SetCallback (UIController.Instance.Title_ReturnMP);
	}
}

public class MPComponent_Search : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_cancel; }
	}

	public GenericMenuViewBtn btn_cancel;

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		btn_cancel.SetCallback (UIController.Instance.MP_CancelSearch);
	}
}

public class MPComponent_Result : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_home; }
	}

	public GenericMenuViewBtn btn_home;

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		btn_home.SetCallback (UIController.Instance.ResultMP_Home);
	}
}

public class MPComponent_Top : GenericMenuViewComponent {
	public float f_nonGemAutoUpdateInterval;
	public UILabel lbl_coin;
	public UILabel lbl_mpCoin;
}

public class MPComponent_Surv : GenericMenuViewComponent {
}

public class GalleryInfoComponent : GenericMenuViewComponent {
}
