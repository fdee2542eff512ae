/*
 * One entry in the language list. Init stores its key, its label and its click action, and
 * UpdateElements marks whether it is the current language.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class SettingsLanguageBtn : MonoBehaviour {
	public UISprite spr;
	public UILabel lbl;
	public GenericMenuViewBtn btn;

	public string lang;

	public void Init (string _lang, string _lbl, Action _a_callback)
	{
		lbl.text = _lbl;
		lang = _lang;
		btn.SetCallback (_a_callback);
	}

	/// <summary>
	/// The current language gets the first sprite and a disabled collider, so it cannot be clicked
	/// again. All other languages stay clickable.
	/// </summary>
	public void UpdateElements(bool _b_active){
		if(_b_active){
			spr.spriteName = "btn_gen_3_1_enable";
			btn.GetComponent<Collider>().enabled = false;
		} else {
			spr.spriteName = "btn_gen_3_2_enable";
			btn.GetComponent<Collider>().enabled = true;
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
