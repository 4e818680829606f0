/*
 * Keeps a single background-sound object alive across scene loads. The first one to start
 * persists, later copies destroy themselves, and the slot is cleared when the kept one is
 * destroyed.
 */
using org.ElvoMex.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SolreTec.Common.Tools
{
    public class BgSound : MonoBehaviour
    {
        private static BgSound _bgSound;

        private void Start()
        {
            if (_bgSound == null)
            {
                _bgSound = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (_bgSound == this) _bgSound = null;
        }
    }
}
