/*
 * Builds the set of rewards offered when a game is continued and picks one of them. Shuffle is
 * always added first. Each power whose board condition holds, checked with the free flag so cost
 * is ignored, is appended with a 0.20 weight. Shuffle gets weight 0 instead of 0.20 when
 * FreeContinue is on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GC {
    [System.Serializable]
    public class GC_Continue : _Abs {
        public bool b_used;

        public override void Init() {
            b_used = false;
        }

        public int Continue(List<UFOReward> _types, List<float> _chances) {
            _types.Add(UFOReward.Shuffle);
            if (GameSettings.Instance.FreeContinue()) _chances.Add(0);
            else _chances.Add(0.20f);

            if (m_gc.gc_power.b_canRemove(true)) {
                _types.Add(UFOReward.Remove);
                _chances.Add(0.20f);
            }
            if (m_gc.gc_power.b_canRemove2(true)) {
                _types.Add(UFOReward.Renew);
                _chances.Add(0.20f);
            }
            if (m_gc.gc_power.b_canRewind(true)) {
                _types.Add(UFOReward.Rewind);
                _chances.Add(0.20f);
            }
            if (m_gc.gc_power.b_canUpgrade(true)) {
                _types.Add(UFOReward.Upgrade);
                _chances.Add(0.20f);
            }

            // The picked reward is mapped back to its position in _types, so index 0 always means
            // Shuffle. After the pick, every weight in the caller's list is overwritten with 0.20,
            // including a Shuffle weight that was 0.
            int iIndex = _types.IndexOf(Ixnonia.Utils.PickFromList<UFOReward>(_chances, _types));
            for (int i=0;i<_chances.Count;i++) _chances[i] = 0.20f;

            return iIndex;
        }
    }
}
