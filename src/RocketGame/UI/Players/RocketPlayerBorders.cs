/*
 * Sets one seat's side glows and border strips from its position among all seats, thinning borders
 * as the seat count grows.
 */
using System;
using UnityEngine;
using org.ElvoMex.Core.Utils;

namespace RocketGame.UI.Players
{
    [Serializable]
    public class RocketPlayerBorders
    {
        [SerializeField] private GameObject _glowLeft;
        [SerializeField] private GameObject _glowRight;

        [SerializeField] private RectTransform _borderLeft;
        [SerializeField] private RectTransform _borderRight;
        
        [SerializeField] private float _borderNormalSize = 12.2f;

        public void SetBorderSettings(int playersAll, int indexThis)
        {
            bool isFirst = indexThis == 0;
            bool isLast = indexThis == playersAll - 1;

            bool isBig = playersAll >= 5;

            // Borders thin past five seats: with 10 seats, 12.2 × 5/10 = 6.1; with five or fewer
            // they stay 12.2.
            float borderSize = _borderNormalSize * (5f / Mathf.Max(5f, playersAll));
            
            // Glows show only on the outer edges of tables under five seats; at five or more the
            // outer borders hide instead, and inner ones stay.
            _glowLeft.SetActive(isFirst && !isBig);
            _glowRight.SetActive(isLast && !isBig);

            _borderLeft.gameObject.SetActive(!isBig || !isFirst);
            _borderRight.gameObject.SetActive(!isBig || !isLast);

            _borderLeft.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, borderSize);
            _borderRight.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, borderSize);
        }
    }
}
