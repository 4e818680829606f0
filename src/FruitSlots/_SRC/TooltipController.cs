/*
 * Runs one player's tooltip: a formula or status text, a row of lights, a light image and two
 * faders, driven by model fields and events keyed by Index. PlayerStatus changes pick a status
 * text and darkening, and RiskGameActive overrides them while it is true. ShowTooltip writes
 * either a no-win text or the bet formula, then plays a scaling, colour-graded win animation that
 * fires three stars from startPoint to the target given to Initialize. Initialize sets Index and
 * the target after a short wait rather than at once; Disable resets Index to 0 and hides the
 * object. Most animations here share the base Path.
 */
using System.Collections;
using FruitSlots._SRC.Data;
using FruitSlots._SRC.Field;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims;
using org.ElvoMex.Tools.Games.Common.Tools;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using ZalmeNo.Internal.Proto.QuadaNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Text = org.ElvoMex.Core.Translation.Text;

namespace FruitSlots._SRC {
    public class TooltipController : AIndexedBinder {
        [SerializeField] private float time;
        [SerializeField] private float starDelay;
        [SerializeField] private TMP_Text formulaText;
        [SerializeField] private RectTransform startPoint;
        [SerializeField] private AnimationCurve scaleCurve;
        [SerializeField] private AnimationCurve scaleCurveLight;
        [SerializeField] private Gradient gradient;

        [SerializeField] private Image[] lights;
        [SerializeField] private Color blackTextColor;
        [SerializeField] private Sprite[] lightsSprites;
        [SerializeField] private Image lightImage;

        [SerializeField] private ColorModule _blackForeground;
        [SerializeField] private ColorModule _textColor;

        [SerializeField] private ReelsLuckyStarPool _starPool;
        public RectTransform rectTransform;

        /// <summary>
        /// Read fresh from the model on each access; a missing field counts as false.
        /// </summary>
        private bool RiskGame => Model.GetBool(SolreTec.CommonUtils.Field(Index, "RiskGameActive"), false);

        /// <summary>
        /// Makes the stars fire once per win animation; the path's final Action clears it.
        /// </summary>
        private bool _isStarShoot = false;

        /// <summary>
        /// Opaque white and the same white fully transparent, used by SpinLightsAnim for the lit
        /// and unlit lights.
        /// </summary>
        private readonly Color _colorA = new(1f, 1f, 1f, 1f);
        private readonly Color _colorB = new(1f, 1f, 1f, 0f);

        /// <summary>
        /// Position of the lit light in SpinLightsAnim, kept across runs so the next spin starts
        /// where the last one ended.
        /// </summary>
        private int _currentIndex = 0;

        private RectTransform _targetTransform;

        public TooltipController() {
            AddAwake(AwakeThis);
        }

        private void AwakeThis() {
            // Index 0 means no player, so such a tooltip starts hidden.
            gameObject.SetActive(Index != 0);
        }

        public void Initialize(int index, RectTransform target) {
            // An index of 0 or less hides the tooltip and leaves Index and the target unchanged.
            // Example: Initialize(2, t) activates now, then after 0.01 s sets Index 2 and the
            // target and clears the lights.
            gameObject.SetActive(index > 0);
            if (index > 0) {
                Path = CPath.Create()
                    .Wait(0.01f)
                    .Action(() => {
                        Index = index;
                        _targetTransform = target;
                        OffLights();
                        gameObject.SetActive(true);
                    });
            }
        }

        public void Disable() {
            Index = 0;
            gameObject.SetActive(false);
        }

