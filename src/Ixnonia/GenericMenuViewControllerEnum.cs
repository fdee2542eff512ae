/*
 * Keeps a stack of named menu views and orders their show and hide tweens.
 * GenericMenuViewController owns the component registry, the stack entries and the list of running
 * menu tweens. Every show or hide goes through Track, which drops the tween once its duration has
 * passed. When that list empties, Track clears the simultaneous flag and runs the queued
 * completion actions. GenericMenuViewControllerEnum is the MonoBehaviour front end: it maps enum
 * values to view names, pushes and pops stack entries, and blocks button clicks while any menu
 * tween runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[Serializable]
public class GenericMenuViewController {
    public class MenuStackEntry {
        public string view;
    }

    public List<GenericMenuViewComponent> l_allMenuViewComponents = new List<GenericMenuViewComponent>();
    public List<MenuStackEntry> l_menuStack = new List<MenuStackEntry>();
    public List<Tween> l_menuTweens = new List<Tween>();
    public bool b_simultaneous;
    List<Action> l_onCompletion = new List<Action>();
    Tween lastHide;

    public void SetMenuViewActive(GenericMenuViewComponent _c) {
        // Adding the same component again keeps a single entry.
        if (!l_allMenuViewComponents.Contains(_c)) l_allMenuViewComponents.Add(_c);
    }

    public GenericMenuViewComponent Get(string _view) {
        // Returns the first component with that view name, or null if there is none.
        return l_allMenuViewComponents.Find(x => x.view == _view);
    }

    /// <summary>
    /// Runs once no menu tween is left; at once if none is running.
    /// </summary>
    public void OnTweenCompletion(Action _a) {
        if (l_menuTweens.Count == 0) _a();
        else l_onCompletion.Add(_a);
    }

    public void SetSimultaneousTweeningForNextUpdate() {
        b_simultaneous = true;
    }

    /// <summary>
    /// A show waits for the hide started before it unless tweening is simultaneous.
    /// </summary>
    public void Show(GenericMenuViewComponent _c, bool _tween, Action _done) {
        Sequence s = DOTween.Sequence();
        // Waits the whole hide duration, not only the time left in it, before showing.
        if (lastHide != null && lastHide.IsActive() && !b_simultaneous) s.AppendInterval(lastHide.Duration());
        s.AppendCallback(() => {
            // If the view was popped from the stack during the wait, the show is dropped and _done
            // never runs.
            if (!l_menuStack.Exists(x => x.view == _c.view)) return;
            if (!_c.isShowing) Track(_c.Show(_tween), _done);
            else _done();
        });
        // The wrapper sequence is tracked as well, so CanClick stays false during the wait too.
        Track(s, null);
    }

    public void Hide(GenericMenuViewComponent _c, bool _tween) {
        // Hiding an already hidden view does nothing and leaves lastHide unchanged.
        if (!_c.isShowing) return;
        lastHide = _c.Hide(_tween);
        Track(lastHide, null);
    }

    void Track(Tween _t, Action _done) {
        l_menuTweens.Add(_t);
        // Removal is timed by a separate sequence with _t's duration, not by _t's own callbacks.
        DOTween.Sequence().AppendInterval(_t.Duration()).AppendCallback(() => {
            l_menuTweens.Remove(_t);
            Ixnonia.Utils.Callback(_done);
            if (l_menuTweens.Count > 0) return;
            // Simultaneous mode lasts until every tracked tween has finished.
            b_simultaneous = false;
            // Copies and clears the list first, so actions can call OnTweenCompletion or start
            // tweens without changing the list being iterated.
            List<Action> l = new List<Action>(l_onCompletion);
            l_onCompletion.Clear();
            for (int i = 0; i < l.Count; i++) l[i]();
        });
    }
}

/// <summary>
/// A stack of menu views named by TView; the top of the stack is currentViewEnum.
/// </summary>
public class GenericMenuViewControllerEnum<TView, TBtn> : MonoBehaviour where TView : struct, Enum {
    public GenericMenuViewController viewController = new GenericMenuViewController();
    public Action<TView> OnFinishedShowView;
    public Action<TView> OnAddedView;

    public TView currentViewEnum {
        get {
            List<GenericMenuViewController.MenuStackEntry> l = viewController.l_menuStack;
            // An empty stack yields default(TView), the enum's zero value. Otherwise the top name
            // is parsed back, so every name on the stack must be a TView member name.
            return l.Count == 0 ? default(TView) : Enum.Parse<TView>(l[l.Count - 1].view);
        }
    }

    protected virtual void Awake() {
        // Passing true includes inactive children, so views that start hidden are registered too.
        foreach (GenericMenuViewComponent c in GetComponentsInChildren(typeof(GenericMenuViewComponent), true)) {
            viewController.SetMenuViewActive(c);
        }
        // canClick is static, so the controller that wakes last decides clicks for all buttons.
        GenericMenuViewBtn.canClick = CanClick;
    }

    protected virtual void Start() {
    }

    protected virtual void Update() {
    }

    protected virtual void OnDestroy() {
    }

    public void AddViewOnTop(TView _view, bool _keepBelow = true, bool _tween = true) {
        List<GenericMenuViewController.MenuStackEntry> l = viewController.l_menuStack;
        string s = _view.ToString();
        // With _keepBelow false the old top is hidden, but its entry stays on the stack, so
        // popping back shows it again. Pushing the view that is already on top hides nothing.
        if (l.Count > 0 && !_keepBelow && l[l.Count - 1].view != s) {
            viewController.Hide(viewController.Get(l[l.Count - 1].view), _tween);
        }
        l.Add(new GenericMenuViewController.MenuStackEntry { view = s });
        GenericMenuViewComponent c = viewController.Get(s);
        // A view that is already showing gets an untweened Show, which reruns its show hooks. It
        // is then still visible, so the controller's Show calls _done directly.
        if (c.isShowing) c.Show(false);
        viewController.Show(c, _tween, () => Ixnonia.Utils.Callback(OnFinishedShowView, _view));
        // OnAddedView fires at once, before the show finishes.
        Ixnonia.Utils.Callback(OnAddedView, _view);
    }

    public void RemoveViewOnTop() {
        List<GenericMenuViewController.MenuStackEntry> l = viewController.l_menuStack;
        if (l.Count == 0) return;
        string s = l[l.Count - 1].view;
        l.RemoveAt(l.Count - 1);
        // The view is hidden only if no other stack entry still names it.
        if (!l.Exists(x => x.view == s)) viewController.Hide(viewController.Get(s), true);
        ShowTop();
    }

    public void RemoveAllViews() {
        List<GenericMenuViewController.MenuStackEntry> l = viewController.l_menuStack;
        // Hides from the top down without tweens; views already hidden are skipped by Hide, so
        // repeated names do nothing more.
        for (int i = l.Count - 1; i >= 0; i--) viewController.Hide(viewController.Get(l[i].view), false);
        l.Clear();
    }

    public void RemoveAllViews(TView _view) {
        string s = _view.ToString();
        // Removes every entry with that name. If there was none, nothing is hidden or shown.
        if (viewController.l_menuStack.RemoveAll(x => x.view == s) == 0) return;
        viewController.Hide(viewController.Get(s), true);
        ShowTop();
    }

    void ShowTop() {
        List<GenericMenuViewController.MenuStackEntry> l = viewController.l_menuStack;
        if (l.Count == 0) return;
        GenericMenuViewComponent c = viewController.Get(l[l.Count - 1].view);
        // Nothing is done if the new top is already visible, as happens when it was kept showing
        // below with _keepBelow true.
        if (c.isShowing) return;
        TView v = currentViewEnum;
        // v is read now, so the callback reports the view that was on top when this show started.
        viewController.Show(c, true, () => Ixnonia.Utils.Callback(OnFinishedShowView, v));
    }

    protected virtual void onClicked(TBtn _btn) {
    }

    public virtual bool CanClick() {
        // Clicks are refused while any menu tween is tracked, the waiting wrapper of a show
        // included.
        return viewController.l_menuTweens.Count == 0;
    }
}
