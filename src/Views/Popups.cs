/*
 * Popup views built on GenericMenuViewComponent. Each Init call fills the labels, shows or hides
 * the buttons and binds their callbacks, so it has to run before the popup is used. A few views
 * bind their buttons in OnBeginShow instead, so that happens again on every showing.
 * BackViewComponent.LateUpdate turns the back request into a press of the subclass's backBtn, or
 * into UIController.Back when backBtn is null; PopupComponent does the same with its stored a_no.
 * PopupComponent.Or is the shared fallback: a null callback becomes
 * UIController.Instance.RemoveViewOnTop, so a button left without an action closes the top view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A view that Escape closes when it is on top: backBtn's callback runs, or the view goes Back when
/// it has no such button.
/// </summary>
public class BackViewComponent : GenericMenuViewComponent {
	/// <summary>
	/// Subclasses override this to name the button the back request presses. Null, the default,
	/// makes the back request call UIController.Back instead.
	/// </summary>
	protected virtual GenericMenuViewBtn backBtn {
		get { return null; }
	}

	void LateUpdate(){
		// The controller is asked only after isShowing and a non-null UIController.Instance, in
		// that order. view must hold the name of a UIView member, or Enum.Parse throws.
		if (!isShowing || UIController.Instance == null || !UIController.Instance.LateUpdate_BackBtn(Enum.Parse<UIView>(view))) {
			return;
		}
		// A backBtn that exists but is not active in the hierarchy swallows the back request, and
		// nothing runs.
		if (backBtn == null) {
			UIController.Instance.Back();
		} else if (backBtn.gameObject.activeInHierarchy) {
			// The button's stored callback goes through Ixnonia.Utils.Callback rather than being
			// invoked here directly.
			Ixnonia.Utils.Callback(backBtn.a_callback);
		}
	}
}

/// <summary>
/// A message with OK, or with yes and no. A missing callback closes the popup.
/// </summary>
public class PopupComponent : GenericMenuViewComponent {
	public UILabel lbl_msg;
	public GenericMenuViewBtn btn_ok;
	public UILabel lbl_ok;
	public GenericMenuViewBtn btn_yes;
	public UILabel lbl_yes;
	public GenericMenuViewBtn btn_no;
	public UILabel lbl_no;
	public GenericMenuViewBtn btn_ad;
	public bool b_back;

	/// <summary>
	/// The action the back request runs. Every Init sets it through Or, so after any Init it is
	/// never null.
	/// </summary>
	Action a_no;

	/// <summary>
	/// OK-only layout: btn_yes, btn_no and btn_ad are hidden. a_no becomes Or(null), so the back
	/// request closes the top view.
	/// </summary>
	public void Init(string _msg, string _ok, Action _a_ok){
		lbl_msg.text = _msg;
		lbl_ok.text = _ok;
		btn_ok.SetCallback (Or(_a_ok));
		a_no = Or(null);
		b_back = true;
		Btns(true, false, false);
	}

	/// <summary>
	/// Same as the six-argument overload with the back request enabled.
	/// </summary>
	public void Init(string _msg, string _yes, string _no, Action _a_yes, Action _a_no){
		Init(_msg, _yes, _no, _a_yes, _a_no, true);
	}

	/// <summary>
	/// With _back false, LateUpdate ignores the back request, so only the two buttons can close the
	/// popup.
	/// </summary>
	public void Init(string _msg, string _yes, string _no, Action _a_yes, Action _a_no, bool _back){
		lbl_msg.text = _msg;
		lbl_yes.text = _yes;
		lbl_no.text = _no;
		btn_yes.SetCallback (Or(_a_yes));
		a_no = Or(_a_no);
		// btn_no and the back request share one delegate, so both always do the same thing.
		btn_no.SetCallback (a_no);
		b_back = _back;
		Btns(false, true, false);
	}

	public void InitAD(string _msg, string _no, Action _a_ad, Action _a_no){
		lbl_msg.text = _msg;
		lbl_no.text = _no;
		// _a_ad is bound as given and is not passed through Or, unlike the other callbacks here.
		btn_ad.SetCallback (_a_ad);
		a_no = Or(_a_no);
		btn_no.SetCallback (a_no);
		b_back = true;
		Btns(false, false, true);
	}

	/// <summary>
	/// btn_no shows in both the yes/no and the ad layouts. For example, Btns(false, false, true)
	/// shows btn_no and btn_ad and hides btn_ok and btn_yes.
	/// </summary>
	void Btns(bool _ok, bool _yes, bool _ad){
		btn_ok.gameObject.SetActive (_ok);
		btn_yes.gameObject.SetActive (_yes);
		btn_no.gameObject.SetActive (_yes || _ad);
		btn_ad.gameObject.SetActive (_ad);
	}

	public static Action Or(Action _a){
		// ?? evaluates the right side only when _a is null. The delegate then targets the
		// controller instance current at the moment Or runs, not at the moment of the press.
		return _a ?? UIController.Instance.RemoveViewOnTop;
	}

	void LateUpdate(){
		// Unlike BackViewComponent, there is no null check on UIController.Instance, and the view
		// is always checked as UIView.Popup.
		if (isShowing && b_back && UIController.Instance.LateUpdate_BackBtn(UIView.Popup)) {
			a_no();
		}
	}
}

public class PopupGemComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		// The back request presses btn_no when it is shown, else btn_ok. If neither is shown,
		// btn_ok is inactive and the request does nothing.
		get { return btn_no.gameObject.activeSelf ? btn_no : btn_ok; }
	}

	public UILabel lbl_msg;
	public UILabel lbl_gem;
	public GenericMenuViewBtn btn_ok;
	public UILabel lbl_ok;
	public GenericMenuViewBtn btn_no;
	public UILabel lbl_no;
	public GenericMenuViewBtn btn_ad;

	/// <summary>
	/// _yes and _a_yes go to btn_ok, and btn_ad is hidden.
	/// </summary>
	public void Init(string _msg, int _gem, string _yes, string _no, Action _a_yes, Action _a_no){
		Set(_msg, _gem, _yes, _a_yes, _no, _a_no);
		btn_ad.gameObject.SetActive (false);
	}

	/// <summary>
	/// The ad offer: btn_ad watches, btn_no cancels.
	/// </summary>
	public void Init(string _msg, int _gem, string _no, Action _a_ad, Action _a_no){
		// A null OK text hides btn_ok, leaving btn_no and btn_ad. btn_no shows only when _no is
		// not null.
		Set(_msg, _gem, null, null, _no, _a_no);
		btn_ad.gameObject.SetActive (true);
		btn_ad.SetCallback (_a_ad);
	}

	public void InitSingle(string _msg, int _gem, string _ok, Action _a_ok){
		Set(_msg, _gem, _ok, _a_ok, null, null);
		btn_ad.gameObject.SetActive (false);
	}

	/// <summary>
	/// Whether a button shows depends on its text being non-null, not on its callback. For example,
	/// InitSingle("msg", 5, "OK", null) shows only btn_ok, which closes the top view, and lbl_gem
	/// reads "5".
	/// </summary>
	void Set(string _msg, int _gem, string _ok, Action _a_ok, string _no, Action _a_no){
		lbl_msg.text = _msg;
		lbl_gem.text = _gem.ToString();
		lbl_ok.text = _ok;
		lbl_no.text = _no;
		btn_ok.gameObject.SetActive (_ok != null);
		btn_no.gameObject.SetActive (_no != null);
		btn_ok.SetCallback (PopupComponent.Or(_a_ok));
		btn_no.SetCallback (PopupComponent.Or(_a_no));
	}
}

/// <summary>
/// Used both for the UFO gems (UFO_Gem) and the daily reward (Daily_Reward).
/// </summary>
public class UFOGemComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		// The back request presses btn_close when it is shown, else btn_ok.
		get { return btn_close.gameObject.activeSelf ? btn_close : btn_ok; }
	}

	public UILabel lbl_title;
	public UILabel lbl_coins;
	public GenericMenuViewBtn btn_ok;
	public UILabel lbl_ok;
	public GenericMenuViewBtn btn_close;
	public GenericMenuViewBtn btn_ad;
	public GameObject go_extra;
	/// <summary>
	/// An absolute Time.time deadline, so no per-frame countdown is needed.
	/// </summary>
	float f_invalidUntil;

	/// <summary>
	/// A 1 s debounce shared with the gem ad offer: it runs down with game time whether this view is
	/// shown or not.
	/// </summary>
	public float f_invalidateTimer {
		// For example, setting 1 at Time.time 10 stores 11. Reading at 10.4 gives 0.6, and reading
		// at 12 gives 0 because of the Max.
		get { return Mathf.Max(0f, f_invalidUntil - Time.time); }
		set { f_invalidUntil = Time.time + value; }
	}

	/// <summary>
	/// Close/ad layout: the null OK text hides btn_ok. btn_close shows only when _a_close is not
	/// null, and btn_ad shows when _ad is true.
	/// </summary>
	public void Init(string _title, int _gem, Action _a_close, Action _a_ad, bool _ad){
		Set(_title, _gem, null, null, _a_close, _ad);
		btn_ad.SetCallback (_a_ad);
	}

	public void Init(string _title, int _gem, string _ok, Action _a_ok, bool _extra){
		Set(_title, _gem, _ok, _a_ok, null, false);
		// Must come after Set, which always hides go_extra.
		go_extra.SetActive (_extra);
	}

	/// <summary>
	/// Callbacks are bound as given here, with no Or fallback.
	/// </summary>
	void Set(string _title, int _gem, string _ok, Action _a_ok, Action _a_close, bool _ad){
		lbl_title.text = _title;
		lbl_coins.text = _gem.ToString();
		lbl_ok.text = _ok;
		btn_ok.SetCallback (_a_ok);
		btn_close.SetCallback (_a_close);
		btn_ok.gameObject.SetActive (_ok != null);
		btn_close.gameObject.SetActive (_a_close != null);
		btn_ad.gameObject.SetActive (_ad);
		go_extra.SetActive (false);
		// Re-enables the colliders on every Init, undoing an earlier EnableBtns(false).
		EnableBtns(true);
	}

	public void EnableBtns(bool _b){
		// All three buttons are switched, hidden ones included, so each must carry a Collider.
		foreach (GenericMenuViewBtn b in new[] { btn_ok, btn_close, btn_ad }) {
			b.GetComponent<Collider>().enabled = _b;
		}
	}
}

public class UFOIAPComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_close; }
	}

	public UILabel lbl_gem;
	public UILabel lbl_price;
	public UILabel lbl_orgPrice;
	public UILabel lbl_discount;
	public GenericMenuViewBtn btn_buy;
	public GenericMenuViewBtn btn_close;

	public void Init(InAppPurchaseInfo _info, CN_PB.Product _prod, CN_PB.Product _orgProd, float _discount, Action _buy){
		lbl_gem.text = _info.amount.ToString();
		lbl_price.text = _prod.metadata.localizedPriceString;
		lbl_orgPrice.text = _orgProd.metadata.localizedPriceString;
		// _discount is a fraction. For example, 0.3 gives RoundToInt(30) and the text "-30%".
		lbl_discount.text = "-" + Mathf.RoundToInt(_discount * 100f) + "%";
		btn_buy.SetCallback (_buy);
		// Close always removes the top view, whatever callbacks the caller passed.
		btn_close.SetCallback (UIController.Instance.RemoveViewOnTop);
	}
}

/// <summary>
/// Yes rates the game, later asks again another day, and the comment button opens the form.
/// </summary>
public class PopupRatingComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_later; }
	}

	public GenericMenuViewBtn btn_yes;
	public GenericMenuViewBtn btn_later;
	public GenericMenuViewBtn btn_comment;

	public void Init(Action _yes, Action _later){
		btn_yes.SetCallback (_yes);
		btn_later.SetCallback (_later);
		btn_comment.SetCallback (() => {
			// The top view is removed before the comment popup is requested.
			UIController.Instance.RemoveViewOnTop();
			UIController.Instance.NewAskForCommentPopup();
		});
	}
}

public class PopupCommentComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_cancel; }
	}

	/// <summary>
	/// The payload handed to the send callback, built from the toggles and the input at the moment
	/// of the press.
	/// </summary>
	public class Form {
		public bool b_gameplay;
		public bool b_control;
		public bool b_sound;
		public bool b_art;
		public bool b_ui;
		public bool b_others;
		public string s_comment;
	}

	/// <summary>
	/// In the order gameplay, control, sound, art, UI, others.
	/// </summary>
	public List<GenericMenuViewBtn> l_toggles;
	public List<UISprite> l_spr_toggles;
	public UIInput inp_comment;
	public GenericMenuViewBtn btn_send;
	public GenericMenuViewBtn btn_cancel;

	/// <summary>
	/// Index i belongs to l_toggles[i] and l_spr_toggles[i]. The length is fixed at six, so neither
	/// list may hold more than six entries.
	/// </summary>
	bool[] b_checked = new bool[6];

	public void Init(Action<Form> _send, Action _cancel){
		// A fresh array clears earlier ticks. The toggle lambdas read the field through this at
		// call time, so they see the new array.
		b_checked = new bool[6];
		inp_comment.value = string.Empty;
		for (int i = 0; i < l_toggles.Count; i++) {
			// The for loop has a single i, so without this copy every lambda would read the final
			// value, l_toggles.Count, which is out of range.
			int k = i;
			l_toggles[i].SetCallback (() => {
				b_checked[k] = !b_checked[k];
				UpdateToggles();
			});
		}
		UpdateToggles();
		// The Form is read when send is pressed. For example, ticking sound and art sends b_sound
		// and b_art as true.
		btn_send.SetCallback (() => _send(new Form {
			b_gameplay = b_checked[0], b_control = b_checked[1], b_sound = b_checked[2],
			b_art = b_checked[3], b_ui = b_checked[4], b_others = b_checked[5], s_comment = inp_comment.value
		}));
		btn_cancel.SetCallback (_cancel);
	}

	void UpdateToggles(){
		for (int i = 0; i < l_spr_toggles.Count; i++) {
			// Shows each toggle's state by swapping between the two sprite names.
			l_spr_toggles[i].spriteName = b_checked[i] ? "toggle_on" : "toggle_off";
		}
	}
}

/// <summary>
/// Offers one store bundle.
/// </summary>
public class PopupPackageComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_close; }
	}

	public UITexture tex_title;
	public UISprite spr_title;
	public UILabel lbl_desc;
	public UILabel lbl_price;
	public GenericMenuViewBtn btn_buy;
	public GenericMenuViewBtn btn_close;

	public void Init(string _id, Action _buy){
		// _id serves both as the bundle key for ResourceController and as the IAP product id.
		var bundle = ResourceController.Instance.GetBundle(_id);
		tex_title.mainTexture = bundle.tex;
		// The sprite name is the bundle's base name plus the suffix for the current language.
		spr_title.spriteName = bundle.s_sprName + Ixnonia.Utils.LangToSuffix(Localization.language);
		lbl_desc.text = Localization.Get(bundle.s_desc);
		CN_PB.Product p = IAPController.GetInstance().getProductByIAPID(_id);
		// A product that is not found leaves the price blank rather than failing.
		lbl_price.text = p != null ? p.metadata.localizedPriceString : string.Empty;
		btn_buy.SetCallback (_buy);
		// Close goes through RemoveAllViews with UIView.Popup_Bundle rather than RemoveViewOnTop.
		btn_close.SetCallback (() => UIController.Instance.RemoveAllViews(UIView.Popup_Bundle));
	}
}

public class PopupGiftCodeComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_close; }
	}

	public UIInput inp_code;
	public GenericMenuViewBtn btn;
	public GenericMenuViewBtn btn_close;

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		// Clears the last code on each showing. The send lambda reads inp_code.value at press
		// time.
		inp_code.value = string.Empty;
		btn.SetCallback (() => UIController.Instance.Gift_Code(inp_code.value));
		btn_close.SetCallback (UIController.Instance.Back);
	}
}

/// <summary>
/// The headstart offers: watch an ad for it, or close.
/// </summary>
public class HeadstartComponent_DC : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_close; }
	}

	public GenericMenuViewBtn btn_watch;
	public GenericMenuViewBtn btn_close;

	/// <summary>
	/// Both actions are bound as given, with no Or fallback.
	/// </summary>
	public void Init(Action _watch, Action _close){
		btn_watch.SetCallback (_watch);
		btn_close.SetCallback (_close);
	}
}

public class HeadstartComponent_Upgrade : HeadstartComponent_DC {
	public UILabel lbl_level;

	public void Init(int _level, Action _watch, Action _close){
		lbl_level.text = _level.ToString();
		// Sets the level text, then does the base binding.
		Init(_watch, _close);
	}
}

public class HeadstartComponent_Theme : HeadstartComponent_DC {
	public UILabel lbl_theme;

	public void Init(string _theme, Action _watch, Action _close){
		// The theme name is localized under the key "theme_" plus _theme.
		lbl_theme.text = Localization.Get("theme_" + _theme);
		Init(_watch, _close);
	}
}

public class MPComponent_Popup : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_no; }
	}

	public UILabel lbl_msg;
	public GenericMenuViewBtn btn_yes;
	public GenericMenuViewBtn btn_no;

	public void InitSkin(string _cost, Action _yes, Action _no){
		// The message is the localized prefix, a space and then the cost. Both buttons fall back
		// to closing the top view through Or.
		Set(Localization.Get("ask_buy") + " " + _cost, _yes, _no);
	}

	public void InitSAD(int _left, Action _yes, Action _no){
		// For example, _left 3 gives the "ask_watch_ads" text followed by " 3".
		Set(Localization.Get("ask_watch_ads") + " " + _left, _yes, _no);
	}

	void Set(string _msg, Action _yes, Action _no){
		lbl_msg.text = _msg;
		btn_yes.SetCallback (PopupComponent.Or(_yes));
		btn_no.SetCallback (PopupComponent.Or(_no));
	}
}
