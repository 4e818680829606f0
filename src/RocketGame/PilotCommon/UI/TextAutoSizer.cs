using TMPro;
using UnityEngine;

namespace RocketGame.PilotCommon.UI
{
    /// <summary>
    /// A text fitted to its box; nothing is laid out here, so the size is the text's font size.
    /// </summary>
    public class TextAutoSizer : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        public float PreferredSize => _text.fontSize;

        public void SetText(string text) => _text.text = text;
    }
}