        protected override void Bind() {
            base.Bind();
            Model.EventManager.Bind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "PlayerStatus")), OnPlayerStatusChanged);
            Model.EventManager.Bind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "RiskGameActive")), OnRiskGameActive);
            Model.EventManager.Bind<int, int, int, long>(SolreTec.CommonUtils.Event(Index, "ShowTooltip"), ShowTooltip);
            // Applies the current risk-game state right away; when it is false this goes through
            // ChangeState to the Ready look.
            OnRiskGameActive();
        }


        protected override void Unbind() {
            base.Unbind();
            Model.EventManager.UnBind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "PlayerStatus")), OnPlayerStatusChanged);
            Model.EventManager.UnBind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "RiskGameActive")), OnRiskGameActive);
            Model.EventManager.UnBind<int, int, int, long>(SolreTec.CommonUtils.Event(Index, "ShowTooltip"), ShowTooltip);
        }

        private void OffLights() {
            for (var i = 0; i < lights.Length; i++) {
                lights[i].color = Color.clear;
            }

            // Dims the light image to 10% alpha and sets the sprite at index 3, the unlit one the
            // win animations also use, so lightsSprites needs at least four entries.
            lightImage.color = new Color(1f, 1f, 1f, 0.1f);
            lightImage.sprite = lightsSprites[3];
        }

        private void IdleLightsAnim() {
            // PingPong over 0.5 rises above 0.25 from 0.25 s to 0.75 s of each second, so value
            // flips every 0.5 s. Even-indexed lights glow while it is 0, odd ones while it is 1.
            var value = Mathf.PingPong(Time.time, 0.5f) > 0.25f ? 1 : 0;
            for (int i = 0; i < lights.Length; i++) {
                lights[i].color = i % 2 == value ? Color.white : Color.clear;
            }
        }

        private IEnumerator SpinLightsAnim() {
            // Two full laps with one light lit per step, moving to the previous index every 0.05 s
            // and wrapping from 0 to the last. With 8 lights this is 16 steps, about 0.8 s.
            for (int j = 0; j < lights.Length * 2; j++) {
                for (var i = 0; i < lights.Length; i++) {
                    lights[i].color = i == _currentIndex ? _colorA : _colorB;
                }

                yield return new WaitForSeconds(0.05f);
                _currentIndex--;
                if (_currentIndex < 0)
                    _currentIndex = lights.Length - 1;
            }
        }

        private void PlayAnim(long winValue) {
            // Captures the text as it is, so each frame writes that prefix plus the counted value
            // instead of appending repeatedly.
            var currentText = formulaText.text;
            formulaText.text = currentText + " " + SolreTec.GameUtils.FormatValue(0);
            lightImage.color = new Color(1f, 1f, 1f, 0.5f);
            Path = EasingPath.EasingLinear(CPath.Create().Action(() => {
                    Model.EventManager.Invoke("OnSoundManagerLoop", "balance_count");
                }), 
                    1f, 0f, 1f, t => {
                    // Scaling t by 7 inside PingPong over 1 switches the sprite seven times as t
                    // goes from 0 to 1.
                    var lit = Mathf.PingPong((Mathf.Clamp01(t / 1f)) * 7, 1f) > 0.5f;
                    lightImage.sprite = lit ? lightsSprites[2] : lightsSprites[3];
                    // The count waits for the second half: below t 0.5 it stays 0, t 0.75 gives
                    // half of winValue and t 1 gives all of it.
                    var t1 = Mathf.Clamp01((t - 0.5f) / 0.5f);
                    var val = (long)Mathf.Lerp(0f, winValue, t1);
                    formulaText.text = currentText + " " + SolreTec.GameUtils.FormatValue(val);
                })
                .Action(() => {
                    Model.EventManager.Invoke("OnSoundManagerStop", "balance_count");
                });
            // Path already holds the counting ease here, so PlayAnimWin adds its win ease to that
            // same path instead of creating one.
            PlayAnimWin();
        }

        private void PlayAnimWin() {
            lightImage.color = new Color(1f, 1f, 1f, 0.5f);
            // Keeps an existing path and adds the win ease to it; a new path is created only when
            // there is none.
            Path ??= CPath.Create();

            EasingPath.EasingLinear(Path, time, 0f, 1f, t => {
                var lit = Mathf.PingPong((Mathf.Clamp01(t / 1f)) * 7, 1f) > 0.5f;
                lightImage.sprite = lit ? lightsSprites[2] : lightsSprites[3];
                // starDelay is compared with t; the first step past it fires the stars, and later
                // steps skip them until the flag is cleared.
                if (t > starDelay) {
                    if (!_isStarShoot) {
                        _isStarShoot = true;
                        Model.EventManager.Invoke("OnSoundManagerPlay", "balance_add");
                        for (int i = 0; i < 3; i++) {
                            var j = i;
                            // Three stars on separate paths from CreateNewPath, 0 s, 0.15 s and
                            // 0.3 s after the threshold.
                            CreateNewPath(false)
                                .Wait(0.15f * j)
                                .Action(SpawnStar);
                        }
                    }
                }

                formulaText.transform.localScale = Vector3.one * scaleCurve.Evaluate(t);
                formulaText.color = gradient.Evaluate(t);
            }).Action(() => _isStarShoot = false);
        }

        private void SpawnStar() {
            // Relies on _targetTransform from Initialize; a tooltip that was never initialized has
            // no target.
            _starPool.GetItem().Play(startPoint.position, _targetTransform.position);
        }

        private void ScaleTextLight() {
            Path ??= CPath.Create();
            // Returns while anything plays on Path, so a status change does not interrupt a
            // running win or count animation.
            if (Path.IsPlaying)
                return;

            EasingPath.EasingLinear(Path, 0.4f, 0f, 1f, t => { formulaText.transform.localScale = Vector3.one * scaleCurveLight.Evaluate(t); });
        }

        private void SetDark(bool faderBack, bool faderText) {
            // Fades both modules over 0.33 s: the background to 85% black or clear, the text to
            // blackTextColor or white.
            _blackForeground.SetColor(0.33f, faderBack ? new Color(0f, 0f, 0f, 0.85f) : Color.clear, EEasingType.Linear,
                true);
            _textColor.SetColor(0.33f, faderText ? blackTextColor : Color.white, EEasingType.Linear, true);
        }

        private void ShowTooltip(int betCount, int betCost, int multi, long win) {
            // A zero or negative win shows the no-win text and plays nothing.
            if (win <= 0) {
                formulaText.text = Text.Get("app.fruit_slot.no_win");
                return;
            }

            // A negative betCount marks the lucky case and shows a fixed text. Otherwise betCount
            // 3, multi 2, betCost 10 and win 60 print 3×2×10=60, with amounts passed through
            // FormatValue.
            formulaText.text = betCount < 0 ? Text.Get("app.fruit_slot.lucky") : $"{betCount}×{multi}×{SolreTec.GameUtils.FormatValue(betCost)}={SolreTec.GameUtils.FormatValue(win)}";

            PlayAnimWin();
        }

        private void OnPlayerStatusChanged() {
            // A missing status counts as Ready.
            var status = Model.Get(SolreTec.CommonUtils.Field(Index, "PlayerStatus"), EFruitPlayerStatus.Ready);
            ChangeState(status);
        }

        private void OnRiskGameActive() {
            // While the risk game is on, the label shows without dark faders and ChangeState
            // ignores status changes. When it ends, the display returns to Ready, not to the
            // stored status.
            if (RiskGame) {
                OffLights();
                ScaleTextLight();
                SetDark(false, false);
                formulaText.text = Text.Get("app.fruit_slot.risk_game");
                return;
            }

            ChangeState(EFruitPlayerStatus.Ready);
        }

        private void ChangeState(EFruitPlayerStatus status) {
            if (RiskGame)
                return;
            // Statuses other than these three leave the display as it is.
            switch (status) {
                case EFruitPlayerStatus.Play:
                    SetDark(false, false);
                    ScaleTextLight();
                    formulaText.text = Text.Get("app.fruit_slot.playing");
                    break;
                case EFruitPlayerStatus.Ready:
                    OffLights();
                    ScaleTextLight();
                    SetDark(true, true);
                    formulaText.text = Text.Get("app.fruit_slot.wait_bet");
                    break;
                case EFruitPlayerStatus.Wait:
                    OffLights();
                    ScaleTextLight();
                    SetDark(false, false);
                    formulaText.text = Text.Get("app.fruit_slot.wait_round");
                    break;
            }
        }
    }
}
