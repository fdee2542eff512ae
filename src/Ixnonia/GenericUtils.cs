/*
 * Small helpers: an in-place list shuffle on Unity's random generator, and a wrapper that turns a
 * UITweenerAnimation clip into a DOTween tween.
 */
using System.Collections.Generic;
using DG.Tweening;

public static class GenericUtils {
    public static void Shuffle<T>(List<T> _list) {
        for (int i = _list.Count - 1; i > 0; i--) {
            // Fisher–Yates: slot i swaps with a random index from 0 to i, since the integer Range
            // excludes its upper bound. Lists of zero or one item are left unchanged.
            int k = UnityEngine.Random.Range(0, i + 1);
            T t = _list[i]; _list[i] = _list[k]; _list[k] = t;
        }
    }
}

public static class DOTweenUtil {
    /// <summary>
    /// A tween that plays the clip and completes with it.
    /// </summary>
    public static Tween DOPlayTweenAnimation(UITweenerAnimation _anim, string _name, bool _forward, bool _reset) {
        return DOTween.Sequence().AppendCallback(() => _anim.Play(_name, _forward, _reset)).AppendInterval(_anim.Duration(_name));
    }
}
