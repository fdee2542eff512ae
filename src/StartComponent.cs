/*
 * Runs the title screen and its single-player submenu. ShowCont switches between the title panel
 * and the submenu by running two tween animations in a DOTween sequence with the id "SP".
 * b_showingCont records which panel is in front, and the button callbacks, the back key and
 * OnBeginHide all branch on it. OnBeginShow always returns to the title with the submenu hidden.
 * LateUpdate also handles the back and enter keys and keeps a cached coin count.
 */
using UnityEngine;
using Ixnonia;
using DG.Tweening;

public class StartComponent : GenericMenuViewComponent {
	[Space(20F)]
	public GameObject go_title;
	public GenericMenuViewBtn btn_sp;
	public GenericMenuViewBtn btn_mp;

	[Space(20F)]
	public GameObject go_sp;
	public GenericMenuViewBtn btn_sp_back;
	public GenericMenuViewBtn btn_sp_new;
	public GenericMenuViewBtn btn_sp_cont;

	[Space(20F)]
	public GenericMenuViewBtn btn_tutorial;
	public GenericMenuViewBtn btn_leaderboard;
	public GenericMenuViewBtn btn_share;

	[Space(20F)]
	public GenericMenuViewBtn btn_theme;

	[Space(20F)]
	public UILabel lbl_ver;

	private int i_coins;

	[Space(20F)]
	public float f_nonGemAutoUpdateInterval;

	[Space(20F)]
	public GameObject go_banner_placeholder;
	public GameObject go_warning;

	[Space(10F)]
	public GameObject go_logo;
	public GameObject go_logo_cn;

	/// <summary>
	/// True while the submenu is the panel in front. The start button acts only when this is false,
	/// and continue and new act only when it is true.
	/// </summary>
	public bool b_showingCont;

	public void ShowCont(bool _b){
		b_showingCont = _b;
		// Both panels are turned on so the outgoing and incoming animations can play together. The
		// sequence's last callback then turns off the panel that was closed.
		go_sp.SetActive(true);
		go_title.SetActive(true);

		if (_b) {
			anim.Stop("StartClose");
			anim.Stop("TitleStartOpen");

			anim.Reset("TitleStartClose", false);
			anim.Reset("StartOpen", false);

			// Killing the previous "SP" sequence first stops a half-finished switch from later
			// turning off the panel that is now wanted.
			DG.Tweening.DOTween.Kill("SP", false);
			DG.Tweening.DOTween.Sequence().SetId("SP")
				.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "TitleStartClose", true, true))
				.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "StartOpen", true, true))
				.AppendCallback(() => {
					go_title.SetActive(false);
				});
		} else {
			anim.Stop("TitleStartClose");
			anim.Stop("StartOpen");

			anim.Reset("StartClose", false);
			anim.Reset("TitleStartOpen", false);

			DG.Tweening.DOTween.Kill("SP", false);
			DG.Tweening.DOTween.Sequence().SetId("SP")
				.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "StartClose", true, true))
				.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "TitleStartOpen", true, true))
				.AppendCallback(() => {
					go_sp.SetActive(false);
				});
		}
	}

	#region implemented abstract members of GenericMenuViewComponent

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();

		btn_sp.SetCallback (() => {
			if(!b_showingCont){
				UIController_Global.Instance.Title_Start();
			}
		});
		btn_mp.SetCallback (UIController_Global.Instance.Title_StartMP);

		btn_sp_cont.SetCallback (() => {
			if(b_showingCont){
				UIController.Instance.Title_Continue ();
			}
		});
		btn_sp_new.SetCallback (() => {
			if(b_showingCont){
				UIController.Instance.Title_New ();
			}
		});
		btn_sp_back.SetCallback (() => {
			ShowCont(false);
		});

		// Coin count cached when the view opens. LateUpdate refreshes it only after the interval
		// has run out.
		i_coins = PlayerData.Instance.i_coins;

		btn_leaderboard.SetCallback (SocialController.Instance.ShowLeaderboard);
		btn_share.SetCallback (ShareController.Instance.ShareText);

		btn_tutorial.SetCallback (UIController.Instance.Title_Tutorial);

		lbl_ver.text = "v" + PlatformSettings.currentPlatform.version;

		btn_theme.SetCallback (UIController.Instance.Title_Theme);

		go_title.SetActive(true);
		go_sp.SetActive(false);
		b_showingCont = false;

		DG.Tweening.DOTween.Kill("SP", false);
		
		anim.Stop("TitleStartClose");
		anim.Play("TitleStartOpen", true, true);

		Banner ();
		go_warning.SetActive(false);
		// Turning the warning off and on again runs OnDisable and OnEnable on its components each
		// time the view opens, provided its parents are active.
		go_warning.SetActive(true);
		go_logo.SetActive(false);
		go_logo_cn.SetActive(true);
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void OnBeginHide()
	{
		base.OnBeginHide();
		
		DG.Tweening.DOTween.Kill("SP", false);
		
		// Plays the close animation of whichever panel is in front when the view hides.
		if(b_showingCont){
			go_title.SetActive(false);
			anim.Stop("StartOpen");
			anim.Play("StartClose", true, true);
		} else {
			go_sp.SetActive(false);
			anim.Stop("TitleStartOpen");
			anim.Play("TitleStartClose", true, true);
		}

		CancelInvoke ("Banner");
	}

	void LateUpdate(){
		if(!isShowing){
			return;
		}
		
		if(UIController.Instance.LateUpdate_BackBtn(UIView.Start)){
			if(!b_showingCont){
				UIController.Instance.Quit ();
			} else {
				ShowCont(false);
			}
		}
		if(UIController.Instance.LateUpdate_EnterBtn(UIView.Start)){
			Debug.Log("C");
			UIController_Global.Instance.Title_Start ();
		}

		// The interval field only counts down and is never refilled here. After it first runs out,
		// the coin cache follows PlayerData on every frame the two differ.
		if (f_nonGemAutoUpdateInterval > 0) {
			f_nonGemAutoUpdateInterval -= Time.deltaTime;
		}
		if (f_nonGemAutoUpdateInterval <= 0 && i_coins != PlayerData.Instance.i_coins) {
			i_coins = PlayerData.Instance.i_coins;
		}
	}

	#endregion

	/// <summary>
	/// Shows the placeholder only while the SDK reports no banner on screen.
	/// </summary>
	private void Banner(){
		Utils.SetActive(go_banner_placeholder, !ASCSDKBridge.Instance.ShowingBanner());
	}


	public override void addListeners(){
		base.addListeners();
	}
	
	public override void removeListeners(){
		base.removeListeners();
	}

	[ContextMenu("Debug")]
	private void d_debug(){
	}
}
