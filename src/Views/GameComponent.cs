/*
 * Runs the game board screen. When shown, it wires the cell and power buttons to UIController
 * actions; it draws the tile map as one text row per label and refreshes score, coin and power
 * labels. A cell tap normally places the next tile through GameController. After
 * GameController.OnOpenSelection has opened a power selection, the tap instead passes the chosen
 * cell, or two cells for Swap, to GC_Power, together with the b_selectionFree flag set by the
 * power entry points. Multiplayer mode uses the MP remove and home actions and shows only the
 * stone button among the extra powers.
 */
using System.Collections.Generic;
using UnityEngine;
using GC;

/// <summary>
/// The board view. A tap on a cell places the next tile, or finishes an open power selection.
/// </summary>
public class GameComponent : GenericMenuViewComponent {
	public List<GenericMenuViewBtn> l_cells;
	public List<UILabel> l_rows;
	public UILabel lbl_next;
	public UILabel lbl_score;
	public UILabel lbl_coins;
	public UILabel lbl_dcoin;
	public UILabel lbl_hint;

	[Space(20F)]
	public GenericMenuViewBtn btn_rewind;
	public GenericMenuViewBtn btn_remove;
	public GenericMenuViewBtn btn_renew;
	public GenericMenuViewBtn btn_upgrade;
	public GenericMenuViewBtn btn_stone;
	public UILabel lbl_rewind;
	public UILabel lbl_remove;
	public UILabel lbl_renew;
	public UILabel lbl_upgrade;

	[Space(20F)]
	public GenericMenuViewBtn btn_ufo;
	public GenericMenuViewBtn btn_home;
	public GenericMenuViewBtn btn_cancel;
	public GameObject go_tutorial;

	public float f_nonGemAutoUpdateInterval;
	public bool b_showTutorial;
	public bool b_backAfterTutorial;
	public bool b_mp;

	List<Vector2> l_excluded;
	GC_Power.Type m_selection;
	bool b_selecting;
	bool b_selectionFree;
	Vector2? v_swapFirst;

	GC_Power power {
		get { return GameController.Instance.gc_power; }
	}

	public void Init(bool _tutorial, bool _backAfterTutorial, bool _mp){
		b_showTutorial = _tutorial;
		b_backAfterTutorial = _backAfterTutorial;
		b_mp = _mp;
	}

	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();

		for (int i = 0; i < l_cells.Count; i++) {
			// Cells map onto the map row by row: with size_x 4, cell 6 is x 2, y 1. x and y are
			// declared inside the loop, so each closure keeps its own cell.
			int x = i % GameController.Instance.gc_tileMap.self_tileMap.size_x, y = i / GameController.Instance.gc_tileMap.self_tileMap.size_x;
			l_cells[i].SetCallback(() => OnCell(x, y));
		}
		btn_rewind.SetCallback (UIController.Instance.Game_Rewind);
		btn_renew.SetCallback (UIController.Instance.Game_Remove2);
		btn_upgrade.SetCallback (UIController.Instance.Game_Upgrade);
		btn_ufo.SetCallback (UIController.Instance.Game_UFO);
		btn_stone.SetCallback (UIController.Instance.GameMP_Remove_Stone);
		btn_cancel.SetCallback (() => {
			power.CancelSelection();
			ResetState();
		});
		if (b_mp) {
			btn_remove.SetCallback (UIController.Instance.GameMP_Remove);
			btn_home.SetCallback (UIController.Instance.GameMP_Home);
		} else {
			btn_remove.SetCallback (UIController.Instance.Game_Remove);
			btn_home.SetCallback (() => {
				// b_showTutorial is read when the button is tapped, so a tutorial finished in the
				// meantime leads to the normal home action.
				if (b_showTutorial) {
					UIController.Instance.Game_ReturnAfterTutorial();
				} else {
					UIController.Instance.Game_Home();
				}
			});
		}
		btn_stone.gameObject.SetActive (b_mp);
		btn_rewind.gameObject.SetActive (!b_mp);
		btn_renew.gameObject.SetActive (!b_mp);
		btn_upgrade.gameObject.SetActive (!b_mp);
		btn_ufo.gameObject.SetActive (!b_mp);
		go_tutorial.SetActive (b_showTutorial);
		// An open selection survives a re-show; otherwise leftover selection state is cleared.
		if (!power.b_openedSelection) ResetState ();

