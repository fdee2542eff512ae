using System;
using UnityEngine;

/// <summary>
/// A tap reaches the button as OnClick; the callback runs only while clicks are allowed.
/// </summary>
public class GenericMenuViewBtn : MonoBehaviour {
    public static Func<bool> canClick;
    public Action a_callback;

    public void SetCallback(Action _a) {
        a_callback = _a;
    }

    void OnClick() {
        if (canClick != null && !canClick()) return;
        Ixnonia.Utils.Callback(a_callback);
    }
}
