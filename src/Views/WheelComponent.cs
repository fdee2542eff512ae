/*
 * Shows rewards on the wheel's labels and, after a timed wait, reveals a winning index chosen by
 * the caller rather than picking one itself. All three Init variants go through Set, which stores
 * the rewards, index and callbacks and decides which buttons show. Spin shows when there is no
 * watch action, watch shows otherwise, and close appears only when a close action is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class WheelSpinner : MonoBehaviour {
	public UITexture tex_base_reward;
	public List<UILabel> l_slots;
}

/// <summary>
/// A five-slot wheel that stops on the index it is given. A free wheel is spun with btn_spin; an ad
/// wheel first asks for the ad with btn_watch. Items won are offered on the ask panel.
/// </summary>
public class WheelComponent : BackViewComponent {
	protected override GenericMenuViewBtn backBtn {
		get { return btn_close; }
	}

	public WheelSpinner wheel;
	public UILabel lbl_result;
	public GenericMenuViewBtn btn_spin;
	public GenericMenuViewBtn btn_watch;
	public GenericMenuViewBtn btn_close;

	[Space(20F)]
	public GameObject go_ask;
	public GenericMenuViewBtn btn_ask_yes;
	public GenericMenuViewBtn btn_ask_no;

	List<UFOReward> l_rewards;
	int i_index;
	float f_spin;
	Action a_done;
	Action a_watch;
	Action a_close;

	public void Init(List<UFOReward> _rewards, List<float> _chances, int _index, Action _done, float _spin){
		Set(_rewards, _index, _done, null, null, _spin);
	}

	public void InitAD(List<UFOReward> _rewards, List<float> _chances, int _index, Action _done, Action _watch, Action _close, float _spin){
		Set(_rewards, _index, _done, _watch, _close, _spin);
	}

	public void InitContinue(List<UFOReward> _rewards, List<float> _chances, int _index, Action _done, Action _watch, Action _close, float _spin, bool _free){
		// _free drops the watch action, so a free continue spins straight away, as with Init.
		Set(_rewards, _index, _done, _free ? null : _watch, _close, _spin);
	}

	void Set(List<UFOReward> _rewards, int _index, Action _done, Action _watch, Action _close, float _spin){
		l_rewards = _rewards;
		i_index = _index;
		a_done = _done;
		a_watch = _watch;
		a_close = _close;
		f_spin = _spin;
		for (int i = 0; i < wheel.l_slots.Count; i++) {
			// Slots past the end of _rewards are left blank, and rewards beyond the slot count are
			// not shown.
			wheel.l_slots[i].text = i < _rewards.Count ? Localization.Get("reward_" + _rewards[i]) : string.Empty;
		}
		lbl_result.text = string.Empty;
		btn_spin.gameObject.SetActive (_watch == null);
		btn_watch.gameObject.SetActive (_watch != null);
		btn_close.gameObject.SetActive (_close != null);
		go_ask.SetActive (false);
	}

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		btn_spin.SetCallback (StartWheel);
		// These lambdas read a_watch and a_close at click time, so a later Set or RemoveCallbacks
		// changes what the buttons do without rebinding.
		btn_watch.SetCallback (() => Ixnonia.Utils.Callback(a_watch));
		btn_close.SetCallback (() => Ixnonia.Utils.Callback(a_close));
	}

	/// <summary>
	/// Spins for twice _spin seconds, then shows the slot it stopped on and calls back.
	/// </summary>
	public void StartWheel(){
		btn_spin.gameObject.SetActive (false);
		btn_watch.gameObject.SetActive (false);
		btn_close.gameObject.SetActive (false);
		AudioSet.playSFX("wheel");
		// For example, a _spin of 1.5 waits 3 seconds. i_index must lie within l_rewards or the
		// reveal throws. The buttons stay hidden afterwards, so a_done must move the flow on.
		DOTween.Sequence().AppendInterval(2f * f_spin).AppendCallback(() => {
			lbl_result.text = Localization.Get("reward_" + l_rewards[i_index]);
			Ixnonia.Utils.Callback(a_done);
		});
	}

	public void RemoveCallbacks(){
		// a_done is read only when the spin ends, so clearing it here means a spin that finishes
		// after this call runs no callback.
		a_done = a_watch = a_close = null;
	}

	public void ShowAskPanel(Action _yes, Action _no){
		go_ask.SetActive (true);
		btn_ask_yes.SetCallback (_yes);
		btn_ask_no.SetCallback (_no);
	}
}
