/*
 * Runs the game's menus and in-game popups on top of the view stack inherited from its generic
 * base, so button handlers come down to AddViewOnTop, RemoveViewOnTop and RemoveAllViews calls.
 * Global components are read through UIController_Global on each access, while scene components
 * are serialized fields. Static game, purchase and power events are subscribed in OnEnable and
 * dropped in OnDisable; their handlers push views, queue headstart offers and trigger bundle
 * recommendations. Rewards such as gems, free powers and double-coin time are written into
 * PlayerData, saved with PlayerData.SaveAndWrite, and then shown through popups and gem trail
 * effects. UFO wheel outcomes come from seeded picks whose seeds and positions live in PlayerData,
 * so the sequence carries over between sessions.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Singleton reached through Instance, which OnEnable sets. Code that reads Instance before any
/// controller has been enabled gets null, and disabling the controller does not clear it.
/// </summary>
public class UIController : GenericMenuViewControllerEnum<UIView, UIBtn> {
	// In-Games
	[Space(100f)]
	public string s_pendingUFOIAP = string.Empty;

	/// <summary>
	/// Board view whose parent and shadow objects _onAddedView hides when the Start, GameOver or
	/// Result views are pushed.
	/// </summary>
	public TileViewController tileView;
	
	[Space(20f)]
	public GameComponent comp_game;
	public WheelComponent comp_wheel;
	public GalleryInfoComponent comp_gallery_info;
	[Space(10f)]
	public PopupComponent comp_popup;
	public PopupGemComponent comp_popup_gem;
	public UFOGemComponent comp_daily_reward;
	public UFOGemComponent comp_ufo_gem;
	public UFOIAPComponent comp_ufo_iap;
	public PopupRatingComponent comp_popup_rating;
	public PopupCommentComponent comp_popup_comment;
	
	// Global Components
	public TopComponent comp_top {
		get {
			// These getters keep no reference of their own, so each call returns whatever
			// UIController_Global.Instance holds at that moment.
			return UIController_Global.Instance.comp_top;
		}
	}
	public StartComponent comp_start {
		get {
			return UIController_Global.Instance.comp_start;
		}
	}
	public ShopComponent comp_IAP {
		get {
			return UIController_Global.Instance.comp_shop;
		}
	}
	public ThemeComponent comp_theme {
		get {
			return UIController_Global.Instance.comp_theme;
		}
	}
	public PopupPackageComponent comp_popup_bundle {
		get {
			return UIController_Global.Instance.comp_popup_bundle;
		}
	}
	// Single-Use Components
	public AchievementComponent comp_ach {
		get {
			return UIController_Global.Instance.comp_ach;
		}
	}
	// MultiPlayer Components
	public MPComponent_Surv comp_surv;
	public MPComponent_Top comp_mp_top;
	public MPComponent_Popup comp_popup_mp;
	public PopupGiftCodeComponent comp_gift_code {
		get {
			return UIController_Global.Instance.comp_gift_code;
		}
	}

	// Head Start Components
	public HeadstartComponent_Upgrade comp_headstart_up;
	public HeadstartComponent_DC comp_headstart_dc;
	public HeadstartComponent_Theme comp_headstart_theme;

	// UFO wheel rewards
	List<UFOReward> l_reward_AD = new List<UFOReward> {UFOReward.gem_1500, UFOReward.gem_1000, UFOReward.gem_2000, UFOReward.Renew, UFOReward.Upgrade, UFOReward.Swap, UFOReward.gem2_10m, UFOReward.gem2_30m};
	/// <summary>
	/// Aligned by index with l_reward_AD; nothing in this class reads it, since the seeded picks
	/// use the _real and _type lists.
	/// </summary>
	List<float> l_reward_AD_chance = new List<float> {1f, 1f, 1f, 0.5f, 0.5f, 0.3f, 0.3f, 0.1f};
	List<float> l_reward_AD_chance_sp = new List<float> {0.1f, 0.7f, 0.7f};
	/// <summary>
	/// Chance values aligned by index with l_reward_AD and passed to the seeded item pick. The gem
	/// entries carry 0 because GetUFOWheelReward picks gems on a separate branch: Renew 4, Upgrade
	/// 5, Swap 2, gem2_10m 3, gem2_30m 1.
	/// </summary>
	List<int> l_reward_AD_chance_real = new List<int> {0, 0, 0, 4, 5, 2, 3, 1};
	/// <summary>
	/// Chances for the Coin/Item split, in the order of l_types in GetUFOWheelReward: 3 for Coin
	/// and 2 for Item on the ad wheel.
	/// </summary>
	List<int> l_reward_AD_chance_type = new List<int> {3, 2};
	List<UFOReward> l_reward_free = new List<UFOReward> {UFOReward.gem_30, UFOReward.gem_40, UFOReward.gem_50, UFOReward.Remove, UFOReward.Rewind, UFOReward.Renew, UFOReward.Upgrade, UFOReward.Swap, UFOReward.gem2_3m, UFOReward.gem2_10m};
	List<float> l_reward_free_chance = new List<float> {1f, 1f, 1f, 0.5f, 0.5f, 0.2f, 0.1f, 0.05f, 0.2f, 0.05f};
	/// <summary>
	/// Item chances for the free wheel, aligned with l_reward_free: Remove 4, Rewind 4, Renew 3,
	/// Upgrade 2, Swap 2, gem2_3m 2, gem2_10m 1, with the three gem entries at 0.
	/// </summary>
	List<int> l_reward_free_chance_real = new List<int> {0, 0, 0, 4, 4, 3, 2, 2, 2, 1};
	/// <summary>
	/// Coin/Item split for the free wheel, 4 to 1, so coins come up far more often than on the ad
	/// wheel's 3 to 2.
	/// </summary>
	List<int> l_reward_free_chance_type = new List<int> {4, 1};

	// Controllers
	public UIController_MP uiMP {
		get {
			return UIController_MP.Instance;
		}
	}

	// Singleton of self
	public static UIController Instance {get; private set;}
	
	/// <summary>
	/// Instance is set before the global components are mirrored and the listeners attached, so
	/// event handlers that reach UIController.Instance find this object.
	/// </summary>
	void OnEnable() {
		Instance = this;
		RefreshGlobalComponents();
		addGameListeners();
	}
	
	/// <summary>
	/// Unsubscribes every static event added in OnEnable, so a disabled or destroyed controller
	/// stops reacting to game state and purchases.
	/// </summary>
	void OnDisable() {
		removeGameListeners();
	}
	
	protected override void Awake() {
		base.Awake();
		// Arms a one-shot bundle recommendation that _onFinishedShowView fires the first time the
		// Game or Start view finishes showing.
		b_rec_bundle = true;
	}
	
	protected override void Start() {
		base.Start();
		// A non-null result is logged as the analytics event name. OnApplicationPause repeats this
		// check when the app resumes.
		string notification = NotificationController.Instance.detectAndCancelAllNotification();
		if (notification != null) {
			AnalyticsController.LogEvent(notification);
		}
		AudioSet.playBGM("theme", false);
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
	}
	
	bool b_choosingChar;

	protected override void Update() {
		base.Update();
		// b_pressedBack stays true only for the frame in which Escape is pressed while no menu
		// tween runs; LateUpdate_BackBtn consumes it.
		if (Input.GetKeyDown(KeyCode.Escape) && CanClick()) {
			b_pressedBack = true;
		} else {
			b_pressedBack = false;
		}
		// While b_choosingChar is set, the Surv_Char view is closed as soon as the time controller
		// stops allowing character selection, and clearing the flag makes this happen once.
		if (b_choosingChar && !GameController.Instance.gc_time.CanSelectChar()) {
			b_choosingChar = false;
			RemoveAllViews(UIView.Surv_Char);
		}
		// Both timers are 1 s debounces set by Shop_WatchAD and Game_Clicked_Continue. They count
		// down by frame time and are clamped at 0 so the "> 0" checks read them as expired.
		if (f_shop_watchAd_invalidateTimer > 0f) {
			f_shop_watchAd_invalidateTimer -= Time.deltaTime;
			f_shop_watchAd_invalidateTimer = f_shop_watchAd_invalidateTimer < 0f ? 0f : f_shop_watchAd_invalidateTimer;
		}
		if (f_game_continue_invalidateTimer > 0f) {
			f_game_continue_invalidateTimer -= Time.deltaTime;
			f_game_continue_invalidateTimer = f_game_continue_invalidateTimer < 0f ? 0f : f_game_continue_invalidateTimer;
		}
	}

	/// <summary>
	/// Registers every view component of the global controller with this controller's view
	/// controller so those views can be pushed from here. It returns quietly when no global
	/// controller exists yet.
	/// </summary>
	public void RefreshGlobalComponents() {
		if (UIController_Global.Instance == null) {
			return;
		}
		for (int i = 0; i < UIController_Global.Instance.viewController.l_allMenuViewComponents.Count; i++) {
			viewController.SetMenuViewActive(UIController_Global.Instance.viewController.l_allMenuViewComponents[i]);
		}
	}
	
	/// <summary>
	/// Shows the Connecting overlay, then asks the store to restore purchases. On success
	/// Restore_Success sends the restored list to the server; each failure path removes the overlay
	/// and shows restoreFail.
	/// </summary>
	public void Settings_Restore() {
		AddViewOnTop(UIView.Connecting, false, false);
		IAPController.GetInstance().restoreCompletedTransactions(
			Restore_Success,
			() => {
				RemoveAllViews(UIView.Connecting);
				NewPopup(Localization.Get("restoreFail"));
			}
		);
	}

	private void Restore_Success() {
		ClientServerController.Instance.RestorePurchases(
			IAPController.GetInstance().l_restoredPurchases,
			() => {
				RemoveAllViews(UIView.Connecting);
				// Returns to the title before the success popup is added, so the popup sits on top
				// of the title view.
				uiMP.Game_ReturnTitle();
				NewPopup(Localization.Get("restoreSuccess"));
			},
			(i, s) => {
				RemoveAllViews(UIView.Connecting);
				NewPopup(Localization.Get("restoreFail"));
			}
		);
	}
	
	public void Title_Start() {
		// Without a save, a new game starts straight away, with the tutorial if it has never been
		// shown. With a save, the start component's continue prompt is shown instead.
		if (!GameController.Instance.gc_save.b_hasSave) {
			comp_game.Init(!PlayerData.Instance.b_showedTutorial, false, false);
			GameController.Instance.Play(!PlayerData.Instance.b_showedTutorial);
		} else {
			comp_start.ShowCont(true);
		}
		AnalyticsController.LogEvent("game_single_mode");
	}

	public void Title_New() {
		// When a trial theme has ended (beforeTrialTheme is set and trialTheme is cleared), the
		// previous theme is restored and the next trial is blocked for i_headstart_trialTheme_hr
		// hours. For example, 24 hours sets d_trialThemeTime to now + 86400 s. This branch only
		// resets and does not call Play.
		if (!string.IsNullOrEmpty(PlayerData.Instance.beforeTrialTheme) && string.IsNullOrEmpty(PlayerData.Instance.trialTheme)) {
			Theme_Change(PlayerData.Instance.beforeTrialTheme, false);
			PlayerData.Instance.beforeTrialTheme = null;
			PlayerData.Instance.d_trialThemeTime = TimeController.Instance.d_currentTime + GameSettings.Instance.i_headstart_trialTheme_hr * 3600;
			GameController.Instance.Reset(true);
		} else {
			GameController.Instance.Reset(true);
			comp_game.Init(!PlayerData.Instance.b_showedTutorial, false, false);
			GameController.Instance.Play(!PlayerData.Instance.b_showedTutorial);
			AnalyticsController.LogEvent("game_single_mode");
		}
	}

	public void Title_Continue() {
		// Continues the saved game: the game component is set up without tutorial or multiplayer,
		// and Play(false) skips the tutorial.
		comp_game.Init(false, false, false);
		GameController.Instance.Play(false);
	}
	
	public void Title_Tutorial() {
		comp_game.Init(true, true, false);
		GameController.Instance.Play(true);
	}
	
	public void Title_Theme() {
		comp_theme.Init();
		AddViewOnTop(UIView.Theme, true, false);
	}
	
	bool b_rec_bundle;
	/// <summary>
	/// Offers the bundle the player lacks next, at most once every 3 days (from the creation time
	/// on).
	/// </summary>
	public void Title_Recommend_Bundle() {
		// Returns while fewer than 3 days have passed since the stored time. For example, 2.9 days
		// gives TotalDays 2.9 and no offer, while 3.0 proceeds.
		if (TimeSpan.FromSeconds(TimeController.Instance.d_currentTime - PlayerData.Instance.d_rec_bundle2_bundle3_real).TotalDays < 3) {
			return;
		}
		// The stamp is written before any bundle is chosen, so a player who owns all three bundles
		// is still stamped and saved.
		PlayerData.Instance.d_rec_bundle2_bundle3 = TimeController.Instance.d_currentTime;
		// Only the first bundle missing in the order 1, 2, 3 is offered; bundles 2 and 3 also set
		// their recommended flag.
		if (!PlayerData.Instance.b_bundle1) {
			rb1();
		} else if (!PlayerData.Instance.b_bundle2) {
			PlayerData.Instance.b_rec_bundle2 = true;
			rb2();
		} else if (!PlayerData.Instance.b_bundle3) {
			PlayerData.Instance.b_rec_bundle3 = true;
			rb3();
		}
		PlayerData.SaveAndWrite();
	}
	
	public void Theme_Change(string _t, bool askReset = true) {
		// Choosing the theme that is already active only closes the theme view.
		if (_t == ThemeController.Instance.s_theme) {
			Back();
			return;
		}
		if (askReset) {
			NewPopup(Localization.Get("resetProgressWarning"), Localization.Get("yes"), Localization.Get("no"), () => {
				RemoveAllViews(UIView.Popup);
				// act records whether the Game view is anywhere in the stack; it is passed to
				// ChangeThemeAfter together with a 2 s delay once the player confirms the reset.
				bool act = viewController.l_menuStack.Find(x => x.view == UIView.Game.ToString()) != null;
				AudioSet.playSFX("change_theme");
				AddViewOnTop(UIView.Theme_Loading_Game, false, false);
				ThemeController.Instance.ChangeThemeAfter(_t, 2f, act);
			});
		} else {
			// The path without a prompt, used for trial themes and restores, always passes true
			// and waits 3 s before the change.
			bool act = viewController.l_menuStack.Find(x => x.view == UIView.Game.ToString()) != null;
			AudioSet.playSFX("change_theme");
			AddViewOnTop(UIView.Theme_Loading_Game, false, false);
			ThemeController.Instance.ChangeThemeAfter(_t, 3f, true);
		}
	}
	
	public void Theme_UnlockFree(string _t) {
		PlayerData.Instance.UnlockTheme(_t);
		// Clearing b_pendingTheme stops the Start state in _onStateChange from reopening the free
		// theme picker.
		PlayerData.Instance.b_pendingTheme = false;
		AddViewOnTop(UIView.Theme_Loading_Game, false, false);
		ThemeController.Instance.ChangeThemeAfter(_t, 2f, false);
	}
	
	public void Theme_Buy_IAP(string _t) {
		// The product ID is built from the theme name, with a sale suffix when the theme is on
		// sale. For example, "forest" becomes "theme_forest_sale".
		string s = "theme_" + _t;
		if (PriceController.Instance.IsThemeOnSale_IAP(_t)) {
			s += "_sale";
		}
		PriceData pd = new PriceData {type = PriceType.IAP, s_iapID = s};
		// Every outcome removes the Connecting overlay. Only success saves and refreshes the theme
		// view; this method itself does not call UnlockTheme.
		GameUtils.MakePurchase(pd, (__x, __r) => {
			PlayerData.SaveAndWrite();
			comp_theme.BoughtTheme();
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		});
	}
	
	public void Theme_Buy_Coin(string _t) {
		PriceData pd = new PriceData {type = PriceType.Coin, i_coin = GameSettings.Instance.i_cost_theme};
		if (PriceController.Instance.IsThemeOnSale_Coin(_t)) {
			// Applies the percentage discount and truncates. For example, cost 1000 at 30% off
			// gives 700, and 999 at 30% off gives 699.3, stored as 699.
			pd.i_coin = (int)(pd.i_coin * (1f - PriceController.Instance.GetThemeDiscountInfo_Coin(_t).f_priceOff_pc * 0.01f));
		}
		// Affordability is checked before the overlay is added, so a short balance shows the
		// currency popup with nothing to remove.
		if (!GameUtils.IsAffordable(pd)) {
			NewNotEnoughCurrencyPopup(pd);
			return;
		}
		AddViewOnTop(UIView.Connecting, false, false);
		// On success the theme is unlocked and saved before the theme view is told, so BoughtTheme
		// sees the new ownership.
		GameUtils.MakePurchase(pd, (__x, __r) => {
			PlayerData.Instance.UnlockTheme(_t);
			PlayerData.SaveAndWrite();
			comp_theme.BoughtTheme();
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		});
	}
	
	public void Theme_Buy_All() {
		PriceData pd = new PriceData {type = PriceType.IAP, s_iapID = "bundle_theme_all"};
		GameUtils.MakePurchase(pd, (__x, __r) => {
			PlayerData.SaveAndWrite();
			comp_theme.BoughtTheme();
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		});
	}

	bool b_pendingHeadstart;
	public void Game_Headstart() {
		// Players who own headstartBuilding, with a highest level of 6 or more, get the free
		// upgrade at the start of every new game, before any offer logic runs.
		if (PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme) >= 6 && PlayerData.Instance.b_headstartBuilding) {
			Game_Headstart_Upgrade_Execute();
		}
		// Special case: Trial Theme Pool Continue
		if (!string.IsNullOrEmpty(PlayerData.Instance.trialTheme)) {
			PlayerData.Instance.trialTheme = null;
			return;
		}
		// Every offer below is paid for with a rewarded ad, so nothing is offered when no ad is
		// ready.
		if (!AdsController.Instance.CanShowIncentivizedAd()) {
			return;
		}

		// The double-coin offer applies when double coin is inactive or has under 10 minutes left,
		// and then only to players without doubleGem. For example, 25 minutes left gives false,
		// and 8 minutes left without doubleGem gives true.
		bool b_dc = !PlayerDataController.Instance.IsDoubleCoin() || PlayerDataController.Instance.GetDoubleCoinTimeLeft().TotalMinutes < 10d ? !PlayerData.Instance.b_doubleGem : false;
		// The building offer needs level 6 or more and goes only to players without
		// headstartBuilding, because owners already got the free upgrade above.
		bool b_b = PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme) >= 6 && !PlayerData.Instance.b_headstartBuilding;
		bool b_theme = !GameSettings.Instance.IsUnlockedAllTheme() && PlayerDataController.Instance.CanTrialTheme() && PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme) >= 6;
		Debug.Log("HS COin: " + b_dc);
		Debug.Log("HS Building: " + b_b);
		Debug.Log("HS Theme: " + b_theme);

		// Range(0, 3) yields 0, 1 or 2. Rolls that land on an unavailable offer are repeated, so
		// the choice is uniform among the true flags. For example, with two flags set each has a
		// 1/2 chance. The outer check ensures at least one case can succeed.
		if (b_dc || b_b || b_theme) {
			bool passed = false;
			while (!passed) {
				switch (UnityEngine.Random.Range(0, 3)) {
					case 0:
						if (b_dc) {
							Game_Headstart_DC();
							passed = true;
						}
						break;
					case 1:
						if (b_b) {
							Game_Headstart_Upgrade();
							passed = true;
						}
						break;
					case 2:
						if (b_theme) {
							Game_Headstart_Theme();
							passed = true;
						}
						break;
				}
			}
		}
	}
	
	public void Game_Headstart_DC() {
		if (PlayerDataController.Instance.isNoADPurchased()) {
			return;
		}
		// Init takes an accept callback and a decline callback. Accepting plays a rewarded ad;
		// after the ad the view closes, and only when the close tween ends is double coin set.
		comp_headstart_dc.Init(() => {
			AdsController.Instance.ShowIncentivizedAd(() => {
				RemoveViewOnTop();
				viewController.OnTweenCompletion(() => {
					// Replaces the end time with now + i_headstart_dc_min minutes (15 gives +900
					// s) instead of extending it, unlike the UFO double-coin rewards, which keep
					// the later time.
					PlayerData.Instance.d_doubleCoin = TimeController.Instance.d_currentTime + GameSettings.Instance.i_headstart_dc_min * 60;
					comp_game.UpdateDCoin();
					// Passing true counts this as a double-coin headstart for the doubleGem
					// recommendation in Game_Headstart_Recommend.
					Game_Headstart_Recommend(true, false);
				});
			});
		}, () => {
			RemoveViewOnTop();
		});
		AddViewOnTop(UIView.Headstart_DC);
	}
	
	public void Game_Headstart_Upgrade() {
		if (PlayerDataController.Instance.isNoADPurchased()) {
			return;
		}
		// The offered upgrade level is the player's highest level on this theme, capped at 12. It
		// is recomputed the same way in Game_Headstart_Upgrade_Execute.
		int up = Mathf.Min(12, PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme));
		comp_headstart_up.Init(up, () => {
			AdsController.Instance.ShowIncentivizedAd(() => {
				RemoveViewOnTop();
				viewController.OnTweenCompletion(() => {
					Game_Headstart_Upgrade_Execute();
                    Game_Headstart_Recommend(false, true);
				});
			});
		}, () => {
			RemoveViewOnTop();
		});
		AddViewOnTop(UIView.Headstart_Upgrade);
	}
	
	public void Game_Headstart_Upgrade_Execute() {
		int up = Mathf.Min(12, PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme));
		List<Vector2> l_bs = new List<Vector2>();
		// GetBuildings fills l_bs with the board positions of buildings. The random index reads
		// l_bs directly, so at least one building must be on the board.
		GameController.Instance.gc_tileMap.self_tileMap.GetBuildings(ref l_bs);
		Vector2 v = l_bs[UnityEngine.Random.Range(0, l_bs.Count)];
		// Vector2 components are truncated to tile coordinates. One random building is raised to
		// level up.
		GameController.Instance.Upgrade((int)v.x, (int)v.y, up);
		AudioSet.playSFX("upgrade");
	}

	public void Game_Headstart_Theme() {
		if (PlayerDataController.Instance.isNoADPurchased()) {
			return;
		}
		// A random locked theme is offered; with every theme unlocked the method returns without
		// showing anything.
		List<string> l_t = GameSettings.Instance.GetLockedTheme();
		if (l_t.Count <= 0) {
			return;
		}
		string s = l_t[UnityEngine.Random.Range(0, l_t.Count)];
		Debug.Log("Theme: " + s);
		comp_headstart_theme.Init(s, () => {
			AdsController.Instance.ShowIncentivizedAd(() => {
				RemoveViewOnTop();
				viewController.OnTweenCompletion(() => {
					// Both fields are set before Theme_Change so Title_New and Result_Retry can
					// later restore beforeTrialTheme once the trial is over.
					PlayerData.Instance.trialTheme = s;
					PlayerData.Instance.beforeTrialTheme = ThemeController.Instance.s_theme;
					Theme_Change(s, false);
                    Game_Headstart_Recommend(false, false);
				});
			});
		}, () => {
			RemoveViewOnTop();
		});
		AddViewOnTop(UIView.Headstart_Theme);
	}

    /// <summary>
    /// Counts accepted ad headstarts and escalates to IAP offers. Nothing is counted while the IAP
    /// controller has not finished initializing.
    /// </summary>
    public void Game_Headstart_Recommend(bool _dc, bool _upgrade) {
        if (!IAPController.GetInstance().b_inited) {
            return;
        }
        // Owners of headstartBuilding or doubleGem leave the funnel: all counters and
        // recommendation flags are reset on every call.
        if (PlayerData.Instance.b_headstartBuilding || PlayerData.Instance.b_doubleGem) {
            PlayerData.Instance.i_headstart = 0;
            PlayerData.Instance.i_headstart_dc = 0;
            PlayerData.Instance.i_headstart_b = 0;
			PlayerData.Instance.b_rec_bundle1 = false;
			PlayerData.Instance.b_rec_bundle1_else_doublegem = false;
			PlayerData.Instance.b_rec_bundle1_else_headstart = false;
            return;
        }
        // i_headstart counts every headstart, while the _dc and _b counters count only double-coin
        // and building headstarts for the follow-up offers.
        if (_dc) {
            PlayerData.Instance.i_headstart_dc++;
        }
        if (_upgrade) {
            PlayerData.Instance.i_headstart_b++;
        }
        PlayerData.Instance.i_headstart++;

		// 第一次的檢查
		if (PlayerData.Instance.b_rec_bundle1_else_headstart || PlayerData.Instance.b_rec_bundle1_else_doublegem) {
			// After 3 days both pending follow-up offers lapse without being shown.
			if (TimeSpan.FromSeconds(TimeController.Instance.d_currentTime - PlayerData.Instance.d_rec_bundle1_else_real).TotalDays >= 3) {
				Debug.Log("Ask bundle 1 else expired after 3 days");
				PlayerData.Instance.b_rec_bundle1_else_doublegem = false;
				PlayerData.Instance.b_rec_bundle1_else_headstart = false;
			} else if (PlayerData.Instance.i_headstart_dc >= GameSettings.Instance.config.i_rec_doubleGem) {
				PlayerData.Instance.i_headstart_dc = 0;
				Debug.Log("Ask double gem");
				comp_popup_bundle.Init("doubleGem", () => {
					GameUtils.MakePurchase(new PriceData{s_iapID="doubleGem"}, (__a, __b) => {
						 RemoveAllViews(UIView.Popup_Bundle);
					});
				});
				AddViewOnTop(UIView.Popup_Bundle);
				PlayerData.Instance.b_rec_bundle1_else_doublegem = false;
			} else if (PlayerData.Instance.i_headstart_b >= GameSettings.Instance.config.i_rec_headstartBuilding) {
				PlayerData.Instance.i_headstart_b = 0;
				Debug.Log("Ask headstart");
				comp_popup_bundle.Init("headstartBuilding", () => {
					GameUtils.MakePurchase(new PriceData{s_iapID="headstartBuilding"}, (__a, __b) => {
						 RemoveAllViews(UIView.Popup_Bundle);
					});
				});
				AddViewOnTop(UIView.Popup_Bundle);
				PlayerData.Instance.b_rec_bundle1_else_headstart = false;
			}
			// Once both follow-ups are offered or lapsed, all counters reset and b_rec_bundle1 is
			// set, which returns the funnel to the first stage.
			if (!PlayerData.Instance.b_rec_bundle1_else_doublegem && !PlayerData.Instance.b_rec_bundle1_else_headstart) {
				PlayerData.Instance.i_headstart = 0;
				PlayerData.Instance.i_headstart_dc = 0;
				PlayerData.Instance.i_headstart_b = 0;
				PlayerData.Instance.b_rec_bundle1 = true;
			}
		} else {
			// First stage: when i_headstart reaches config.i_rec_bundle1 (for example, the third
			// counted headstart with a threshold of 3), bundle1 is offered, both follow-ups are
			// armed and the time is stamped.
			PlayerData.Instance.b_rec_bundle1 = true;
			// 第二個檢查
			if (PlayerData.Instance.i_headstart >= GameSettings.Instance.config.i_rec_bundle1) {
				PlayerData.Instance.i_headstart = 0;
				PlayerData.Instance.i_headstart_dc = 0;
				PlayerData.Instance.i_headstart_b = 0;
				Debug.Log("Ask bundle 1");
				comp_popup_bundle.Init("bundle1", () => {
					GameUtils.MakePurchase(new PriceData{s_iapID="bundle1"}, (__a, __b) => {
						 RemoveAllViews(UIView.Popup_Bundle);
					});
				});
				AddViewOnTop(UIView.Popup_Bundle);
				PlayerData.Instance.b_rec_bundle1 = false;
				PlayerData.Instance.b_rec_bundle1_else_doublegem = true;
				PlayerData.Instance.b_rec_bundle1_else_headstart = true;
				PlayerData.Instance.d_rec_bundle1_else = TimeController.Instance.d_currentTime;
			}
		}
	}

	/// <summary>
	/// Counts paid power uses; at config.i_rec_freeItem it offers the next free-item product the
	/// player lacks.
	/// </summary>
	public void Game_Item_Recommend() {
		// Runs on every paid power use through _onUsedItemPaid; the counter resets to 0 each time
		// it reaches the threshold.
		PlayerData.Instance.i_item_used++;
		if (PlayerData.Instance.i_item_used < GameSettings.Instance.config.i_rec_freeItem) {
			return;
		}
		PlayerData.Instance.i_item_used = 0;
		// Each product's recommended flag is set the first time it is offered and never cleared
		// here, so each is offered at most once. When all are flagged or owned, only the counter
		// reset and the save happen.
		if (!PlayerData.Instance.b_rec_freeItemTwoTimes && !PlayerData.Instance.b_freeItemTwoTimes_perDay) {
			PlayerData.Instance.b_rec_freeItemTwoTimes = true;
			r2i();
		} else if (!PlayerData.Instance.b_rec_freeItemTwoTimesUpgrade && !PlayerData.Instance.b_freeItemTwoTimes_perDay) {
			PlayerData.Instance.b_rec_freeItemTwoTimesUpgrade = true;
			r2iu();
		} else if (!PlayerData.Instance.b_rec_freeItemFiveTimes && !PlayerData.Instance.b_freeItemFiveTimes_perDay) {
			PlayerData.Instance.b_rec_freeItemFiveTimes = true;
			r5i();
		}
		PlayerData.SaveAndWrite();
	}
	
	public bool b_pressedBack;
	
	public void Game_UFO() {
		// FreeUFO(false) separates the tutorial UFO in analytics; the same call decides the
		// tutorial flag in Game_UFOWheel_Free.
		if (GameSettings.Instance.FreeUFO(false)) {
			AnalyticsController.LogEvent("sp_ufo_click_tutorial");
		} else {
			AnalyticsController.LogEvent("sp_ufo_click");
		}
		PlayerData.Instance.i_ufo_clicked++;
		AchievementController.Instance.Add(AchievementController.s_ufo, 1);
		// Saves the game if a save is pending before the UFO restarts and any reward is shown.
		GameController.Instance.SaveIfPending();

		UfoController.Instance.Restart();
		// The click is counted and the achievement advanced even when no reward can be shown.
		if (!UfoController.Instance.CanShowReward()) {
			return;
		}
		// A reward that is neither ad nor IAP goes straight to the free wheel.
		if (!UfoController.Instance.currentReward.b_ad && !UfoController.Instance.currentReward.b_iap) {
			Game_UFOWheel_Free();
		} else {
			if (UfoController.Instance.currentReward.b_iap) {
				InAppPurchaseInfo info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(UfoController.Instance.currentReward.s_iap);
				InAppPurchaseInfo orgInfo = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(UfoController.Instance.currentReward.s_iap_original);
				CN_PB.Product prod = IAPController.GetInstance().getStoreKitProduct(info.productIdentifier);
				CN_PB.Product orgProd = IAPController.GetInstance().getStoreKitProduct(orgInfo.productIdentifier);
				float discount = IAPController.GetInstance().getExtraInfo(UfoController.Instance.currentReward.s_iap).f_discount;
				
				// The IAP offer needs both store products and a nonzero discount from the extra
				// info. Otherwise the method returns before b_ufoOnce is set.
				if (prod != null && orgProd != null && discount != 0f) {
					NewUFOIAPPopup(info, prod, orgProd, discount);
				} else {
					return;
				}
			} else if (UfoController.Instance.currentReward.b_ad) {
				Game_UFOWheel_AD();
			} else {
				Game_UFOWheel_Free();
			}
		}
		// Marks that a UFO reward has been shown at least once. The early returns above skip it.
		PlayerData.Instance.b_ufoOnce = true;
	}
	
	public void Game_ReturnAfterTutorial() {
		GameController.Instance.QuitTutorial();
	}
	
	public void Game_Home() {
		// Both home buttons save the solo game and quit to the title in the same way.
		GameController.Instance.SaveAndQuitSolo();
	}

	public void Game_SaveAndHome() {
		GameController.Instance.SaveAndQuitSolo();
	}
	
	public void Game_Clicked_Continue() {
		AnalyticsController.LogEvent("continue_yes");
		// No-ad owners skip the ad and continue directly, still logging continue_get.
		if (PlayerDataController.Instance.isNoADPurchased()) {
			Game_Clicked_Continue_Finish_Log();
			return;
		}

		if (AdsController.Instance.CanShowIncentivizedAd()) {
			// A 1 s debounce stops a double tap from requesting two ads; Update counts the timer
			// down.
			if (f_game_continue_invalidateTimer > 0f) {
				return;
			}
			f_game_continue_invalidateTimer = 1f;
			AdsController.Instance.ShowIncentivizedAd(Game_Clicked_Continue_Finish_Log);
		} else {
			// When no ad is ready the continue is granted without the ad and without the
			// continue_get log.
			Game_Clicked_Continue_Finish();
		}
	}

	private void Game_Clicked_Continue_Finish_Log() {
		AnalyticsController.LogEvent("continue_get");
		Game_Clicked_Continue_Finish();
	}
	
	private void Game_Clicked_Continue_Finish() {
		// Closes the ask-for-continue popup before the wheel is pushed.
		RemoveAllViews(UIView.Popup);
		
		List<UFOReward> l_powers = new List<UFOReward>();
		List<float> l_invalid = new List<float>();
		// Continue fills l_powers with the wheel's slots and l_invalid with per-slot values, and
		// returns the index the wheel must stop on. The callback below reads l_powers[index] from
		// these captured lists.
		int index = GameController.Instance.gc_continue.Continue(l_powers, l_invalid);
		
		comp_wheel.Init(l_powers, l_invalid, index, () => {
			RemoveViewOnTop();
			viewController.OnTweenCompletion(() => {
				// The power is used only after the wheel's close tween ends, so its effects play
				// on the game view and not under the wheel.
				comp_game.UsePowerForFree(l_powers[index], false);
			});
		}, 1f);
		AddViewOnTop(UIView.Wheel, false, false);
	}
	
	float f_game_continue_invalidateTimer;
	
	/// <summary>
	/// Continue wheel with three callbacks: spin finished, player accepted (play an ad, then spin),
	/// and player declined (close and show the game-over popup). FreeContinue is passed through to
	/// the wheel.
	/// </summary>
	public void Game_Continue() {
		List<UFOReward> l_powers = new List<UFOReward>();
		List<float> l_invalid = new List<float>();
		int index = GameController.Instance.gc_continue.Continue(l_powers, l_invalid);

		comp_wheel.InitContinue(l_powers, l_invalid, index, () => {
			// Counts the continue and marks it used on the game controller, which makes
			// _onStateChange show the game-over popup instead of another continue.
			PlayerData.Instance.i_cont_used++;
			RemoveViewOnTop();

			GameController.Instance.UsedContinue();
			viewController.OnTweenCompletion(() => {
				comp_game.UsePowerForFree(l_powers[index], false);
			});
			AchievementController.Instance.Add(AchievementController.s_cont, 1, true);
			AchievementController.Instance.WatchedAdsForSP();
		}, () => {
			AnalyticsController.LogEvent("sp_continue_clicked");
			// Clicked like "okay"
			AdsController.Instance.ShowIncentivizedAd(() => {
				AnalyticsController.LogEvent("_ads_continue");
				comp_wheel.StartWheel();
			});
		}, () => {
			RemoveViewOnTop();
			NewGameOverPopup();
		}, 1f, GameSettings.Instance.FreeContinue());
		AddViewOnTop(UIView.Wheel, false, false);
	}
	
	public void Game_Rewind() {
		// Checks run in this order: input allowed, no tutorial showing, then affordable but not
		// usable, which shows the cannot-use popup.
		if (!GameController.Instance.AllowInput()) {
			return;
		}
		if (comp_game.b_showTutorial) {
			NewCannotUsePopup();
			return;
		}
		if (!GameController.Instance.gc_power.b_canRewind(false) && GameController.Instance.gc_power.Afford_Rewind()) {
			AudioSet.playGenericSFX();
			NewCannotUsePopup();
			return;
		}
		if (GameController.Instance.gc_power.Afford_Rewind()) {
			if (GameController.Instance.gc_power.b_canRewind(false)) {
				comp_game.Rewind();
			} else {
				AudioSet.playGenericSFX();
				NewCannotUsePopup();
			}
		} else {
			AudioSet.playGenericSFX();
			// When the balance plus one ad reward covers the cost and an ad is ready, the ad popup
			// is offered with the shortfall and this method as the retry. For example, cost 300,
			// coins 100 and an ad reward of 500 give 600 ≥ 300, a shortfall of 200, and a retry
			// after the ad that can now afford the power.
			if (PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Rewind() && AdsController.Instance.CanShowIncentivizedAd()) {
				NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Rewind() - PlayerData.Instance.i_coins, Game_Rewind);
			} else {
				NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Rewind() - PlayerData.Instance.i_coins);
			}
		}
	}
	
	public void Game_Remove() {
		if (!GameController.Instance.AllowInput()) {
			return;
		}
		if (comp_game.b_showTutorial) {
			NewCannotUsePopup();
			return;
		}
		// Unlike Rewind and Remove2, Remove plays the generic sound on every call that passes the
		// tutorial check, including a successful use.
		AudioSet.playGenericSFX();
		if (!GameController.Instance.gc_power.b_canRemove(false) && GameController.Instance.gc_power.Afford_Remove()) {
			NewCannotUsePopup();
			return;
		}
		if (GameController.Instance.gc_power.Afford_Remove()) {
			if (GameController.Instance.gc_power.b_canRemove(false)) {
				comp_game.Remove(true);
			} else {
				NewCannotUsePopup();
			}
		} else {
			if (PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Remove() && AdsController.Instance.CanShowIncentivizedAd()) {
				NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Remove() - PlayerData.Instance.i_coins, Game_Remove);
			} else {
				NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove() - PlayerData.Instance.i_coins);
			}
		}
	}
	
	public void Game_Remove2() {
		if (!GameController.Instance.AllowInput()) {
			return;
		}
		if (comp_game.b_showTutorial) {
			NewCannotUsePopup();
			return;
		}
		// Same sequence as Game_Rewind for the Remove2 power, playing the generic sound only when
		// the power is refused.
		if (!GameController.Instance.gc_power.b_canRemove2(false) && GameController.Instance.gc_power.Afford_Remove2()) {
			AudioSet.playGenericSFX();
			NewCannotUsePopup();
			return;
		}
		if (GameController.Instance.gc_power.Afford_Remove2()) {
			if (GameController.Instance.gc_power.b_canRemove2(false)) {
				comp_game.Remove2();
			} else {
				AudioSet.playGenericSFX();
				NewCannotUsePopup();
			}
		} else {
			AudioSet.playGenericSFX();
			if (PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Remove2() && AdsController.Instance.CanShowIncentivizedAd()) {
				NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Remove2() - PlayerData.Instance.i_coins, Game_Remove2);
			} else {
				NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove2() - PlayerData.Instance.i_coins);
			}
		}
	}
	
	public void Game_Upgrade() {
		if (!GameController.Instance.AllowInput()) {
			return;
		}
		if (comp_game.b_showTutorial) {
			NewCannotUsePopup();
			return;
		}
		// Same order as Game_Remove: the generic sound plays before any affordability check.
		AudioSet.playGenericSFX();
		if (!GameController.Instance.gc_power.b_canUpgrade(false) && GameController.Instance.gc_power.Afford_Upgrade()) {
			NewCannotUsePopup();
			return;
		}
		if (GameController.Instance.gc_power.Afford_Upgrade()) {
			if (GameController.Instance.gc_power.b_canUpgrade(false)) {
				comp_game.Upgrade(true);
			} else {
				NewCannotUsePopup();
			}
		} else {
			// A retry through the ad popup calls Game_Upgrade again, so every check runs once more
			// after the gems are added.
			if (PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Upgrade() && AdsController.Instance.CanShowIncentivizedAd()) {
				NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Upgrade() - PlayerData.Instance.i_coins, Game_Upgrade);
			} else {
				NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Upgrade() - PlayerData.Instance.i_coins);
			}
		}
	}
	
	public void Result_Home() {
		// Reset(true) returns to the title. The Start state in _onStateChange then rebuilds the
		// view stack.
		GameController.Instance.Reset(true);
	}
	
	public void Result_Retry() {
		// This only restores the pre-trial theme and sets the trial cooldown; it neither resets
		// nor restarts the game.
		if (!string.IsNullOrEmpty(PlayerData.Instance.beforeTrialTheme)) {
			Theme_Change(PlayerData.Instance.beforeTrialTheme, false);
			PlayerData.Instance.beforeTrialTheme = null;
			PlayerData.Instance.d_trialThemeTime = TimeController.Instance.d_currentTime + GameSettings.Instance.i_headstart_trialTheme_hr * 3600;
		}
	}

	// MP
	
	public void Title_StartMP() {
		// The third Init argument set to true prepares the game component for multiplayer before
		// the MP controller builds its main view.
		comp_game.Init(false, false, true);
		UIController_MP.Instance.Main_Init();
	}
	
	public void Title_ReturnMP() {
		RemoveAllViews(UIView.MP_Start);
	}
	
	public void MP_StartSearch() {
		AddViewOnTop(UIView.MP_Search, false, false);
	}
	
	public void MP_CancelSearch() {
		RemoveAllViews(UIView.MP_Search);
	}
	
	public void GameMP_Home() {
		NewAskForGameQuitPopup();
	}
	
	public void GameMP_Remove() {
		if (!GameController.Instance.AllowInput()) {
			return;
		}
		AudioSet.playGenericSFX();
		// Multiplayer powers compare coins directly with the cost, with no ad fallback. A power
		// that is affordable but not usable returns without a popup.
		if (!GameController.Instance.gc_power.b_canRemove(false) && PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove()) {
			return;
		}
		if (PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove()) {
			if (GameController.Instance.gc_power.b_canRemove(false)) {
				comp_game.Remove_MP();
			}
		} else {
			NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove() - PlayerData.Instance.i_coins);
		}
	}
	
	public void GameMP_Remove_Stone() {
		if (!GameController.Instance.AllowInput()) {
			return;
		}
		AudioSet.playGenericSFX();
		// Same pattern as GameMP_Remove for removing stones, again with no popup when the power is
		// not usable.
		if (!GameController.Instance.gc_power.b_canRemoveStone(false) && PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove_Stone()) {
			return;
		}
		if (PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove_Stone()) {
			if (GameController.Instance.gc_power.b_canRemoveStone(false)) {
				comp_game.RemoveStone_MP();
			}
		} else {
			NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove_Stone() - PlayerData.Instance.i_coins);
		}
	}
	
	public void ResultMP_Home() {
		// Closes the survival result view, then disconnects from the multiplayer session.
		RemoveAllViews(UIView.Surv_Result);
		PUNConnectionTester.Instance.PUN_Disconnect();
	}
	
	public void Gift_Code(string _id) {
		// The code is sent only with a connection; the Connecting overlay stays until
		// Gift_Code_Done.
		if(!ConnectionTester.Instance.b_hasConnection) {
			NewPopup(Localization.Get("no_internet"));
			return;
		}
		AddViewOnTop(UIView.Connecting);
		BELTEVANBridge.Instance.GiftCode(_id, Gift_Code_Done);
	}
	
	public void Gift_Code_Done(bool _success, int _gem) {
		RemoveAllViews(UIView.Connecting);
		if (_success) {
			RemoveAllViews(UIView.Gift_Code);
			// Gem rewards follow a fixed order: halt the counter, add and save the gems, show the
			// popup, and start the trail when the player confirms.
			HaltGemUpdate();
			PlayerData.Instance.i_coins += _gem;
			PlayerData.SaveAndWrite();
			NewGemPopup(_gem, Localization.Get("got_gems"), Localization.Get("confirm"), () => {
				RemoveAllViews(UIView.Popup_Gem);
				// The trail starts at the gift code component's button.
				DOGemTrail(comp_gift_code.btn.transform.position);
			});
		} else {
			NewPopup("兑换失败");
		}
	}
	
	float f_shop_watchAd_invalidateTimer;
	
	/// <summary>
	/// A 1 s debounce of its own; the continue button has its own timer.
	/// </summary>
	public void Shop_WatchAD() {
		if (f_shop_watchAd_invalidateTimer > 0f) {
			return;
		}
		f_shop_watchAd_invalidateTimer = 1f;
		AnalyticsController.LogEvent("sp_shop_ads_clicked");
		AdsController.Instance.ShowIncentivizedAd(Shop_WatchAD_Finish);
	}

	private void Shop_WatchAD_Finish() {
		AnalyticsController.LogEvent("_ads_shop");
		HaltGemUpdate();
		// Writes 500 into the shared GameSettings value before using it, so the affordability
		// checks in the power handlers and NewNotEnoughGemADPopup also see 500 from then on.
		GameSettings.Instance.i_adsReward = 500;
		PlayerData.Instance.i_coins += GameSettings.Instance.i_adsReward;
		PlayerData.SaveAndWrite();
		NewGemPopup(GameSettings.Instance.i_adsReward, Localization.Get("got_gems"), Localization.Get("confirm"), () => {
			RemoveAllViews(UIView.Popup_Gem);
			DOGemTrail(comp_popup_gem.btn_ok.transform.position);
			// After the gem popup is removed, Back closes the view then on top.
			Back();
		});
		AchievementController.Instance.WatchedAdsForSP();
	}
	
	public void Shop_IAP(string _id) {
		// Every outcome only removes the Connecting overlay; gem popups for purchases come from
		// _onPurchaseSuccess.
		GameUtils.MakePurchase(new PriceData{s_iapID=_id}, (__x, __r) => {
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		});
	}
	
	public void Shop_IAP_Bundle(string _id) {
		GameUtils.MakePurchase(new PriceData{s_iapID=_id}, (__x, __r) => {
			RemoveAllViews(UIView.Connecting);
			// Bundles also refresh the shop on success; _onPurchaseSuccess refreshes it again at
			// the end of the frame.
			comp_IAP.Refresh();
		}, () => {
			RemoveAllViews(UIView.Connecting);
		}, () => {
			RemoveAllViews(UIView.Connecting);
		});
	}
	
	public void Back() {
		RemoveViewOnTop();
	}

	public void Back_Simu() {
		// Marks the next view transition to tween simultaneously, then removes the top view.
		viewController.SetSimultaneousTweeningForNextUpdate();
		RemoveViewOnTop();
	}
	
	public void Quit() {
		NewAskForQuitPopup();
	}

	public void DailyReward() {
		// Nothing happens unless the daily reward controller has a cached reward.
		if (DailyRewardController.Instance.b_cachedDailyReward) {
			Debug.Log("DailyReward cached");
			int amount = GameSettings.Instance.i_dailyReward;
			// Triple takes precedence over double, and double needs pack "72" to still be valid.
			// With a base of 100, triple gives 300, double with a valid pack gives 200, and double
			// with an expired pack stays at 100.
			if (PlayerData.Instance.b_tripleDaily) {
				amount = GameSettings.Instance.i_dailyReward * 3;
			} else if (PlayerData.Instance.b_doubleDaily) {
				if (PlayerDataController.Instance.isBoughtPackStillValid("72")) {
					amount = GameSettings.Instance.i_dailyReward * 2;
				}
			} else {
				amount = GameSettings.Instance.i_dailyReward;
			}
			PlayerData.Instance.i_coins += amount;
			// The daily claim also resets the per-day free power counters, and UpdatePower
			// refreshes the power buttons to match.
			PlayerData.Instance.i_used_remove_free_perDay = 0;
			PlayerData.Instance.i_used_remove2_free_perDay = 0;
			PlayerData.Instance.i_used_rewind_free_perDay = 0;
			PlayerData.Instance.i_used_upgrade_free_perDay = 0;
			comp_game.UpdatePower();
			NewDailyRewardPopup(amount);
			// The next reward time is stored before the controller refreshes. SetNotifications
			// uses it for the daily notification.
			PlayerData.Instance.d_dailyReward = DailyRewardController.Instance.GetNextDailyRewardTime();

			DailyRewardController.Instance.RefreshDailyReward();

			PlayerData.SaveAndWrite();
		}
	}

	/// <summary>
	/// Pushes the auto-update interval to float.MaxValue on whichever counter is showing.
	/// DOGemTrail later replaces it with the trail's duration.
	/// </summary>
	public void HaltGemUpdate() {
		if (comp_game.isShowing) {
			comp_game.f_nonGemAutoUpdateInterval = float.MaxValue;
		}
		if (comp_mp_top.isShowing) {
			comp_mp_top.f_nonGemAutoUpdateInterval = float.MaxValue;
		}
	}
	public void DOGemTrail(Vector3 _from) {
		ParticleSystem.MainModule main = trail_gem.ps[0].main;
		// The trail color is set from the current theme before playing. If both counters are
		// showing, the trail is played toward each.
		main.startColor = new ParticleSystem.MinMaxGradient(ResourceController.Instance.GetGemTrailColor(ThemeController.Instance.s_theme));
		if (comp_game.isShowing) {
			comp_game.f_nonGemAutoUpdateInterval = trail_gem.Duration();
			trail_gem.Play(_from, comp_game.lbl_coins.transform.position);
		}
		if (comp_mp_top.isShowing) {
			comp_mp_top.f_nonGemAutoUpdateInterval = trail_gem.Duration();
			trail_gem.Play(_from, comp_mp_top.lbl_coin.transform.position);
		}
	}
	public void DOCoinTrail(Vector3 _from) {
		if (comp_mp_top.isShowing) {
			// Only the multiplayer top bar shows the MP coin counter, so nothing plays when it is
			// hidden.
			comp_mp_top.f_nonGemAutoUpdateInterval = trail_coin.Duration();
			trail_coin.Play(_from, comp_mp_top.lbl_mpCoin.transform.position);
		}
	}
	[Space(20f)]
	public TrailVFX trail_gem;
	public TrailVFX trail_coin;

	[Space(20f)]
	public StatusBarHidden statusBar;
	
	void OnApplicationPause(bool b) {
		// On resume (b false) a launch notification is logged and the screen chrome is applied
		// again; on pause the notifications are scheduled.
		if (!b) {
			string notification = NotificationController.Instance.detectAndCancelAllNotification();
			if (notification != null) {
				AnalyticsController.LogEvent(notification);
			}
			ApplicationChrome.Apply();
		}
		if (b) {
			SetNotifications();
		}
	}
	
	void OnApplicationQuit() {
		// Quitting from the Start view without having played logs a separate event before the
		// notifications are scheduled.
		if (currentViewEnum == UIView.Start && !GameController.Instance.b_played) {
			AnalyticsController.LogEvent("game_quit_without_play");
		}
		SetNotifications();
	}
	
	public void SetNotifications() {
		// Nothing is scheduled when the player has turned notifications off.
		bool b = PlayerData.Instance.b_notif;
		if (!b) {
			return;
		}

		if (b) {
			NotificationController.Instance.registerNotification();
			// Seconds until the next daily reward. The notification is set only when that time is
			// still ahead.
			double t_2 = PlayerData.Instance.d_dailyReward - Ixnonia.Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime);
			if (t_2 > 0d) {
				NotificationController.Instance.setNotification((int)t_2, Localization.Get("game_name"), Localization.Get("daily_notification"), "notif_daily_reward", 2);
			}
		}
		// Comeback reminders at 7, 15 and 30 days (604800, 1296000 and 2592000 s).
		NotificationController.Instance.setNotification(604800, Localization.Get("game_name"), Localization.Get("long_time_no_login_notification"), "notif_7days", 3);
		NotificationController.Instance.setNotification(1296000, Localization.Get("game_name"), Localization.Get("long_time_no_login_notification"), "notif_15days", 4);
		NotificationController.Instance.setNotification(2592000, Localization.Get("game_name"), Localization.Get("long_time_no_login_notification"), "notif_30days", 5);

		float f_last = 0f;
		for (int i = 0; i < PlayerData.Instance.l_charData.Count; i++) {
			CharData cd = PlayerData.Instance.l_charData[i];
			if (!cd.b_locked && cd.i_energyLeft < GameSettings.Instance.GetMaxCharEnergy()) {
				// Time until one character is full: seconds until its next refresh plus one
				// refresh interval for each further missing point. For example, max 5, 2 left,
				// next refresh in 120 s and a 600 s interval give 120 + 2 × 600 = 1320 s. The
				// latest of all unlocked characters is kept.
				f_last = Mathf.Max(f_last, (float)(cd.d_energyRefresh - TimeController.Instance.d_currentTime) + (GameSettings.Instance.GetMaxCharEnergy() - cd.i_energyLeft - 1) * GameSettings.Instance.GetCharEnergyRefreshTime());
			}
		}
		if (f_last > 0f) {
			// A full-energy notification is never set sooner than 900 s; a computed 300 s becomes
			// 900.
			f_last = Mathf.Max(900f, f_last);
			NotificationController.Instance.setNotification((int)f_last, Localization.Get("game_name"), Localization.Get("notification_energyFull"), "notif_full_energy", 6);
		}

		// The win-bonus notification is set only while d_firstWin is in the future, and never
		// sooner than 900 s.
		if (PlayerData.Instance.d_firstWin > TimeController.Instance.d_currentTime) {
			float f_time_win = Mathf.Max(900f, (float)(PlayerData.Instance.d_firstWin - TimeController.Instance.d_currentTime));
			NotificationController.Instance.setNotification((int)f_time_win, Localization.Get("game_name"), Localization.Get("notification_winBonus"), "notif_win_bonus", 7);
		}
	}
	
	bool b_readyAskForRating;
	
	public void Achievement() {
		AddViewOnTop(UIView.Achievement, false, false);
	}
	
	public void Ach_Claim(string _s) {
		// Achievements that are not completed are ignored. Local ones pay out at once, and server
		// ones need a connection and a server claim carrying the expected gem total.
		if (AchievementController.Instance.HasCompleted(_s)) {
			if (!AchievementController.Instance.RequiresConnection(_s)) {
				Ach_Claim_Success(_s, true);
			} else {
				if (!ConnectionTester.Instance.b_hasConnection) {
					NewPopup(Localization.Get("no_internet"));
					return;
				}
				AddViewOnTop(UIView.Connecting, false, false);
				ClientServerController.Instance.ClaimAchievement(_s, AchievementController.Instance.GetExpectedGemsAfter(_s), () => {
					Ach_Claim_Success(_s, false);
				}, UIController_MP.Instance.Popup_Error);
			}
		}
	}
	
	public void Ach_Claim_Success(string _s, bool _local) {
		if (_local) {
			// The local path pays and resets through GetRewardAndReset. The server path applies
			// only the local part, because the server has already handled the claim.
			AchievementController.Instance.GetRewardAndReset(_s, false);
		} else {
			AchievementController.Instance.GetLocalRewardOnly(_s);
		}
		AnalyticsController.LogEvent(string.Format("rewarded_achievement_{0}", _s));
		RemoveAllViews(UIView.Connecting);
		comp_ach.ClaimedAchievement(_s);
		// A trail plays for each currency the achievement pays, starting at its entry in the
		// achievement list.
		if (AchievementController.Instance.GetProfile(_s).i_coin > 0) {
			DOGemTrail(comp_ach.TrailPosition(_s));
		}
		if (AchievementController.Instance.GetProfile(_s).i_mpCoin > 0) {
			DOCoinTrail(comp_ach.TrailPosition(_s));
		}
		AudioSet.playSFX("achievement_claim");
	}
	
	public void NewPopup(string _s) {
		comp_popup.Init(_s, Localization.Get("OK"), null);
		// HasPopupAtTop tells AddViewOnTop whether this popup lands on another popup-type view.
		// The other popup helpers pass the same value.
		AddViewOnTop(UIView.Popup, HasPopupAtTop());
	}
	
	public void NewPopup(string _s, Action _ok) {
		comp_popup.Init(_s, Localization.Get("OK"), _ok);
		AddViewOnTop(UIView.Popup, HasPopupAtTop());
	}
	
	public void NewPopup(string _s, string _yes, string _no, Action _a_yes, Action _a_no = null) {
		comp_popup.Init(_s, _yes, _no, _a_yes, _a_no);
		AddViewOnTop(UIView.Popup, HasPopupAtTop());
	}
	
	public void NewSkinPopup(string _cost, Action _a_yes, Action _a_no) {
		comp_popup_mp.InitSkin(_cost, _a_yes, _a_no);
		AddViewOnTop(UIView.Popup_MP, HasPopupAtTop());
	}
	
	public void NewSADPopup(int _left, Action _a_yes, Action _a_no) {
		comp_popup_mp.InitSAD(_left, _a_yes, _a_no);
		AddViewOnTop(UIView.Popup_MP, HasPopupAtTop());
	}
	
	public void NewNotEnoughCurrencyPopup(PriceData _price) {
		// The MP coin check comes first. A price typed MPCoin, or a mixed price whose MP coin part
		// exceeds the balance, gets the generic not-enough-coins text.
		if (_price.type == PriceType.MPCoin || (_price.i_mpCoin > 0 && _price.i_mpCoin > PlayerData.Instance.i_mpCoins)) {
			comp_popup.Init(Localization.Get("not_enough_coins"), Localization.Get("OK"), null);
			AddViewOnTop(UIView.Popup, HasPopupAtTop());
		} else if (_price.type == PriceType.Coin || (_price.i_coin > 0 && _price.i_coin > PlayerData.Instance.i_coins)) {
			// Gem shortfall: a coin price of 700 with 500 coins shows 200. A price that fails
			// neither check shows nothing.
			NewNotEnoughGemPopup(_price.i_coin - PlayerData.Instance.i_coins);
		}
	}
	
	public void NewAskForLikePopup() {
		NewAskForRatingPopup();
	}
	
	public void NewAskForRatingPopup() {
		AnalyticsController.LogEvent("ask_rating_show");
		// The rating popup appears only when the rate flag from the interface singleton is set.
		if (BELTEVANInterface.Instance.GetRateFlag()) {
			comp_popup_rating.Init(() => {
				AnalyticsController.LogEvent("ask_rating_yes");
				PlayerData.Instance.b_askedRating = true;
				PlayerData.SaveAndWrite();
				BELTEVANBridge.Instance.ToRating();
				RemoveViewOnTop();
				// Accepting the rating gives a fixed 1000 gems, shown with the usual halt, popup
				// and trail sequence.
				PlayerData.Instance.i_coins += 1000;
				PlayerData.SaveAndWrite();
				HaltGemUpdate();
				NewGemPopup(1000, Localization.Get("got_gems"), Localization.Get("confirm"), () => {
					RemoveAllViews(UIView.Popup_Gem);
					DOGemTrail(comp_popup_gem.btn_ok.transform.position);
				});
			}, () => {
				PlayerData.Instance.b_askedRating = true;
				PlayerData.Instance.b_ratingLater = true;
				// Choosing later stores the time so _OnViewShowedStart can ask again after at
				// least one day.
				PlayerData.Instance.d_askForRatingTime = Ixnonia.Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime);
				PlayerData.SaveAndWrite();
				RemoveViewOnTop();
			});
			AddViewOnTop(UIView.Popup_Rating, HasPopupAtTop());
		}
	}
	
	public void NewAskForCommentPopup() {
		comp_popup_comment.Init((_form) => {
			AnalyticsController.LogEvent("ask_comment_send");
			PlayerData.Instance.b_askedRating = true;
			PlayerData.SaveAndWrite();

			// Each of the six checkboxes is sent as "true" or "false". The comment and language
			// are URL-escaped, and the version, device model and bundle ID are added.
			string url = string.Format("https://feedback-service.example/submitComment?gameplay={0}&control={1}&sound={2}&art={3}&UI={4}&others={5}&comment={6}&lang={7}&v={8}&d={9}&b={10}", 
			_form.b_gameplay ? "true" : "false", _form.b_control ? "true" : "false", _form.b_sound ? "true" : "false", _form.b_art ? "true" : "false", _form.b_ui ? "true" : "false", _form.b_others ? "true" : "false", WWW.EscapeURL(_form.s_comment),
			WWW.EscapeURL(Localization.language), PlatformSettings.currentPlatform.version, SystemInfo.deviceModel, PlatformSettings.currentPlatform.bundleID);
			Debug.Log("URL: " + url);
			// The request is sent asynchronously and the view closes without waiting; the response
			// or its absence is only logged.
			HTTPRequest req = new HTTPRequest(new Uri(url), (__req, __res) => {
				if (__res != null) {
					Debug.Log("Submitted comment: " + __res.DataAsText);
				} else {
					Debug.Log("Submitted comment: no response");
				}
			});
			req.Send();

			RemoveViewOnTop();
		}, () => {
			PlayerData.Instance.b_askedRating = true;
			PlayerData.SaveAndWrite();
			RemoveViewOnTop();
		});
		AddViewOnTop(UIView.Popup_Comment, HasPopupAtTop());
	}
	public void NewAskForQuitPopup() {
		// A game in progress is saved before the bridge singleton handles the quit.
		if (GameController.Instance.m_state == GameState.Playing) {
			GameController.Instance.ForceSave();
		}
		BELTEVANBridge.Instance.Quit();
	}
	
	public void NewAskForGameQuitPopup() {
		BELTEVANBridge.Instance.Quit();
	}

	public void NewCannotUsePopup() {
		comp_popup.Init(Localization.Get("cannot_use"), Localization.Get("OK"), null);
		AddViewOnTop(UIView.Popup, HasPopupAtTop());
	}
	public void NewNotEnoughGemPopup(int _gem) {
		// The buy button closes this popup and opens the IAP shop; cancel has no callback.
		comp_popup_gem.Init(Localization.Get("not_enough_gems"), _gem, Localization.Get("ask_buy"), Localization.Get("cancel"), () => {
			RemoveViewOnTop();
			AddViewOnTop(UIView.IAP, false, false);
		}, null);
		AddViewOnTop(UIView.Popup_Gem, HasPopupAtTop());
	}
	
	public void NewNotEnoughGemADPopup(int _gem, Action _callback) {
		// No-ad owners cannot watch ads, so they get a plain not-enough-gems message instead of
		// the ad offer.
		if (PlayerDataController.Instance.isNoADPurchased()) {
			comp_popup.Init(Localization.Get("not_enough_gems"), Localization.Get("ok"), null);
			AddViewOnTop(UIView.Popup, HasPopupAtTop());
			return;
		}

		AnalyticsController.LogEvent("no_more_gems");
		comp_popup_gem.Init(Localization.Get("ask_watch_ads_buy_item"), _gem, Localization.Get("cancel"), () => {
			// The debounce borrows the UFO gem component's timer, so this button and the UFO gem
			// watch button share one 1 s window.
			if (comp_ufo_gem.f_invalidateTimer > 0f) {
				return;
			}
			comp_ufo_gem.f_invalidateTimer = 1f;
			AnalyticsController.LogEvent("no_more_gems_ad");
			AdsController.Instance.ShowIncentivizedAd(() => {
				AnalyticsController.LogEvent("no_more_gems_get");
				PlayerData.Instance.i_coins += GameSettings.Instance.i_adsReward;
				PlayerData.SaveAndWrite();
				HaltGemUpdate();
				NewGemPopup(GameSettings.Instance.i_adsReward, Localization.Get("got_gems"), Localization.Get("confirm"), () => {
					RemoveAllViews(UIView.Popup_Gem);
					DOGemTrail(comp_popup_gem.btn_ok.transform.position);
					// _callback runs after the player confirms the gem popup, so the power handler
					// retries with the new balance.
					_callback();
				});
				AchievementController.Instance.WatchedAdsForSP();
			});
		}, null);
		AddViewOnTop(UIView.Popup_Gem, HasPopupAtTop());
	}
	
	public void NewUFOGemADPopup(int _gem) {
		// With an ad ready, the popup offers the gems for watching. Otherwise the analytics record
		// whether an ad was loading or absent, and the free popup with i_ufoGemReward_noAds is
		// shown instead.
		if (AdsController.Instance.CanShowIncentivizedAd()) {
			AnalyticsController.LogEvent("ufo_" + _gem.ToString() + "_show");
			comp_ufo_gem.Init(Localization.Get("time_bonus"), _gem, () => {
				RemoveViewOnTop();
			}, () => {
				if (comp_ufo_gem.f_invalidateTimer > 0f) {
					return;
				}
				comp_ufo_gem.f_invalidateTimer = 1f;
				AnalyticsController.LogEvent("ufo_" + _gem.ToString() + "_click");
				AdsController.Instance.ShowIncentivizedAd(() => {
					AnalyticsController.LogEvent("ufo_" + _gem.ToString() + "_get");
					PlayerData.Instance.i_coins += _gem;
					PlayerData.SaveAndWrite();
					// The buttons are disabled right after the ad so the reward cannot be claimed
					// twice during the 0.3 s before the popup closes and the trail starts.
					comp_ufo_gem.EnableBtns(false);
					HaltGemUpdate();
					DOTween.Sequence().AppendInterval(0.3f).AppendCallback(() => {
						RemoveViewOnTop();
						DOGemTrail(comp_ufo_gem.lbl_coins.transform.position);
					});
					AchievementController.Instance.WatchedAdsForSP();
				});
			}, true);
			AddViewOnTop(UIView.UFO_Gem, HasPopupAtTop());
		} else {
			if (AdsController.Instance.IsLoadingIncentivizedAd()) {
				AnalyticsController.LogEvent("ufo_dl_ads");
			} else {
				AnalyticsController.LogEvent("ufo_no_ads");
			}
			NewUFOGemPopup(GameSettings.Instance.i_ufoGemReward_noAds);
		}
	}

	public void NewUFOGemPopup(int _gem) {
		AnalyticsController.LogEvent("ufo_" + _gem.ToString() + "_show");
		comp_ufo_gem.Init(Localization.Get("time_bonus"), _gem, Localization.Get("cool"), () => {
			// These gems are added only when the player presses the button; closing the view any
			// other way grants nothing.
			PlayerData.Instance.i_coins += _gem;
			PlayerData.SaveAndWrite();
			RemoveViewOnTop();
			DOGemTrail(comp_ufo_gem.lbl_coins.transform.position);
		}, false);
		AddViewOnTop(UIView.UFO_Gem, HasPopupAtTop());
	}

	public void NewUFOIAPPopup(InAppPurchaseInfo _info, CN_PB.Product _prod, CN_PB.Product _orgProd, float _discount) {
		// The analytics name uses the last character of the store ID; an ID ending in "2" logs
		// ufo_iap2_show.
		AnalyticsController.LogEvent("ufo_iap" + _info.ID[_info.ID.Length - 1] + "_show");
		comp_ufo_iap.Init(_info, _prod, _orgProd, _discount, () => {
			// The product is remembered so _onPurchaseSuccess can recognise this purchase and
			// close the UFO offer along with the gem popup.
			s_pendingUFOIAP = _info.productIdentifier;
			IAPController.GetInstance().purchaseProduct(s_pendingUFOIAP);
		});
		AddViewOnTop(UIView.UFO_IAP, HasPopupAtTop());
	}

	public void Game_UFOWheel_AD() {
		bool b_free = GameSettings.Instance.FreeUFO(true);
		if (AdsController.Instance.CanShowIncentivizedAd()) {
			AnalyticsController.LogEvent("sp_ufo_ads");
			List<UFOReward> l_shown;
			int index;
			// Picks the outcome and the five wheel slots from the persisted ad-wheel seeds. isCoin
			// tells which seeds to advance afterwards.
			bool isCoin = GetUFOWheelReward(l_reward_AD, l_reward_AD_chance_type, l_reward_AD_chance_real, ref PlayerData.Instance.seed_AD_type, ref PlayerData.Instance.pos_AD_type, ref PlayerData.Instance.seed_AD, ref PlayerData.Instance.pos_AD, out l_shown, out index);
			if (!b_free) {
				comp_wheel.InitAD(l_shown, new List<float> {0.2f, 0.2f, 0.2f, 0.2f, 0.2f}, index, () => {
					UFOWheel_Finish(l_shown[index], true, false);
				}, () => {
					AnalyticsController.LogEvent("sp_ufo_ads_clicked");
					// On the non-free path the seeds advance and are saved only after the ad
					// completes, so a player who skips the ad meets the same outcome next time.
					AdsController.Instance.ShowIncentivizedAd(() => {
						AnalyticsController.LogEvent("_ads_ufo");
						comp_wheel.StartWheel();
						Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD_type, ref PlayerData.Instance.pos_AD_type, l_reward_AD_chance_type);
						// The item seed advances only when an item was chosen, so coin outcomes do
						// not use up the item sequence.
						if (!isCoin) {
							Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD, ref PlayerData.Instance.pos_AD, l_reward_AD_chance_real);
						}
						PlayerData.SaveAndWrite();
					});
				}, () => {
					RemoveViewOnTop();
				}, 0.75f);
			} else {
				// On a free ad wheel the seeds advance and are saved at once, and the finish is
				// treated as tutorial, so no reward analytics are logged.
				Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD_type, ref PlayerData.Instance.pos_AD_type, l_reward_AD_chance_type);
				if (!isCoin) {
					Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD, ref PlayerData.Instance.pos_AD, l_reward_AD_chance_real);
				}
				PlayerData.SaveAndWrite();
				comp_wheel.Init(l_shown, new List<float> {0.2f, 0.2f, 0.2f, 0.2f, 0.2f}, index, () => {
					UFOWheel_Finish(l_shown[index], false, true);
				}, 0.75f);
			}
			AddViewOnTop(UIView.Wheel, false, false);
		} else {
			if (AdsController.Instance.IsLoadingIncentivizedAd()) {
				AnalyticsController.LogEvent("sp_ufo_dl_Ads");
			} else {
				AnalyticsController.LogEvent("sp_ufo_no_Ads");
			}
			// Without an ad the player still gets a wheel, drawn from the free reward table.
			Game_UFOWheel_Free();
		}
	}

	public void Game_UFOWheel_Free() {
		bool tutorial = GameSettings.Instance.FreeUFO(false);
		AnalyticsController.LogEvent("sp_ufo_normal");
		List<UFOReward> l_shown;
		int index;
		bool isCoin = GetUFOWheelReward(l_reward_free, l_reward_free_chance_type, l_reward_free_chance_real, ref PlayerData.Instance.seed_free_type, ref PlayerData.Instance.pos_free_type, ref PlayerData.Instance.seed_free, ref PlayerData.Instance.pos_free, out l_shown, out index);
		// The free wheel always advances and saves its seeds before spinning, because it has no ad
		// step that could be skipped.
		Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_free_type, ref PlayerData.Instance.pos_free_type, l_reward_free_chance_type);
		if (!isCoin) {
			Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_free, ref PlayerData.Instance.pos_free, l_reward_free_chance_real);
		}
		PlayerData.SaveAndWrite();
		comp_wheel.Init(l_shown, new List<float> {0.2f, 0.2f, 0.2f, 0.2f, 0.2f}, index, () => {
			UFOWheel_Finish(l_shown[index], false, tutorial);
		}, 0.75f);
		AddViewOnTop(UIView.Wheel, false, false);
	}

	public bool GetUFOWheelReward(List<UFOReward> _rewardsTypes, List<int> _rewardTypeChances, List<int> _rewardChances, ref int _seed_type, ref int _pos_type, ref int _seed, ref int _pos, out List<UFOReward> _rewards, out int _index) {
		// Pairs each reward with its chance value by index, so _rewardChances must be at least as
		// long as _rewardsTypes.
		List<UFORewardChance> l_all = new List<UFORewardChance>();
		for (int i = 0; i < _rewardsTypes.Count; i++) {
			l_all.Add(new UFORewardChance {reward = _rewardsTypes[i], chance_real = _rewardChances[i]});
		}

		List<UFORewardChance> l_items = new List<UFORewardChance>();
		List<UFORewardChance> l_coins = new List<UFORewardChance>();
		List<UFORewardChance> l_shown = new List<UFORewardChance>();
		for (int i = 0; i < l_all.Count; i++) {
			UFOReward r = l_all[i].reward;
			// Gem rewards go to the coin pool and are always shown on the wheel. Every other
			// reward goes to the item pool.
			if (r == UFOReward.gem_30 || r == UFOReward.gem_40 || r == UFOReward.gem_50 || r == UFOReward.gem_1000 || r == UFOReward.gem_1500 || r == UFOReward.gem_2000) {
				l_coins.Add(l_all[i]);
				l_shown.Add(l_all[i]);
			} else {
				l_items.Add(l_all[i]);
			}
		}

		UFORewardChance picked = null;
		List<string> l_types = new List<string> {"Coin", "Item"};
		Debug.Log("Determine Coin / Item: ");
		// The two log calls only print upcoming seeded results and do not change the seeds.
		Ixnonia.Utils.LogListFromSeed<string>(_seed_type, _pos_type, _rewardTypeChances, l_types);
		Debug.Log("Determine Item: ");
		Ixnonia.Utils.LogListFromSeed<UFORewardChance>(_seed, _pos, l_items.ConvertAll(x => x.chance_real), l_items);

		bool isCoin = false;
		string type = Ixnonia.Utils.PickFromListFromSeed<string>(ref _seed_type, ref _pos_type, _rewardTypeChances, l_types);
		if (type == "Coin") {
			// The gem is chosen with Unity's global Random and not from the saved seed. Two random
			// items then fill the wheel, giving 3 gems and 2 items, which matches the five 0.2
			// slots the callers pass.
			picked = l_coins[UnityEngine.Random.Range(0, l_coins.Count)];
			Ixnonia.Utils.PickFromList<UFORewardChance>(l_items, 2, ref l_shown);
			isCoin = true;
		} else {
			bool retry = true;
			while (retry) {
				retry = false;
				picked = Ixnonia.Utils.PickFromListFromSeed<UFORewardChance>(ref _seed, ref _pos, l_items.ConvertAll(x => x.chance_real), l_items);
				// A power that cannot be used right now is redrawn after advancing the item seed.
				// The gem2 rewards and any reward without a check are accepted as drawn.
				if (picked.reward == UFOReward.Remove && !GameController.Instance.gc_power.b_canRemove(true)) {
					retry = true;
				} else if (picked.reward == UFOReward.Renew && !GameController.Instance.gc_power.b_canRemove2(true)) {
					retry = true;
				} else if (picked.reward == UFOReward.Rewind && !GameController.Instance.gc_power.b_canRewind(true)) {
					retry = true;
				} else if (picked.reward == UFOReward.Shuffle && !GameController.Instance.gc_power.b_canShuffle(true)) {
					retry = true;
				} else if (picked.reward == UFOReward.Swap && !GameController.Instance.gc_power.b_canSwap(true)) {
					retry = true;
				} else if (picked.reward == UFOReward.Upgrade && !GameController.Instance.gc_power.b_canUpgrade(true)) {
					retry = true;
				}
				if (retry) {
					// Advancing uses the full _rewardChances list, including the zero gem entries,
					// while picking uses the chances of the item pool only.
					Ixnonia.Utils.AdvanceRandom(ref _seed, ref _pos, _rewardChances);
					Debug.Log("Retry Determine Item: ");
					Ixnonia.Utils.LogListFromSeed<UFORewardChance>(_seed, _pos, l_items.ConvertAll(x => x.chance_real), l_items);
				}
			}
			// The picked item is removed before the filler is drawn, so the wheel never shows the
			// same item twice; this also gives five slots (3 gems, the pick and one filler).
			l_items.Remove(picked);
			l_shown.Add(picked);
			l_shown.Add(l_items[UnityEngine.Random.Range(0, l_items.Count)]);
		}

		GenericUtils.Shuffle<UFORewardChance>(l_shown);
		// Shuffling mixes the slot order; _index is looked up afterwards so it still points at the
		// picked reward.
		_index = l_shown.IndexOf(picked);
		_rewards = l_shown.ConvertAll(x => x.reward);
		return isCoin;
	}

	public void UFOWheel_Finish(UFOReward _reward, bool _isAD, bool _tutorial = false) {
		if (!_tutorial) {
			if (_isAD) {
				AnalyticsController.LogEvent("sp_ufo_ads_" + _reward.ToString().ToLower());
			} else {
				AnalyticsController.LogEvent("sp_ufo_nor_" + _reward.ToString().ToLower());
			}
		}
		// The wheel callbacks are cleared first so a second finish event cannot grant the reward
		// again.
		comp_wheel.RemoveCallbacks();
		if (_reward == UFOReward.Remove || _reward == UFOReward.Renew || _reward == UFOReward.Rewind || _reward == UFOReward.Shuffle || _reward == UFOReward.Swap || _reward == UFOReward.Upgrade) {
			// Power rewards open an ask panel. Accepting closes the wheel and uses the power for
			// free once the close tween ends; declining only closes it.
			comp_wheel.ShowAskPanel(() => {
				RemoveViewOnTop();
				viewController.OnTweenCompletion(() => {
					comp_game.UsePowerForFree(_reward, true);
				});
			}, () => {
				RemoveViewOnTop();
			});
		} else if (_reward == UFOReward.gem_30 || _reward == UFOReward.gem_40 || _reward == UFOReward.gem_50 || _reward == UFOReward.gem_1000 || _reward == UFOReward.gem_1500 || _reward == UFOReward.gem_2000) {
			int gem = 0;
			switch (_reward) {
				case UFOReward.gem_30:
					gem = 30;
					break;
				case UFOReward.gem_40:
					gem = 40;
					break;
				case UFOReward.gem_50:
					gem = 50;
					break;
				case UFOReward.gem_1000:
					gem = 1000;
					break;
				case UFOReward.gem_1500:
					gem = 1500;
					break;
				case UFOReward.gem_2000:
					gem = 2000;
					break;
			}
			PlayerData.Instance.i_coins += gem;
			PlayerData.SaveAndWrite();
			DOGemTrail(comp_wheel.wheel.tex_base_reward.transform.position);
			// The wheel stays open until the gem trail has had its full duration to fly from the
			// reward slot.
			DOTween.Sequence().AppendInterval(trail_gem.Duration()).AppendCallback(() => {
				RemoveViewOnTop();
			});
		} else if (_reward == UFOReward.gem2_3m || _reward == UFOReward.gem2_10m || _reward == UFOReward.gem2_30m) {
			double d_until = TimeController.Instance.d_currentTime;
			switch (_reward) {
				case UFOReward.gem2_3m:
					d_until += 180d;
					break;
				case UFOReward.gem2_10m:
					d_until += 600d;
					break;
				case UFOReward.gem2_30m:
					d_until += 1800d;
					break;
			}
			// Double-coin time is extended only when the new end is later. With 20 minutes left,
			// gem2_3m changes nothing, while gem2_30m moves the end to 30 minutes from now.
			if (d_until > PlayerData.Instance.d_doubleCoin) {
				PlayerData.Instance.d_doubleCoin = d_until;
				viewController.OnTweenCompletion(() => {
					comp_game.UpdateDCoin();
				});
				PlayerData.SaveAndWrite();
			}
			RemoveViewOnTop();
		} else {
			RemoveViewOnTop();
		}
	}

	public void NewAskForContinuePopup() {
		// The ad button goes through Game_Clicked_Continue, which handles no-ad owners, the
		// debounce and the case with no ad ready. Cancel finishes the game.
		comp_popup.InitAD(Localization.Get("game_over_ask_ads_for_continue"), Localization.Get("cancel"), Game_Clicked_Continue, () => {
			RemoveViewOnTop();
			GameController.Instance.Finish();
		});
		AddViewOnTop(UIView.Popup, HasPopupAtTop());
	}
	
	public void NewGameOverPopup() {
		// Use resumes play so the player can spend a power; ignore finishes the game.
		comp_popup.Init(Localization.Get("useItem_beforeGameover"), Localization.Get("use"), Localization.Get("ignore"), () => {
			RemoveViewOnTop();
			GameController.Instance.Resume();
		}, () => {
			RemoveViewOnTop();
			GameController.Instance.Finish();
		}, false);
		AddViewOnTop(UIView.Popup, HasPopupAtTop());
	}

	public void NewDailyRewardPopup(int _gem) {
		comp_daily_reward.Init(Localization.Get("daily_rewards"), _gem, Localization.Get("confirm"), () => {
			RemoveViewOnTop();
		}, PlayerData.Instance.b_freeItemFiveTimes_perDay || PlayerData.Instance.b_freeItemThreeTimes_perDay || PlayerData.Instance.b_freeItemTwoTimes_perDay);
		AddViewOnTop(UIView.Daily_Reward, HasPopupAtTop());
	}
	
	public void NewGemPopup(int _gem, string _msg, string _ok, Action _callback) {
		comp_popup_gem.InitSingle(_msg, _gem, _ok, _callback);
		AddViewOnTop(UIView.Popup_Gem, HasPopupAtTop());
	}

	private void addGameListeners() {
		// All of these are static events, so each += here is matched by a -= in
		// removeGameListeners.
		GameController.OnStateChange += _onStateChange;
		GameController.OnInitAsNew += _onInitAsNew;
		GameController.OnInitFromProgress += _onInitFromProgress;
		OnFinishedShowView += _onFinishedShowView;
		OnAddedView += _onAddedView;
		IAPController.OnPurchaseSuccess += _onPurchaseSuccess;
		GC.GC_Power.OnUsedPowerPaid += _onUsedItemPaid;
	}
	
	private void removeGameListeners() {
		GameController.OnStateChange -= _onStateChange;
		GameController.OnInitAsNew -= _onInitAsNew;
		GameController.OnInitFromProgress -= _onInitFromProgress;
		OnFinishedShowView -= _onFinishedShowView;
		OnAddedView -= _onAddedView;
		IAPController.OnPurchaseSuccess -= _onPurchaseSuccess;
		GC.GC_Power.OnUsedPowerPaid -= _onUsedItemPaid;
	}

	private void _onUsedItemPaid(GC.GC_Power.Type _type) {
		Game_Item_Recommend();
	}
	
	private void _onInitAsNew() {
		// Returning from the tutorial does not count as a new single-player game in analytics.
		if (!comp_game.b_backAfterTutorial && GameController.Instance.m_mode == GameMode.Single) {
			AnalyticsController.LogEvent("sp_new_game");
		}

		// Headstart offers are queued only for non-tutorial single-player games once the tutorial
		// has been seen. _onFinishedShowView runs them when the Game view finishes showing.
		if (PlayerData.Instance.b_showedTutorial && GameController.Instance.m_mode == GameMode.Single && !GameController.Instance.b_tutorial) {
			b_pendingHeadstart = true;
		}
	}
	
	private void _onStateChange(GameState _from, GameState _to) {
		switch(_to) {
			case GameState.Start :
				// Each state rebuilds the stack from empty. In the Start state, a pending free
				// theme is shown on top of the Start view.
				RemoveAllViews();
				AddViewOnTop(UIView.Start, false, false);
				if (PlayerData.Instance.b_pendingTheme) {
					comp_theme.InitAsFree();
					AddViewOnTop(UIView.Theme, true, false);
				}
				break;
			case GameState.Playing :
				// Any game start arms the rating prompt that _OnViewShowedStart checks on the next
				// return to the title.
				b_readyAskForRating = true;
				RemoveAllViews();
				if (GameController.Instance.m_mode == GameMode.Single) {
					AddViewOnTop(UIView.Game, false, false);
				} else if (GameController.Instance.m_mode == GameMode.Survival) {
					uiMP.Surv_Start();
				}
				break;
			case GameState.GameOver :
				comp_game.ResetState();
				RemoveAllViews();
				AddViewOnTop(UIView.GameOver, false, false);
				break;
			case GameState.Continue :
				// Waits 1 s before deciding. An unused continue, or the debug override, with a
				// free continue or a ready ad, opens the continue wheel; every other case shows
				// the game-over popup.
				DOTween.Sequence().AppendInterval(1f).AppendCallback(() => {
					if (!GameController.Instance.gc_continue.b_used || DebugSettings.Instance.b_alwaysContinue) {
						if (AdsController.Instance.CanShowIncentivizedAd()) {
							AnalyticsController.LogEvent("sp_continue_Show");
						} else if (AdsController.Instance.IsLoadingIncentivizedAd()) {
							AnalyticsController.LogEvent("sp_continue_dl_Ads");
						} else {
							AnalyticsController.LogEvent("sp_continue_dl_Ads");
						}
						if (GameSettings.Instance.FreeContinue() || AdsController.Instance.CanShowIncentivizedAd()) {
							Game_Continue();
						} else {
							Debug.LogWarning("Showing game over because no Ads available yet");
							NewGameOverPopup();
						}
					} else {
						NewGameOverPopup();
					}
				});
				break;
		}
	}
	
	private void _onInitFromProgress(Progress _prog) {
		comp_game.Init(false, false, false);
	}
	
	private void _onFinishedShowView(UIView _view) {
		if (_view == UIView.Start) {
			_OnViewShowedStart();
		} else if (_view == UIView.Result) {
			_OnViewShowedResult();
		} else if (_view == UIView.Game) {
			// The queued headstart runs once, when the Game view has finished its show transition.
			if (b_pendingHeadstart) {
				b_pendingHeadstart = false;
				Game_Headstart();
			}
		}

		// The one-shot recommendation armed in Awake fires on whichever of Game or Start finishes
		// showing first.
		if (b_rec_bundle) {
			if (_view == UIView.Game || _view == UIView.Start) {
				b_rec_bundle = false;
				Title_Recommend_Bundle();
			}
		}
	}
	
	public void _OnViewShowedStart() {
		if (b_readyAskForRating) {
			// A first ask needs at least one completed game this version. After "later", the next
			// ask needs at least one day since the stored time. Either way the flag is cleared, so
			// it runs at most once per game played.
			if (!PlayerData.Instance.b_askedRating && PlayerData.Instance.i_completedGamesThisVersion >= 1) {
				b_readyAskForRating = false;
				NewAskForLikePopup();
				return;
			} else if (PlayerData.Instance.b_ratingLater) {
				if ((TimeController.Instance.currentTime - Ixnonia.Utils.UnixTimeStampToDateTime_Local(PlayerData.Instance.d_askForRatingTime)).TotalDays >= 1d) {
					b_readyAskForRating = false;
					PlayerData.Instance.b_ratingLater = false;
					NewAskForLikePopup();
					return;
				}
			}
		}
	}
	
	void _OnViewShowedResult() {
		// Every result view counts a game, and an interstitial plays only when the ads controller
		// allows one and no-ad has not been bought.
		AdsController.Instance.i_games++;
		if (AdsController.Instance.CanShowInterstitialAd() && !PlayerDataController.Instance.isNoADPurchased()) {
			AdsController.Instance.ShowInterstitialAd();
			AchievementController.Instance.WatchedAdsForSP();
		}
	}
	
	private void _onAddedView(UIView _view) {
		if (_view == UIView.Start) {
			tileView.go_parent.SetActive(false);
			tileView.go_shadow.SetActive(false);
			AnalyticsController.LogEvent("game_start_game");
		} else if(_view == UIView.GameOver) {
			tileView.go_shadow.SetActive(false);
		} else if(_view == UIView.Result) {
			tileView.go_parent.SetActive(false);
			tileView.go_shadow.SetActive(false);
		}
	}
	
	private void _onPurchaseSuccess(InAppPurchaseInfo info) {
		PlayerData.Instance.b_boughtIAP = true;
		PlayerData.Instance.b_justBoughtIAP = true;
		PlayerData.SaveAndWrite();

		StartCoroutine(refreshShop());

		// The no-ad check reads the store product for the ID; the banner is hidden at the end of
		// the frame and only outside the editor.
		if (IAPController.GetInstance().getStoreKitProduct(info.productIdentifier).noAd) {
			StartCoroutine(handleNoAdIAP());
		}
		// A UFO offer purchase closes the UFO view together with the gem popup. Other purchases
		// get a gem popup only when they carry gems.
		if (s_pendingUFOIAP == info.productIdentifier) {
			AnalyticsController.LogEvent("ufo_iap" + s_pendingUFOIAP[s_pendingUFOIAP.Length - 1] + "_buy");
			s_pendingUFOIAP = null;
			HaltGemUpdate();
			NewGemPopup(info.amount, Localization.Get("got_gems"), Localization.Get("confirm"), () => {
				RemoveAllViews(UIView.UFO_IAP);
				RemoveAllViews(UIView.Popup_Gem);
				DOGemTrail(comp_popup_gem.btn_ok.transform.position);
			});
		} else if (info.amount > 0){
			HaltGemUpdate();
			NewGemPopup(info.amount, Localization.Get("got_gems"), Localization.Get("confirm"), () => {
				RemoveAllViews(UIView.Popup_Gem);
				DOGemTrail(comp_popup_gem.btn_ok.transform.position);
			});
		}
		// Free item products update the power buttons at once when the game view is showing.
		if (info.ID.StartsWith("freeItem") && comp_game.isShowing) {
			comp_game.UpdatePower();
		}
	}
	
	private IEnumerator refreshShop() {
		yield return new WaitForEndOfFrame();
		comp_IAP.Refresh();
	}
	
	private IEnumerator handleNoAdIAP() {
		yield return new WaitForEndOfFrame();
		if (!Application.isEditor) {
			BELTEVANInterface.Instance.HideBanner();
		}
	}
	
	public bool LateUpdate_BackBtn(UIView _view) {
		// The flag is consumed only when the view asking is the one on top, so a second check in
		// the same frame returns false.
		if (currentViewEnum == _view && b_pressedBack) {
			b_pressedBack = false;
			return true;
		}
		return false;
	}
	
	public bool LateUpdate_EnterBtn(UIView _view) {
		// True while the given view is on top and this frame's text input is exactly one newline.
		// Nothing is consumed.
		if (currentViewEnum == _view && Input.inputString == "\n") {
			return true;
		}
		return false;
	}

	protected override void onClicked(UIBtn _btn) {
		base.onClicked(_btn);
		if (_btn == UIBtn.Back) {
			RemoveViewOnTop();
		}
	}

	bool HasPopupAtTop() {
		// These nine popup-type views are the ones that count as a popup on top when the other
		// popup helpers call AddViewOnTop.
		return currentViewEnum == UIView.Popup_MP || currentViewEnum == UIView.Popup || currentViewEnum == UIView.Popup_Comment || currentViewEnum == UIView.Popup_Gem || currentViewEnum == UIView.Popup_Rating || currentViewEnum == UIView.UFO_Gem || currentViewEnum == UIView.CP_Quit || currentViewEnum == UIView.Daily_Reward || currentViewEnum == UIView.UFO_IAP;
	}
	
	public override bool CanClick() {
		// Clicks are accepted only while no menu tween is running; Update also uses this to gate
		// the back key.
		return viewController.l_menuTweens.Count == 0;
	}

	[ContextMenu("Find ref")]
	void d_debug() {
		// Editor context menu: fills the serialized references with the first object of each type
		// found in the scene.
		comp_surv = FindObjectOfType<MPComponent_Surv>();
		comp_mp_top = FindObjectOfType<MPComponent_Top>();
		comp_popup_mp = FindObjectOfType<MPComponent_Popup>();
		comp_headstart_dc = FindObjectOfType<HeadstartComponent_DC>();
		comp_headstart_up = FindObjectOfType<HeadstartComponent_Upgrade>();
		comp_headstart_theme = FindObjectOfType<HeadstartComponent_Theme>();
	}

	[ContextMenu("d")]
	public void d() {
		
		// Editor context menu: adds the Connecting overlay and removes it at once.
		AddViewOnTop(UIView.Connecting, false, false);
		RemoveAllViews(UIView.Connecting);
	}

	[ContextMenu("recommend x5 item")]
	public void r5i() {
		// Each recommend method shows the bundle popup for one product, and accepting starts its
		// purchase. The free item products also refresh the power buttons after a successful
		// purchase.
		comp_popup_bundle.Init("freeItemFiveTimes", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "freeItemFiveTimes"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
				comp_game.UpdatePower();
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}

	[ContextMenu("recommend x2 item upgrade")]
	public void r2iu() {
		comp_popup_bundle.Init("freeItemTwoTimesUpgradeSale", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "freeItemTwoTimesUpgradeSale"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
				comp_game.UpdatePower();
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}
	
	[ContextMenu("recommend x2 item")]
	public void r2i() {
		comp_popup_bundle.Init("freeItemTwoTimesSale", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "freeItemTwoTimesSale"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
				comp_game.UpdatePower();
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}
	
	[ContextMenu("recommend bundle 1")]
	public void rb1() {
		comp_popup_bundle.Init("bundle1", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "bundle1"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}
	
	[ContextMenu("recommend bundle 2")]
	public void rb2() {
		comp_popup_bundle.Init("bundle2", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "bundle2"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}
	
	[ContextMenu("recommend bundle 3")]
	public void rb3() {
		comp_popup_bundle.Init("bundle3", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "bundle3"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}

	[ContextMenu("recommend headstart")]
	public void rh() {
		comp_popup_bundle.Init("headstartBuilding", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "headstartBuilding"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}
	
	[ContextMenu("recommend double gem")]
	public void rd() {
		comp_popup_bundle.Init("doubleGem", () => {
			GameUtils.MakePurchase(new PriceData {s_iapID = "doubleGem"}, (__a, __b) => {
				RemoveAllViews(UIView.Popup_Bundle);
			});
		});
		AddViewOnTop(UIView.Popup_Bundle);
	}
}
