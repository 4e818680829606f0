/*
 * One scrolling label: its rate is the controller's shared rate plus a fixed offset, and the
 * fractional part of that rate places it inside a vertical range. Each time the integer part of
 * its rate grows, the label has wrapped and takes the next value from the shared holder; ResetItem
 * moves that integer mark forward without taking a value.
 */
using SolreTec;
using TMPro;
using UnityEngine;

namespace RocketGame.KfLine {

    public class KfLineItem : MonoBehaviour {

        [SerializeField] private TMP_Text _text;
        private RectTransform _rectTransformThis;
        private KfLineDataHolder _dataHolder;

        public int Index { get; protected set; }
        
        private float _offsetRate;
        private Vector2 _moveRangeY;
        private Vector3 _startPos;
        private float _currentRate;
        private int _currentRateSymbol;

        public RectTransform RectTransformThis => _rectTransformThis;
        public float CurrentRate => _currentRate;

        void Awake() {
            _rectTransformThis = GetComponent<RectTransform>();
        }

        public void Init(int index, Vector2 moveRangeY, float offsetRate, KfLineDataHolder dataHolder) {
            this._moveRangeY = moveRangeY;
            this._offsetRate = offsetRate;
            this._dataHolder = dataHolder;
            this.Index = index;
        }

        public void MoveTo(float rate) {
            _currentRate = rate + _offsetRate;

            // With offset 0.0625, a shared rate of 0.95 gives 1.0125; its integer part 1 is above
            // the stored 0, so the label reads a new value once for that wrap.
            if ((int) _currentRate > _currentRateSymbol) {
                _currentRateSymbol = (int) _currentRate;

                SetData(_dataHolder.GetData());
            }

            ApplyPos();
        }

        #region Setters

        public void SetColor(Color color) {
            _text.color = color;
        }

        public void SetScale(float scale) {
            transform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// -1 means no value; it shows "-" unless the holder's last stored value was itself -1, in
        /// which case the label is blank.
        /// </summary>
        public void SetData(int value) {
            if (value == -1) {
                _text.text = _dataHolder.LastValue != -1 ? "-" : "";
                return;
            }

            // Values are hundredths: 350 is shown as "3.50x -".
            _text.text = string.Format("{0:##.00}x -", (value) / 100f);
        }

        public void SetData(string value) {
            _text.text = value;
        }

        #endregion

        /// <summary>
        /// Sets the integer mark to match the new rate so the next MoveTo does not count a wrap and
        /// read from the holder.
        /// </summary>
        public void ResetItem(float rate) {
            _currentRate = rate + _offsetRate;
            _currentRateSymbol = (int) _currentRate;
        }

        private void ApplyPos() {
            // The column top (_moveRangeY.x) matches rate 0 and the bottom matches rate 1.
            _rectTransformThis.localPosition = new Vector3(0, Mathf.Lerp(_moveRangeY.x, _moveRangeY.y, _currentRate.CycleClamp01()), 0);
        }
    }
}