		UpdatePower ();
		UpdateDCoin ();
		Draw ();
	}

	public override void addListeners(){
		base.addListeners();
		GameController.OnOpenSelection += OnOpenSelection;
	}

	public override void removeListeners(){
		base.removeListeners();
		GameController.OnOpenSelection -= OnOpenSelection;
	}

	void OnOpenSelection(List<Vector2> _excluded, GC_Power.Type _type){
		// Cells in _excluded are ignored until the selection ends.
		l_excluded = _excluded;
		m_selection = _type;
		b_selecting = true;
		v_swapFirst = null;
		// The hint key is select_ followed by the power type name in lower case.
		lbl_hint.text = Localization.Get("select_" + _type.ToString().ToLower());
		btn_cancel.gameObject.SetActive (true);
	}

	void OnCell(int _x, int _y){
		Vector2 v = new Vector2(_x, _y);
		if (b_selecting) {
			if (l_excluded.Contains(v)) {
				return;
			}
			if (m_selection == GC_Power.Type.Swap) {
				// The first tap of a swap only records the cell and the second tap performs the
				// swap; the same cell can be chosen twice.
				if (v_swapFirst == null) {
					v_swapFirst = v;
					return;
				}
				power.FinishSelection2(v_swapFirst.Value, v, m_selection, b_selectionFree);
			} else {
				power.FinishSelection(_x, _y, m_selection, b_selectionFree);
			}
			// Selection state is cleared after being handed over, so the next tap places a tile
			// again.
			ResetState();
			UpdatePower();
			return;
		}
		GameController.Instance.Place(_x, _y);
		// The tutorial is over with its first merge.
		if (b_showTutorial && GameController.Instance.i_score > 0) {
			b_showTutorial = false;
			go_tutorial.SetActive (false);
			// With b_backAfterTutorial the screen returns; otherwise the game goes on with the
			// tutorial flag cleared.
			if (b_backAfterTutorial) {
				UIController.Instance.Game_ReturnAfterTutorial();
			} else {
				GameController.Instance.b_tutorial = false;
			}
		}
	}

	public void ResetState(){
		b_selecting = false;
		v_swapFirst = null;
		lbl_hint.text = string.Empty;
		btn_cancel.gameObject.SetActive (false);
	}

	/// <summary>
	/// Powers picked from a wheel cost nothing.
	/// </summary>
	public void UsePowerForFree(UFOReward _reward, bool _fromUfo){
		// Set before the power call, so a selection it opens is finished with the free flag on.
		b_selectionFree = true;
		switch (_reward) {
		case UFOReward.Remove:
			power.Remove(true);
			break;
		case UFOReward.Renew:
			power.Remove2(true);
			break;
		case UFOReward.Rewind:
			power.Rewind(true);
			break;
		case UFOReward.Upgrade:
			power.Upgrade(true);
			break;
		case UFOReward.Shuffle:
			power.Shuffle(true);
			break;
		case UFOReward.Swap:
			power.Swap(true);
			break;
		}
		UpdatePower();
	}

	public void Rewind(){
		power.Rewind(false);
		UpdatePower();
	}

	public void Remove(bool _paid){
		// The same !_paid value sets the free flag and goes to GC_Power, so a paid remove is never
		// marked free.
		b_selectionFree = !_paid;
		power.Remove(!_paid);
	}

	public void Remove2(){
		power.Remove2(false);
		UpdatePower();
	}

	public void Upgrade(bool _paid){
		b_selectionFree = !_paid;
		power.Upgrade(!_paid);
	}

	public void Remove_MP(){
		b_selectionFree = false;
		// Multiplayer removes always run with the free flag off.
		power.Remove(false);
	}

	public void RemoveStone_MP(){
		b_selectionFree = false;
		power.RemoveStone(false);
	}

	/// <summary>
	/// Each power shows its daily free uses left, else its bonus items, else its coin price.
	/// </summary>
	public void UpdatePower(){
		// Returns early when no GameController exists, because the labels read its power costs.
		if (GameController.Instance == null) {
			return;
		}
		PlayerData d = PlayerData.Instance;
		lbl_rewind.text = PowerText(d.i_rewind_extra, d.i_used_rewind_free_perDay, power.Cost_Rewind());
		lbl_remove.text = PowerText(d.i_remove_extra, d.i_used_remove_free_perDay, power.Cost_Remove());
		lbl_renew.text = PowerText(d.i_remove2_extra, d.i_used_remove2_free_perDay, power.Cost_Remove2());
		lbl_upgrade.text = PowerText(d.i_upgrade_extra, d.i_used_upgrade_free_perDay, power.Cost_Upgrade());
	}

	string PowerText(int _extra, int _usedFree, int _cost){
		PlayerData d = PlayerData.Instance;
		// The highest owned tier wins: five, then three, then two, otherwise none.
		int tier = d.b_freeItemFiveTimes_perDay ? 5 : d.b_freeItemThreeTimes_perDay ? 3 : d.b_freeItemTwoTimes_perDay ? 2 : 0;
		// Worked example: tier 5 with 2 used shows free 3. With all 5 used it falls through to
		// extra items, then to the cost.
		if (_usedFree < tier) {
			return Localization.Get("free") + " " + (tier - _usedFree);
		}
		if (_extra > 0) {
			return "x" + _extra;
		}
		return _cost.ToString();
	}

	public void UpdateDCoin(){
		bool b = PlayerDataController.Instance.IsDoubleCoin();
		lbl_dcoin.gameObject.SetActive (b);
		if (b) {
			// Formatted as minutes and seconds; the format has no hours field.
			lbl_dcoin.text = "x2 " + PlayerDataController.Instance.GetDoubleCoinTimeLeft().ToString(@"mm\:ss");
		}
	}

	void Draw(){
		TileMap m = GameController.Instance.gc_tileMap.self_tileMap;
		for (int j = 0; j < l_rows.Count; j++) {
			string s = string.Empty;
			for (int i = 0; i < m.size_x; i++) {
				// Tiles are indexed [x][y]. Each label is one row y, with empty tiles shown as
				// dots.
				s += (i > 0 ? " " : string.Empty) + (m.ll_tiles[i][j].b_empty ? "." : m.ll_tiles[i][j].level.ToString());
			}
			l_rows[j].text = s;
		}
		lbl_next.text = Localization.Get("next") + " " + GameController.Instance.i_next;
		lbl_score.text = GameController.Instance.i_score.ToString();
	}

	public override void Update(){
		base.Update();
		if (!isShowing) {
			return;
		}
		// While the interval is positive it counts down and the coin label is left unchanged. Once
		// it reaches zero the label refreshes every frame, and the interval is not reset here.
		if (f_nonGemAutoUpdateInterval > 0) {
			f_nonGemAutoUpdateInterval -= Time.deltaTime;
		} else {
			lbl_coins.text = PlayerData.Instance.i_coins.ToString();
		}
		// The board is redrawn every frame while the view is showing.
		Draw();
	}
}
