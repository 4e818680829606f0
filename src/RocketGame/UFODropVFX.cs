/*
 * Shows a floating amount for one player and then bursts and hides it. Init starts a timed path
 * that plays a balance sound and then calls Blow. Blow reports the player through
 * UfoDropTextShowDone and plays the burst particles at the text.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Anims;
using TMPro;
using UnityEngine;
using Path = org.ElvoMex.Core.Path;
namespace RocketGame
{
    public class UFODropVFX : MonoBehaviourTool
    {
        [SerializeField] float _lifetime = 2.5f;

        [SerializeField, Range(0f, 1f)] float _ratePlayAudioBalance = 0.6f;

        [SerializeField] TextMeshProUGUI _valueText;
        [SerializeField] AxScriptableAnim _anima;
        [SerializeField] ParticleSystem _blowPS;
        uint _player;

        public void Init(uint player, string value)
        {
            gameObject.SetActive(true);

            _anima.Play();
            _valueText.text = value;
            _player = player;
            // With _lifetime 2.5 and a ratio of 0.6, the sound plays at 1.5 s, Blow runs at 2.5 s
            // and the path hides the object at 4 s.
            Path = org.ElvoMex.Core.Path.CPath.Create()
                .Wait(_lifetime * _ratePlayAudioBalance)
                .Action(() => Settings.Model.EventManager.Invoke(DEventManager.OnSoundManagerPlay, "ufo_balance"))
                .Wait(_lifetime * (1-_ratePlayAudioBalance))
                .Action(Blow)
                .Wait(1.5f)
                .Action(DisableThis);
        }

        void Blow()
        {
            Settings.Model.EventManager.Invoke(DEventManager.UfoDropTextShowDone, _player);

            _blowPS.transform.position = _valueText.transform.position;
            _blowPS.Play();
            Invoke(nameof(DisableThis), 1.5f);
        }

        void DisableThis() => gameObject.SetActive(false);
    }
}
