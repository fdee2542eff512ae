/*
 * Rebuilds the language list each time it opens, with one button per known language, kept in
 * d_btns by language key. Picking a language sets it, marks the buttons again so only the matching
 * one is disabled, and goes back to the previous view.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonia;
using DG.Tweening;

public class SettingsLanguageComponent : GenericMenuViewComponent {
	[Space(20F)]
	public SettingsLanguageBtn prefab_btn;
	public UIGrid grid;
	public UIPanel panel;

	[Space(20F)]
	public GenericMenuViewBtn btn_close;

	[Space(20F)]
	public bool b_ru;

	public Dictionary<string, SettingsLanguageBtn> d_btns = new Dictionary<string, SettingsLanguageBtn>();

	#region implemented abstract members of GenericMenuViewComponent

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();

		// Clears the buttons from the previous show and hides the template, so the template does
		// not appear as a grid item.
		NGUITools.DestroyChildren (grid.transform);
		d_btns.Clear ();
		prefab_btn.gameObject.SetActive (false);

		for(int i = 0; i < Localization.knownLanguages.Length; i++){
			// Declared inside the loop so each callback captures its own language rather than the
			// last one.
			string _lang = Localization.knownLanguages[i];
			string n = Utils.LangToLabel (_lang);
			SettingsLanguageBtn btn = grid.transform.InstantiateTo <SettingsLanguageBtn> (prefab_btn, true);

			d_btns [_lang] = btn;

			btn.Init (_lang, n, () => {
				LocalizationController.Instance.SetCurrentLanguage (_lang, true);
				UpdateElements();
				UIController.Instance.Back();
			});
		}

		UpdateElements ();

		grid.repositionNow = true;

		btn_close.SetCallback (UIController.Instance.Back);

		Utils.ResetScroll (panel);
	}

	private void UpdateElements(){
		foreach (var item in d_btns.Values) {
			item.UpdateElements(Localization.language == item.lang);
		}
	}

	void LateUpdate(){
		if(!isShowing){
			return;
		}

		if(UIController.Instance.LateUpdate_BackBtn(UIView.Settings_Language)){
			UIController.Instance.Back();
		}
	}
	#endregion

	[ContextMenu("Debug")]
	private void d_debug(){
	}
}
