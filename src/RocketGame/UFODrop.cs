/*
 * Animates a UFO that flies in, visits each paid player's anchor to drop coins, and flies out
 * while a counter counts the total down. Init builds the whole sequence up front as one chained
 * path. Path actions update shared closure locals (the lerp end points, the remaining reward and
 * the last amount given), so each tween reads positions when it plays. LateUpdate keeps the coin
 * particles on the UFO child and feeds the root's position to SecondOrderDynamics, so the child
 * trails the root with springy motion and tilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EasingPath = org.ElvoMex.Core.Path.EasingPath;
using Path = org.ElvoMex.Core.Path;

using UnityEngine;
using UnityEngine.UI;

using org.ElvoMex.Core;
using Coffee.UIExtensions;
using TMPro;

namespace RocketGame
{

    public class UFODrop : MonoBehaviourTool
    {
        /// <summary>
        /// One player's payout; its ToString form is what the Init log prints.
        /// </summary>
        [Serializable]
        public struct UFOPlData
        {
            public uint PlayerID;
            public long Amount;

            public override string ToString() => $"{nameof(PlayerID)}: {PlayerID}, {nameof(Amount)}: {Amount}";
        }

        /// <summary>
        /// mainTr is this object's own RectTransform and UFO is its first child; AwakeThis looks
        /// both up.
        /// </summary>
        RectTransform mainTr;
        RectTransform UFO;

        [SerializeField] private RectTransform _startPosTransform;
        [SerializeField] private RectTransform _startDropPosTransform;
        [SerializeField] private RectTransform _centerPosTransform;
        [SerializeField] private bool _startPosFromRectTransform;
        [SerializeField] private bool _addLastPos;

        //Sec Order Dynamics
        [Header("Second Order Dynamics")]
        private SecondOrderDynamics SOD = null;
        public float SOD_FrequencyOfResponse = 1.25f;
        public float SOD_Damping = 0.5f;
        public float SOD_TimeBeforeReaction = 2f;

        [Header("Animation Options")]
        public Vector3 StartPos;
        public Vector3 StartDropPos;
        [Space(5)] public bool MoveToCenter = true;
        public Vector3 CenterPos;
        public float InCenterTime = 1.5f;
        [Space(5)] public float InTime = .8f;
        public float GivePlayersTime = 3.7f;
        public float OutTime = .5f;
        public float UFODipTime = .3f;
        [Space(5)] public float RayFlashTime = .2f;
        [Space(5)] public float AnchorOffsetY = .8f;
        public float AnchorOffsetYDip = .4f;
        public AnimationCurve BetweenPlayerCurve;
        [Space(5)] public float RayHiddenY = .3f;
        public float RayGlowY = 1;

        private Coroutine RayFlashCoroutine = null;

        [Header("References")]
        public TextMeshProUGUI ValueText;
        public Transform TextFlare;
        public Image RayImage;
        public UIParticle StarsPS;
        public UIParticle CoinsPS;
        public UFOVFXPool VFXPool;

        /// <summary>
        /// When _startPosFromRectTransform is set, the three key points come from the referenced
        /// transforms' local positions; otherwise they come from the inspector vectors.
        /// </summary>
        Vector3 StartPosCorrect => _startPosFromRectTransform ? _startPosTransform.localPosition : StartPos;

        Vector3 StartDropPosTransform => _startPosFromRectTransform ? _startDropPosTransform.localPosition : StartDropPos;
        Vector3 CenterPosTransform => _startPosFromRectTransform ? _centerPosTransform.localPosition : CenterPos;

        public UFODrop() : base()
        {
            AddAwake(AwakeThis);
        }

        private void AwakeThis()
        {
            mainTr = GetComponent<RectTransform>();
            UFO = mainTr.GetChild(0).GetComponent<RectTransform>();
        }

        public void Init(UFOPlData[] data)
        {
            //Sorting needed for iteration logic.
            Array.Sort(data, (a, b) => a.PlayerID.CompareTo(b.PlayerID));


            Debug.LogError($"Init UFO " + string.Join("\n", data));
            Path?.StopPath();
            // Scale starts at zero, so the UFO stays invisible until the first tween grows it.
            transform.localScale = Vector3.zero;

            gameObject.SetActive(true);

            mainTr.localPosition = StartPosCorrect;

            // The dynamics start at the root's world position, so the child does not jump on the
            // first LateUpdate. SOD_TimeBeforeReaction is passed as the r value.
            SOD = new SecondOrderDynamics(SOD_FrequencyOfResponse, SOD_Damping, SOD_TimeBeforeReaction, mainTr.position);
            SOD.target = UFO;

            // Moving the coin particles to the parent as first sibling keeps them out of the
            // root's scale tweens and draws them behind the other siblings. They are put back
            // under UFO at the end.
            CoinsPS.transform.SetParent(transform.parent);
            CoinsPS.transform.SetAsFirstSibling();

            // The counter starts at the sum of all amounts; lastGiven is the amount the next leg
            // subtracts.
            long rewardRemaining = data.Sum(a => a.Amount);
            SetValueText(rewardRemaining);
            long lastGiven = 0;

            TextFlare.localPosition = new Vector3(-280, 0);
            TextFlare.localScale = Vector3.one;

            Model.EventManager.Invoke(DEventManager.OnSoundManagerPlay, "ufo_in");

            if (MoveToCenter)
            {
                // The calls nest inside-out, so the innermost tween runs first. With InTime 0.8
                // and InCenterTime 1.5 the steps last 0.8 s (grow and fly to the centre), 0.9 s
                // (the text swells to 2× while the flare sweeps), 0.6 s (the text shrinks back)
                // and 0.56 s (move to the drop point).
                Path = EasingPath.EasingLinear(
                        //In and remove
                        EasingPath.EasingCubicEaseIn(EasingPath.EasingCubicEaseOut(EasingPath.EasingLinear(org.ElvoMex.Core.Path.CPath.Create(), InTime, 0, 1,
                            t =>
                            {
                                mainTr.localScale = new Vector3(t, t, t);
                                StarsPS.scale = t;
                                mainTr.localPosition = Vector3.Lerp(StartPosCorrect, CenterPosTransform, t);
                            })
                        .Action(() => Model.EventManager.Invoke(DEventManager.OnSoundManagerLoop, "ufo_idle")),

                        //ufo amount
                        InCenterTime * 0.6f, 0, 1, t =>
                        {
                            var scale = Mathf.Lerp(1, 2, t);
                            TextFlare.localPosition = new Vector3(Mathf.Lerp(-280, 280, t), 0);
                            ValueText.transform.localScale = new Vector3(scale, scale, scale);
                        })
                    .Action(() => Model.EventManager.Invoke(DEventManager.OnSoundManagerPlay, "ufo_ready")),
                        InCenterTime * 0.4f, 0, 1, t =>
                        {
                            var scale = Mathf.Lerp(2, 1, t);
                            ValueText.transform.localScale = new Vector3(scale, scale, scale);
                        }),
                        InTime * 0.7f, 0, 1, t =>
                        {
                            mainTr.localPosition = Vector3.Lerp(CenterPosTransform, StartDropPosTransform, t);
                        });
            }
            else
            {
                Path = EasingPath.EasingLinear(org.ElvoMex.Core.Path.CPath.Create(), InTime, 0, 1,
                    t =>
                    {
                        mainTr.localScale = new Vector3(t, t, t);
                        StarsPS.scale = t;
                        mainTr.localPosition = Vector3.Lerp(StartPosCorrect, StartDropPosTransform, t);
                    }).Action(() => Model.EventManager.Invoke(DEventManager.OnSoundManagerLoop, "ufo_idle"));
            }

            // From here on, every step is chained onto the same Path.
            Path.Wait(.65f);

            int totalPlayers = Model.GetInt(GameParams.PlayersCount);
            // Flight time scales with the seat gap. With GivePlayersTime 3.7 and 4 players each
            // seat takes 0.925 s, so flights to player 1 and then player 3 take 0.925 s and 1.85
            // s. Flooring the player count at 1 keeps the divisor non-zero.
            var timePerPlayer = GivePlayersTime / Math.Max(totalPlayers, 1);
            // Each dip down, and each rise back up, lasts half of UFODipTime split across the
            // payouts: 0.3 s with 3 payouts gives 0.05 s for each.
            var timePerTransition = UFODipTime * .5f / data.Length;

            // Starting at 0 makes the first flight last timePerPlayer times that player's ID. The
            // ascending sort keeps the unsigned difference from wrapping.
            uint lastMovedPlayer = 0;

            Vector3 startLerpPos = StartDropPosTransform;
            Vector3 endLerpPos = StartDropPosTransform;

            foreach (var pl in data)
            {
                // A player without a RectTransform anchor in the model gets no leg and does not
                // advance lastMovedPlayer.
                if (org.ElvoMex.Core.Settings.Model.Get<Transform>($"P{pl.PlayerID}Anchor") is RectTransform anchor)
                {
                    EasingPath.EasingCubicEaseIn(EasingPath.EasingCubicEaseOut(EasingPath.EasingLinear(Path.Action(() =>
                    {
                        // The end points are set in actions rather than here, so they use the UFO
                        // and anchor positions at the moment the leg begins.
                        startLerpPos = mainTr.position;
                        endLerpPos = new Vector3(anchor.position.x, anchor.position.y + AnchorOffsetY, anchor.position.z);
                    }), timePerPlayer * (pl.PlayerID - lastMovedPlayer), 0, 1, t =>
                    {
                        var tMove = BetweenPlayerCurve.Evaluate(t);
                        mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, tMove);
                        // This reduces to rewardRemaining − lastGiven·clamp01(t + 0.75). With 1000
                        // remaining and 200 last given it shows 850 at t = 0 and 800 from t =
                        // 0.25, so each leg subtracts the previous player's amount.
                        long val = (long)Math.Floor(rewardRemaining + (rewardRemaining - lastGiven - rewardRemaining) * (double)Mathf.Clamp01(t + 0.75f));
                        SetValueText(val);
                    }).Action(() =>
                    {
                        // On arrival the UFO dips from AnchorOffsetY to AnchorOffsetYDip, fires
                        // the coins, the ray and a pooled VFX, and then rises back.
                        startLerpPos = endLerpPos;
                        endLerpPos = new Vector3(anchor.position.x, anchor.position.y + AnchorOffsetYDip, anchor.position.z);
                        CoinsPS.Play();
                        
                        if (RayFlashCoroutine != null)
                        {
                            // A running flash is stopped first, so two flashes never drive the ray
                            // at once.
                            StopCoroutine(RayFlashCoroutine);
                        }
                        RayFlashCoroutine = StartCoroutine(FlashRay(RayFlashTime));

                        var vfx = VFXPool.GetItem();
                        vfx.transform.position = anchor.position;
                        vfx.Init(pl.PlayerID, $"+{SolreTec.GameUtils.GetFormattedValueString(pl.Amount)}");

                        // This bookkeeping runs at playback: the earlier amount leaves the
                        // remainder, and this player's amount becomes the one the next leg counts
                        // down.
                        rewardRemaining -= lastGiven;
                        lastGiven = pl.Amount;
                    }), timePerTransition, 0, 1, t =>
                    {
                        mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
                    }).Action(() =>
                    {
                        startLerpPos = endLerpPos;
                        endLerpPos = new Vector3(anchor.position.x, anchor.position.y + AnchorOffsetY, anchor.position.z);
                    }), timePerTransition, 0, 1, t =>
                    {
                        mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
                    });

                    lastMovedPlayer = pl.PlayerID;
                }
            }

            Debug.LogError($"{lastMovedPlayer} < {totalPlayers}");
            // When the last paid player sits below the final seat, the UFO flies on to the
            // P{totalPlayers} anchor and counts down the last amount, here with a 0.55 offset.
            if (lastMovedPlayer < totalPlayers)
            {
                var anchor = org.ElvoMex.Core.Settings.Model.Get<Transform>($"P{totalPlayers}Anchor") as RectTransform;
                EasingPath.EasingLinear(Path.Action(() =>
                {
                    startLerpPos = mainTr.position;
                    endLerpPos = new Vector3(anchor.position.x, anchor.position.y + AnchorOffsetY, anchor.position.z);
                }), timePerPlayer * (totalPlayers - lastMovedPlayer), 0, 1, t =>
                {
                    mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
                    long val = (long)Math.Floor(rewardRemaining + (rewardRemaining - lastGiven - rewardRemaining) * (double)Mathf.Clamp01(t + 0.55f));
                    SetValueText(val);
                });
            }

            // An optional extra leg goes to the start transform's world position. It is timed like
            // the final-seat leg, so it takes zero time when the last paid player is in the final
            // seat.
            if (_addLastPos)
            {
                var anchor = _startPosTransform.position;
                EasingPath.EasingLinear(Path.Action(() =>
                {
                    startLerpPos = mainTr.position;
                    endLerpPos = new Vector3(anchor.x, anchor.y + AnchorOffsetY, anchor.z);
                }), timePerPlayer * (totalPlayers - lastMovedPlayer), 0, 1, t =>
                {
                    mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
                });
            }

            Vector3 lastPos = mainTr.localPosition;

            //Out
            EasingPath.EasingLinear(Path.Action(() =>
            {
                // lastPos is captured at playback, so the fly-out starts from wherever the UFO is
                // at that moment.
                Model.EventManager.Invoke(DEventManager.OnSoundManagerStop, "ufo_idle");
                Model.EventManager.Invoke(DEventManager.OnSoundManagerPlay, "ufo_out");
                lastPos = mainTr.localPosition;
            }), OutTime, 0, 1,
                    t =>
                    {
                        mainTr.localPosition = Vector3.Lerp(lastPos, StartPosCorrect, t);
                        var tScale = 1 - t;
                        StarsPS.scale = tScale;
                        mainTr.localScale = new Vector3(tScale, tScale, tScale);
                        // When no final-seat leg ran, the counter drains from the remainder to
                        // zero during the first half of the fly-out, because t + 0.5 reaches 1 at
                        // t = 0.5.
                        if (lastMovedPlayer >= totalPlayers)
                        {
                            long val = (long)Math.Floor(rewardRemaining + (0 - rewardRemaining) * (double)Mathf.Clamp01(t + 0.5f));
                            SetValueText(val);
                        }
                    }).Wait(2f).Action(() =>
                    {
                        // After a further 2 s the coin particles go back under UFO, and then the
                        // object is hidden.
                        CoinsPS.transform.SetParent(UFO);
                        gameObject.SetActive(false);
                    });
        }

        /// <summary>
        /// Values of zero or below show as empty text.
        /// </summary>
        void SetValueText(long value) => ValueText.text = value > 0 ? SolreTec.GameUtils.GetFormattedValueString(value) : "";

        /// <summary>
        /// In the first half of flashTime the ray's glow rises from 0 to 35 and its height
        /// stretches from RayHiddenY to RayGlowY on a quintic ease-out. The second half reverses
        /// both on a cubic ease-in.
        /// </summary>
        IEnumerator FlashRay(float flashTime)
        {
            Model.EventManager.Invoke(DEventManager.OnSoundManagerPlay, "ufo_shot");
            float t = 0;
            flashTime *= 0.5f;
            while (t < 1)
            {
                t += Time.deltaTime / flashTime;
                var val = 1 - Mathf.Pow(1 - t, 5);
                RayImage.material.SetFloat("_Glow", Mathf.Lerp(0, 35, val));
                RayImage.transform.localScale = new Vector3(1, Mathf.Lerp(RayHiddenY, RayGlowY, val), 1);
                yield return null;
            }

            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / flashTime;
                var val = Mathf.Pow(t, 3);
                RayImage.material.SetFloat("_Glow", Mathf.Lerp(35, 0, val));
                RayImage.transform.localScale = new Vector3(1, Mathf.Lerp(RayGlowY, RayHiddenY, val), 1);

                yield return null;
            }
        }

        /// <summary>
        /// Every frame the coin emitter follows the UFO child, and the dynamics pull that child
        /// toward the root's current position.
        /// </summary>
        private void LateUpdate()
        {
            CoinsPS.transform.position = UFO.position;
            SOD.Update(Time.deltaTime, mainTr.position);
        }
    }
}
