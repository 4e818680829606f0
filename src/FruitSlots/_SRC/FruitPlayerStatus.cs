/*
 * Shows one status panel per player status and fades the group's alpha out and in along a single
 * path. Each item lists the statuses it covers, so several statuses can share one panel.
 * SetPlayerStatus finds the first item covering the new status. If that item's list is the one
 * already shown it does nothing; otherwise it queues a close fade, the panel swap, then an open
 * fade. _currentTypes holds the status list of the shown item, compared by reference.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;
using UnityEngine.UI;
using CPath = org.ElvoMex.Core.Path.CPath;

namespace FruitSlots._SRC
{
    public class FruitPlayerStatus: MonoBehaviourTool, IFruitPlayerStatusSubscriber
    {
        /// <summary>
        /// Inspector-set panel entry. Open applies its colour to the image each time it opens.
        /// </summary>
        [System.Serializable]
        private class FruitPlayerStatusData
        {
            public List<_SRC.Data.EFruitPlayerStatus> types;
            public GameObject panel;
            public Image image;
            public Color color;
            public AnimCore.AxAnim anim;

            public void Open()
            {
                panel.SetActive(true);
                anim.Play();
                image.color = color;
            }

            public void Close()
            {
                panel.SetActive(false);
                anim.Stop();
            }
        }
        
        [SerializeField] private List<FruitPlayerStatusData> _items;
        [SerializeField] private AnimationCurve _openAnim;
        [SerializeField] private AnimationCurve _closeAnim;
        [SerializeField] private float _timeAnim;
        [SerializeField] private CanvasGroup _alpha;

        private List<_SRC.Data.EFruitPlayerStatus> _currentTypes = new List<Data.EFruitPlayerStatus>();

        public void SetPlayerStatus(Data.EFruitPlayerStatus panelType)
        {
            // Status list of the first item covering the status, or null when no item covers it.
            var selData = _items.FirstOrDefault(t => t.types.Contains(panelType))?.types;

            // Reference comparison: two statuses from the same item keep the open panel with no
            // new fade.
            if(_currentTypes == selData)
                return;

            // Steps are appended to this fresh path in order: close fade, panel swap, open fade.
            Path = CPath.Create();

            // _currentTypes starts as an empty list, not null, so the first change also fades out.
            // It becomes null after a status that no item covers.
            if (_currentTypes != null)
            {
                AnimClose();
            }
            
            Path.Action(() =>
            {
                OpenPanel(panelType);
            });
            
            // With no item for the status, all panels close and no fade-in runs, so the group
            // keeps the close curve's final alpha.
            if (selData != null)
            {
                AnimOpen();
            }

            
            _currentTypes = selData;
        }

        private void OpenPanel(Data.EFruitPlayerStatus panelType)
        {
            foreach (var status in _items)
            {
                status.Close();
            }
            
            // Every item covering the status opens, not only the first one picked above.
            foreach (var status in _items.Where(status => status.types.Contains(panelType)))
            {
                status.Open();
            }
        }

        private void AnimOpen()
        {
            EasingPath.EasingLinear(Path, _timeAnim, 0, 1, f => { SetAlpha(_openAnim.Evaluate(f)); });
        }
        
        private void AnimClose()
        {
            EasingPath.EasingLinear(Path, _timeAnim, 0, 1, f => { SetAlpha(_closeAnim.Evaluate(f)); });
        }

        private void SetAlpha(float value)
        {
            _alpha.alpha = value;
        }
    }
}
