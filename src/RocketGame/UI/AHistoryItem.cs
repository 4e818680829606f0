/*
 * Base for one entry of a history strip. SetValue writes the value as text, or a custom string,
 * and picks one of four stages by threshold. Subclasses render the text and the stage through
 * SetText, SetTextMaterial and ApplyStage. Enable and Disable show and hide the entry, and
 * _isEnabled turns repeated calls into no-ops.
 */
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI
{
    public abstract class AHistoryItem : MonoBehaviour
    {
        public Image iBg;
        public AxAnim open;
        private RectTransform _rectTransform;

        public RectTransform RectTransformItem => _rectTransform ? _rectTransform : _rectTransform = GetComponent<RectTransform>();

        private bool _isEnabled = true;

        protected abstract void SetText(string text);
        protected abstract void SetTextMaterial(Material mat);

        public virtual void SetValue(long val, string custom = null)
        {
            SetText(custom ?? Text.Get("app.values.format.kf", val));

            // Stage thresholds: 199 gives stage 0, 500 gives stage 2, and 800 or more gives stage
            // 3. Negative values also fall into stage 0.
            if (val < 200) ApplyStage(0);
            else if (val < 500) ApplyStage(1);
            else if (val < 800) ApplyStage(2);
            else ApplyStage(3);
        }

        protected virtual void ApplyStage(int stage)
        {
        }

        public void Enable()
        {
            if (_isEnabled) return;
            _isEnabled = true;
            open.Play();
        }

        public void Disable()
        {
            if (!_isEnabled) return;
            _isEnabled = false;
            transform.localScale = Vector3.zero;
        }
    }
}
