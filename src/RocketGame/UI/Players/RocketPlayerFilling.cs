/*
 * Shows a coloured filling panel chosen by player state, fading a canvas group out and back in
 * when the state moves to a different group. Each item lists the states it covers, and the first
 * item listing the new state decides whether a change needs animating.
 */
using org.ElvoMex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using RocketGame.Game;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI.Players
{
    public class RocketPlayerFilling : MonoBehaviourTool, IPlayerStateSubscriber
    {
        [Serializable]
        private class PilotPlayerStatusFillingData
        {
            public List<EPilotPlayerStateType> types;
            public GameObject panel;
            public Image image;
            public Color color;

            public void Open()
            {
                panel.SetActive(true);
                image.color = color;
            }

            public void Close()
            {
                panel.SetActive(false);
            }
        }

        [SerializeField] private List<PilotPlayerStatusFillingData> items;

        public AnimationCurve openAnim;
        public AnimationCurve closeAnim;
        public float timeAnim;
        public CanvasGroup alpha;

        private List<EPilotPlayerStateType> _currentTypes = new List<EPilotPlayerStateType>();

        /// <summary>
        /// Groups are compared by list identity, so states sharing an item switch without
        /// animation. With no match, newTypes is null: the old panel fades out, all panels close
        /// and no fade-in follows.
        /// </summary>
        public void SetState(EPilotPlayerStateType panelType)
        {
            var newTypes = items.FirstOrDefault(t => t.types.Contains(panelType))?.types;

            if (ReferenceEquals(_currentTypes, newTypes))
            {
                return;
            }

            Path = CPath.Create();

            if (_currentTypes != null)
            {
                AnimClose();
            }

            // The panel swap is queued on the path after the fade-out, so panels change only once
            // it finishes.
            Path.Action(() => OpenPanel(panelType));

            if (newTypes != null)
            {
                AnimOpen();
            }

            _currentTypes = newTypes;
        }

        private void OpenPanel(EPilotPlayerStateType panelType)
        {
            foreach (var t in items)
            {
                t.Close();
            }

            // Every item listing the state opens, not just the first, so overlapping items can
            // show together.
            foreach (var t in items)
            {
                if (t.types.Contains(panelType))
                {
                    t.Open();
                }
            }
        }

        private void AnimOpen()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0, 1, f => { SetAlpha(openAnim.Evaluate(f)); });
        }

        private void AnimClose()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0, 1, f => { SetAlpha(closeAnim.Evaluate(f)); });
        }

        private void SetAlpha(float value)
        {
            alpha.alpha = value;
        }
    }
}
