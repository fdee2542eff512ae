// Stand-in for the NGUI UI library: widgets, slider, grid/table, panel, input, EventDelegate and NGUITools.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour {
    public Color color = Color.white;
}

public class UILabel : UIWidget {
    public string text = "";
}

public class UISprite : UIWidget {
    public string spriteName;
    /// <summary>
    /// An empty body here. NGUI resizes the sprite to its pixel size.
    /// </summary>
    public void MakePixelPerfect() { }
}

public class UITexture : UIWidget {
    public Texture mainTexture;
}

public class UISlider : MonoBehaviour {
    // The slider whose onChange is running; a change made meanwhile does not run onChange again.
    public static UISlider current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue;

    public float value {
        get => mValue;
        set {
            float v = Mathf.Clamp01(value);
            if (v == mValue) return;
            mValue = v;
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); } finally { current = null; }
        }
    }
}

public class EventDelegate {
    public delegate void Callback();
    readonly Callback call;
    public EventDelegate(Callback call) { this.call = call; }
    public void Execute() => call?.Invoke();
    public static void Execute(List<EventDelegate> list) {
        if (list == null) return;
        foreach (var d in list.ToArray()) d?.Execute();
    }
}

public class UIGrid : MonoBehaviour {
    public bool repositionNow;
    /// <summary>
    /// Only clears the flag. NGUI's UIGrid lays out its children before clearing it.
    /// </summary>
    void Update() { repositionNow = false; }
}

public class UITable : MonoBehaviour {
    public bool repositionNow;
    void Update() { repositionNow = false; }
}

public class UIPanel : MonoBehaviour {
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;
}

public class UIInput : MonoBehaviour {
    public string value = "";
}

public static class NGUITools {
    public static void DestroyChildren(Transform t) {
        foreach (Transform child in t) Object.Destroy(child.gameObject);
    }
}
