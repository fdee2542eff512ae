/*
 * Base class for one menu screen. Show and Hide switch its GameObject, set isShowing and call
 * hooks that subclasses override. Each returns a DOTween sequence as long as the clip it played,
 * so a controller can wait on it. Listener hooks are paired with Unity's Start and OnDestroy.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A menu view. Shown: activated, OnBeginShow, show tween; hidden: OnBeginHide, hide tween,
/// deactivated. view is the name of the view it stands for.
/// </summary>
public class GenericMenuViewComponent : MonoBehaviour {
    public string view;
    public bool isShowing;
    public UITweenerAnimation anim;

    public Tween Show(bool _tween) {
        gameObject.SetActive(true);
        isShowing = true;
        OnBeginShow();
        OnBeginShowStartTweens();
        float d = 0f;
        if (_tween && anim != null) {
            anim.Play("Show", true, true);
            d = anim.Duration("Show");
        }
        // The returned sequence is only a timer; with _tween false or no anim its length is zero.
        return DOTween.Sequence().AppendInterval(d);
    }

    public Tween Hide(bool _tween) {
        isShowing = false;
        OnBeginHide();
        float d = 0f;
        if (_tween && anim != null) {
            anim.Play("Hide", true, true);
            d = anim.Duration("Hide");
        }
        return DOTween.Sequence().AppendInterval(d).AppendCallback(() => {
            // Deactivates only if no Show ran during the hide delay, so a quick hide followed by a
            // show leaves the view active.
            if (!isShowing) gameObject.SetActive(false);
        });
    }

    protected virtual void OnBeginShow() {
    }

    protected virtual void OnBeginHide() {
    }

    protected virtual void OnBeginShowStartTweens() {
    }

    public virtual void Update() {
    }

    public virtual void addListeners() {
    }

    public virtual void removeListeners() {
    }

    protected virtual void Start() {
        // Unity calls Start once, before the first frame the object is active, so listeners attach
        // only after the view has first been enabled.
        addListeners();
    }

    protected virtual void OnDestroy() {
        removeListeners();
    }
}
