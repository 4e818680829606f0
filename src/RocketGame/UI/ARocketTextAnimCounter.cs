using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using SolreTec;
using UnityEngine;

namespace RocketGame.UI
{
    /// <summary>
    /// A money text that counts up to a new value, flashes its colour and pulses its scale.
    /// </summary>
    public abstract class ARocketTextAnimCounter : MonoBehaviourPath
    {
        [SerializeField] private Color _flashColor = Color.green;

        private long _value;
        private string _currency;

        protected abstract void SetText(string str);
        protected abstract void SetColor(Color clr);
        protected abstract Color GetColor();
        protected abstract Transform GetTextTransform();

        public void SetHardText(long value)
        {
            Path = null;
            _value = value;
            SetText(GameUtils.GetFormattedValueString(value, _currency));
        }

        /// <summary>
        /// Counts from the shown value to value over time.
        /// </summary>
        public void SetTextAnim(float time, long value, string currency)
        {
            var from = _value;
            _value = value;
            _currency = currency;
            Path = EasingPath.EasingLinear(CPath.Create(), time, from, value,
                f => SetText(GameUtils.GetFormattedValueString((long)f, currency)))
                .Action(() => SetText(GameUtils.GetFormattedValueString(value, currency)));
        }

        /// <summary>
        /// From the flash colour back to the text's colour.
        /// </summary>
        public void ColorAnim(float time)
        {
            var color = GetColor();
            EasingPath.EasingLinear(CreateNewPath(false), time, 0, 1, f => SetColor(Color.Lerp(_flashColor, color, f)));
        }

        public void ScaleAnim(float timeUp, float timeStay, float timeDown, float scale)
        {
            var t = GetTextTransform();
            EasingPath.EasingLinear(EasingPath.EasingLinear(CreateNewPath(false), timeUp, 1, scale,
                    f => t.localScale = Vector3.one * f).Wait(timeStay), timeDown, scale, 1,
                f => t.localScale = Vector3.one * f);
        }
    }
}
