/*
 * Builds the settings screen each time it opens. OnBeginShow wires each button and the slider to a
 * callback that changes a setting in AudioController or PlayerData, saves it where the callback
 * calls SaveAndWrite, and then calls UpdateState. UpdateState redraws the toggles, the slider and
 * the quality label from the stored values, so the callbacks and the first display share it.
 * LateUpdate closes the view on the platform back key, but only while the view is showing.
 */
using UnityEngine;
using Ixnonia;
using DG.Tweening;

public class SettingsComponent : GenericMenuViewComponent {
	public GenericMenuViewBtn btn_bgm;
	public GenericMenuViewBtn btn_sfx;
	public GenericMenuViewBtn btn_notif;

	public GameObject go_gpgs;
	public GenericMenuViewBtn btn_gpgs;

	[Space(20F)]
	public UISprite spr_bgm;
	public UISprite spr_sfx;
	public UISprite spr_notif;
	public UISprite spr_gpgs;

	public UISlider sld_sen;

	[Space(20F)]
	public GenericMenuViewBtn btn_quality;
	public UILabel lbl_quality;

	[Space(20F)]
	public GenericMenuViewBtn btn_lang;
	public UILabel lbl_lang;

	[Space(20F)]
	public UILabel lbl_ver;

	[Space(20F)]
	public GenericMenuViewBtn btn_close;

	[Space(20F)]
	public GameObject go_restore;
	public GenericMenuViewBtn btn_restore;

	/// <summary>
	/// Frame number of the last quality press that was handled. The quality callback ignores a
	/// second call in the same frame, so the flag is not flipped twice and left where it started.
	/// </summary>
	public int frame_quality;

	#region implemented abstract members of GenericMenuViewComponent

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();

		btn_close.SetCallback (UIController.Instance.Back);

		btn_bgm.SetCallback (() => {
			AudioController.ToggleMusic ();
			PlayerData.SaveAndWrite();
			UpdateState ();
		});
		btn_sfx.SetCallback (() => {
			AudioController.ToggleSFX ();
			UpdateState ();
		});
		btn_notif.SetCallback (() => {
			PlayerData.Instance.b_notif = !PlayerData.Instance.b_notif;
			PlayerData.SaveAndWrite ();
			UpdateState ();
			if(PlayerData.Instance.b_notif){
				NotificationController.Instance.registerNotification();
			}
		});

		// Maps slider position 0..1 to a stored value falling from 0.5 to 0.1. For example, value
		// 0.25 gives 0.4. UpdateState applies the inverse, (0.5 - f) / 0.4, which turns 0.4 back
		// into 0.25.
		sld_sen.onChange = Utils.GetCallback (() => {
			float f = Mathf.Lerp (0.5f, 0.1f, sld_sen.value);
			PlayerData.Instance.f_sen = f;
			PlayerData.SaveAndWrite();
			UpdateState();
		});

		go_gpgs.gameObject.SetActive(false);

		btn_quality.SetCallback (()=> {
			if(frame_quality == Time.frameCount){
				return;
			}
			frame_quality = Time.frameCount;

			AudioSet.playGenericSFX();

			PlayerData.Instance.b_quality = !PlayerData.Instance.b_quality;
			PlayerData.SaveAndWrite();
			UpdateState();
		});

		// Draws the toggles from the current state before the view appears, so they match settings
		// that were changed before it opened.
		UpdateState ();

		btn_lang.SetCallback (()=>{
			UIController.Instance.AddViewOnTop(UIView.Settings_Language, true, false);
		});
		lbl_lang.text = Utils.LangToLabel (Localization.language);

		lbl_ver.text = "v" + PlatformSettings.currentPlatform.version;

		go_restore.SetActive (true);
		btn_restore.SetCallback (UIController.Instance.Settings_Restore);
	}

	void LateUpdate(){
		if(!isShowing){
			return;
		}

		if(UIController.Instance == null){
			return;
		}
		if(UIController.Instance.LateUpdate_BackBtn(UIView.Settings)){
			UIController.Instance.Back();
		}
	}

	#endregion

	public void UpdateState(){
		spr_bgm.spriteName = AudioController.IsMusicOn ? "toggle_on" : "toggle_off";
		spr_sfx.spriteName = AudioController.IsSoundOn ? "toggle_on" : "toggle_off";
		spr_notif.spriteName = PlayerData.Instance.b_notif ? "toggle_on" : "toggle_off";

		// Inverse of the slider mapping: a stored 0.5 gives 0 and a stored 0.1 gives 1.
		sld_sen.value = (0.5f - PlayerData.Instance.f_sen) / 0.4f;

		spr_gpgs.spriteName = SocialController.Instance.b_authenicated ? "toggle_on" : "toggle_off";

		lbl_quality.text = PlayerData.Instance.b_quality? Localization.Get("high") : Localization.Get("normal");
	}


	/// <summary>
	/// Maps a language key to its flag sprite name. Any key not listed, including the same word in
	/// different casing, returns null.
	/// </summary>
	public string GetLangSprName(string _lang){
		switch (_lang) {
		case "english":
			return "language_eng";
		case "t.chinese":
			return "language_hk";
		case "s.chinese":
			return "language_ch";
		case "indonesian":
			return "language_ind";
		case "japanese":
			return "language_jpn";
		case "korean":
			return "language_kr";
		case "brazilian portuguese":
			return "language_brz";
		case "russian":
			return "language_ru";
		case "thai":
			return "language_thai";
		default:
			return null;
		}
	}

	[ContextMenu("Debug")]
	private void d_debug(){
	}
}
