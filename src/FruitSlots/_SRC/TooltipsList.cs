/*
 * Places the active tooltips on anchors in order and maps one-based player indices to controllers.
 */
using UnityEngine;

namespace FruitSlots._SRC
{
    public class TooltipsList : MonoBehaviour
    {
        [SerializeField] private Transform[] _anchors;
        [SerializeField] private TooltipController[] _tooltipControllers;


        public void RefreshList()
        {
            var count = 0;
            for (var i = 0; i < _tooltipControllers.Length; i++)
            {
                // Inactive tooltips are skipped and take no anchor, so active ones fill the first
                // anchors. For example, if the second of three is inactive, the third goes to
                // anchor 1. There must be at least as many anchors as active tooltips.
                if (!_tooltipControllers[i].gameObject.activeSelf) continue;
                _tooltipControllers[i].transform.position = _anchors[count].position;
                count++;
            }
        }

        public TooltipController GetTooltip(int index)
        {
            // The index is one-based: index 1 returns the first controller, and 0 is out of range.
            return _tooltipControllers[index - 1];
        }
    }
}
