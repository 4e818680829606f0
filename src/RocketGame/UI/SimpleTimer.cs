/*
 * Counts down seconds each frame. Play sets the time, and UpdateThis subtracts frame time and
 * plays a tick sound when the whole-second part drops. At zero it invokes EndCallback, stops, and
 * can clear the text. The display adds _addValueToTimer and uses Format either as a translation
 * key or as a string.Format pattern.
 */
using System;
using org.ElvoMex.Core.Session;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Texts;
using TMPro;
using UnityEngine;

namespace RocketGame.UI
{
    public class SimpleTimer : AHaveFormatField
    {
        [SerializeField] private TMP_Text textTimer;
        [SerializeField] private bool _isFormatField;
        [SerializeField] private bool _clearTextAfterEnd;
        [SerializeField] private bool _clearTextOnStop;
        [SerializeField] private string _soundEverySecond;
        [SerializeField] private string _soundFinal;
        [SerializeField] private double _addValueToTimer;
        
        private double _currentTime;
        private bool _play;
        private int _lastSecond;
        /// <summary>
        /// Invoked when the countdown reaches zero, before _play is cleared.
        /// </summary>
        public Action EndCallback { get; set; }
        
        #region constr
        public SimpleTimer()
        {
            AddUpdate(UpdateThis);
        }
        

        #endregion

        #region Control
        
        public virtual void Play(double time) {
            _currentTime = time;
            // Play(3.7) stores 3, so the first tick sound plays once the time falls below 3.
            _lastSecond = (int) _currentTime;
            _play = true;
            
        }

        public virtual void Stop()
        {
            _play = false;
            if (_clearTextOnStop)
            {
                textTimer.text = "";
            }
        }

        void UpdateThis() {
            // Play(0) or a negative time does nothing: there is no callback and no text change.
            if (!_play || _currentTime <= 0) return;

            _currentTime -= Time.deltaTime;

            if (_currentTime <= 0) {
                _currentTime = 0;
                EndCallback?.Invoke();
                _play = false;
                if (_clearTextAfterEnd)
                {
                    // The final sound only plays when _clearTextAfterEnd is set. Otherwise
                    // execution falls through and shows 0 plus _addValueToTimer.
                    PlaySoundIfNotEmpty(_soundFinal);
                    textTimer.text = "";
                    return;
                }
            }
            else if ((int) _currentTime < _lastSecond) {
                _lastSecond = (int) _currentTime;
                PlaySoundIfNotEmpty(_soundEverySecond);
            }

            textTimer.text = _isFormatField ? Text.Get(Format, GetFormatNumString(_currentTime + _addValueToTimer)) : String.Format(Format, GetFormatNumString(_currentTime + _addValueToTimer));
        }

        protected virtual string GetFormatNumString(double value)
        {
            // Formats to one decimal, so 12.34 gives "12.3".
            return String.Format("{0:F1}", value);
        }
        
        void PlaySoundIfNotEmpty(string sound)
        {
            if (!string.IsNullOrEmpty(sound))
            { 
                Model.EventManager.Invoke("OnSoundManagerPlay", sound);
            }
        }
        #endregion
    }
}
