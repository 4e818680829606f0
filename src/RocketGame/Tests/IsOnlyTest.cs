/*
 * Deactivates its GameObject at start unless the config is in test mode.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace RocketGame.Tests {

    public class IsOnlyTest : MonoBehaviour {
        
        void Start() {
            if (!Cfg.TestMode)
                gameObject.SetActive(false);
        }
    }
}
