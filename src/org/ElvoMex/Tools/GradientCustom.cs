/*
 * Spreads weighted colors over 0..1 and returns the color at a rate, blended linearly between
 * neighbouring items. Init computes the positions and runs automatically only on the first
 * Evaluate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace org.ElvoMex.Tools
{
    [Serializable]
    public class GradientColorItem
    {
        public float Position { get; set; }

        public Color color = Color.white;
        [Range(1, 1000)] public float weight = 1;
    }
    
    [Serializable]
    public class GradientCustom
    {
        [SerializeField] private List<GradientColorItem> colors;
        private bool _inited = false;
        private float _weightSum;

        public void Init()
        {
            _weightSum = colors.Sum(c => c.weight);
            float cumulativeWeight = 0;
            foreach (var gradientColorItem in colors)
            {
                cumulativeWeight += gradientColorItem.weight;
                // Position is the running weight, including this item, over the total, so the last
                // item sits at 1. Example: weights 1, 1, 2 give 0.25, 0.5, 1.
                gradientColorItem.Position = cumulativeWeight / _weightSum;
            }

            _inited = true;
        }


        public Color Evaluate(float rate)
        {
            // Positions are cached here, so call Init again after changing colors or weights.
            if (!_inited)
            {
                Init();
            }

            rate = Mathf.Clamp01(rate);
            if (colors.Count == 1 || rate <= colors[0].Position)
                return colors[0].color;

            if (rate >= colors[colors.Count - 1].Position)
                return colors[colors.Count - 1].color;

            GradientColorItem startColor = null;
            GradientColorItem endColor = null;

            for (int i = 0; i < colors.Count - 1; i++)
            {
                if (rate <= colors[i + 1].Position)
                {
                    startColor = colors[i];
                    endColor = colors[i + 1];
                    break;
                }
            }

            if (startColor == null || endColor == null)
                return colors[colors.Count - 1].color;

            var d = endColor.Position - startColor.Position;
            if (d <= 0)
                return startColor.color;

            // With the positions above, a rate of 0.2 returns the first color. A rate of 0.75 lies
            // between 0.5 and 1, so items two and three are blended at (0.75 - 0.5) / 0.5 = 0.5.
            return Color.Lerp(startColor.color, endColor.color, (rate - startColor.Position) / d);
        }
    }
}
