/*
 * Keeps the GameObject it is attached to alive across scene loads.
 */
using UnityEngine;

namespace org.ElvoMex.Tools
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
