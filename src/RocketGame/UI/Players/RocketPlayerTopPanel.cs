/*
 * Shows at most one top panel per player state, collapsing and re-expanding a container's vertical
 * scale around each switch. Awake puts the scale at the end of the close curve, and Empty means no
 * panel is shown.
 */
using org.ElvoMex.Core;
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using RocketGame.Game;
using UnityEngine;

namespace RocketGame.UI.Players
{
    public class RocketPlayerTopPanel : MonoBehaviourTool, IPlayerStateSubscriber
    {
        [Serializable]
        private class PilotPlayerTopPanelItem
        {
            public EPilotPlayerStateType panelType;
            public GameObject panel;
        }

        [SerializeField] private List<PilotPlayerTopPanelItem> panels;

        public GameObject topPanelContainer;
        public AnimationCurve openAnim;
        public AnimationCurve closeAnim;
        public float timeAnim;

        /// <summary>
        /// Defaults to Empty, matching the closed pose set in Awake, so the first non-Empty state
        /// only animates open.
        /// </summary>
        private EPilotPlayerStateType _currentTopPanel;
        
        public RocketPlayerTopPanel()
        {
            AddAwake(AwakeThis);
        }

        private void AwakeThis()
        {
            SetScaleY(closeAnim.Evaluate(1));
        }
        
        /// <summary>
        /// Close is skipped when nothing was open and open is skipped for Empty; the queued swap
        /// runs between them, after any close finishes.
        /// </summary>
        public void SetState(EPilotPlayerStateType panelType)
        {
            if (panelType == _currentTopPanel)
            {
                return;
            }

            Path = CPath.Create();

            if (_currentTopPanel != EPilotPlayerStateType.Empty)
            {
                AnimClose();
            }
            
            Path.Action(() => OpenPanel(panelType));
            
            if (panelType != EPilotPlayerStateType.Empty)
            {
                AnimOpen();
            }

            _currentTopPanel = panelType;
        }

        private void OpenPanel(EPilotPlayerStateType panelType)
        {
            foreach (var panel in panels)
            {
                panel.panel.SetActive(panel.panelType == panelType);
            }
        }

        private void AnimOpen()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0, 1, f =>
            {
                SetScaleY(openAnim.Evaluate(f));
            });
        }

        private void AnimClose()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0, 1, f =>
            {
                SetScaleY(closeAnim.Evaluate(f));
            });
        }

        private void SetScaleY(float value)
        {
            // Only Y comes from the curve; X and Z are copied from this object's own scale, not
            // the container's.
            topPanelContainer.transform.localScale = transform.localScale.SetY(value);
        }
    }
}
