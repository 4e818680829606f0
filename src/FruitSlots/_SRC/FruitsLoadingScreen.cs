/*
 * Each time the object is enabled, fills the loading bar over time seconds, with progress shaped
 * by the curve. It then invokes OnLoadComplete on the settings state machine.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using UnityEngine.UI;
using CPath = org.ElvoMex.Core.Path.CPath;
using Settings = org.ElvoMex.Core.Settings;

namespace FruitSlots._SRC
{
    public class FruitsLoadingScreen : Binder
    {
        [SerializeField] private float time;
        [SerializeField] private Image loadingBar;
        [SerializeField] private AnimationCurve loadingAnimationCurve;

        public FruitsLoadingScreen() => AddEnable(PlayLoadingAnimation);

        private void PlayLoadingAnimation()
        {
            // A new path is assigned on each enable, so the fill starts again from the curve's
            // value at zero.
            Path = EasingPath.EasingLinear(CPath.Create(), time, 0, 1, t =>
                {
                    loadingBar.fillAmount = loadingAnimationCurve.Evaluate(t);
                })
                .Action(() => Settings.Fsm.Invoke("OnLoadComplete"));
        }
    }
}
