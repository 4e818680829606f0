using TMPro;
using UnityEngine;

namespace RocketGame.Tools
{
    /// <summary>
    /// Sets a text only when it changes. While BlockSetText is on, the last text is kept and set when
    /// the block ends.
    /// </summary>
    public class TextMPCacheSetter : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        private string _cache;
        private bool _block;

        public bool BlockSetText
        {
            get => _block;
            set
            {
                _block = value;
                if (!value) Apply();
            }
        }

        public void SetText(string text)
        {
            _cache = text;
            if (!_block) Apply();
        }

        public void SetColor(Color color) => _text.color = color;

        private void Apply()
        {
            if (_text.text != _cache) _text.text = _cache;
        }
    }
}
