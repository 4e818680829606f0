/*
 * Converts between a weighted list of colors and a Unity Gradient. BuildGradient lays the items
 * out as color keys, and SeparateGradient turns the stored gradient back into items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace org.ElvoMex.Tools
{
    public class GradientBuilder : MonoBehaviour
    {
        [SerializeField] private List<GradientColorItem> items = new List<GradientColorItem>();

        [SerializeField] private Gradient gradient;

        [SerializeField] private GradientMode gradientMode;


        public Gradient BuildGradient()
        {
            var totalWeight = items.Sum(i => i.weight);
            // Key times advance by each weight times 1 / (total - 1). Example: weights 1, 1, 1
            // give step 0.5 and times 0, 0.5, 1.
            var step = 1f / (totalWeight - 1f);
            float lastValue = 0;
            gradient = new Gradient();

            var colors = new List<GradientColorKey>();
            items.ForEach(i =>
            {
                colors.Add(new GradientColorKey(i.color, lastValue));
                lastValue += step * i.weight;
            });

            gradient.colorKeys = colors.ToArray();
            gradient.mode = gradientMode;
            return gradient;
        }

        public List<GradientColorItem> SeparateGradient()
        {
            var colorKeys = gradient.colorKeys;
            gradientMode = gradient.mode;
            // Each weight is the gap to the next key times 100, plus 1 for the last key, so
            // BuildGradient gives the same times back. Keys at 0, 0.5 and 1 give 50, 50, 1, which
            // is total 101 and step 0.01.
            items = colorKeys.Select((key, index) => new GradientColorItem()
            {
                color = key.color,
                weight = index < colorKeys.Length - 1
                    ? (colorKeys[index + 1].time - key.time) * 100
                    : (1f - key.time) * 100 + 1
            }).ToList();
            return items;
        }
    }
}
