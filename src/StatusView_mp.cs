/*
 * Shows one multiplayer player's name, a crown for first place and an animation when they use a
 * power. Init hides the crown and stores the player ID.
 */
using UnityEngine;
using System;
using GC;

public class StatusView_mp : MonoBehaviour {
	public UILabel lbl_name;

	public UISprite spr_power;

	public GameObject go_crown;

	public UITweenerAnimation anim;

	public string ID;


	public void Init(string _ID, string _name){
		ID = _ID;
		lbl_name.text = _name;
		go_crown.SetActive (false);
	}

	public void UpdateName(string _name){
		lbl_name.text = _name;
	}

	public void SetRank(bool _first){
		go_crown.SetActive (_first);
	}

	/// <summary>
	/// Plays the same "Power" animation for every power type.
	/// </summary>
	public void UsedPower(GC_Power.Type _type){
		anim.Play ("Power", true, true);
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
