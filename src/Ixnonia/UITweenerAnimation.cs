/*
 * Tracks clips by name as countdown timers. Play starts a timer at the clip's duration, Update
 * lowers every timer each frame and drops those that reach zero, and Stop or Reset drop one at
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named clips with a duration; a clip with none set lasts f_defaultDuration.
/// </summary>
public class UITweenerAnimation : MonoBehaviour {
    public List<string> l_names = new List<string>();
    public List<float> l_durations = new List<float>();
    public float f_defaultDuration = 0.25f;

    Dictionary<string, float> d_playing = new Dictionary<string, float>();

    public float Duration(string _name) {
        int i = l_names.IndexOf(_name);
        // l_names and l_durations are parallel lists, so the durations list must be at least as
        // long as the names list.
        return i >= 0 ? l_durations[i] : f_defaultDuration;
    }

    public void Play(string _name, bool _forward, bool _reset) {
        // Without _reset, a clip that is already running keeps its remaining time.
        if (_reset || !d_playing.ContainsKey(_name)) d_playing[_name] = Duration(_name);
    }

    public void Stop(string _name) {
        d_playing.Remove(_name);
    }

    public void Reset(string _name, bool _toEnd) {
        d_playing.Remove(_name);
    }

    void Update() {
        // Iterates over a copy of the keys because entries are changed and removed inside the
        // loop.
        foreach (string s in new List<string>(d_playing.Keys)) {
            d_playing[s] -= Time.deltaTime;
            if (d_playing[s] <= 0f) d_playing.Remove(s);
        }
    }
}
