/*
 * Sets a TrailRenderer's head to the given color and its tail to transparent, so the trail fades
 * out along its length.
 */
using UnityEngine;

namespace RocketGame.Bg
{
    public class Trail : MonoBehaviour
    {
        [SerializeField] private TrailRenderer _trailRenderer;

        public void SetColor(Color color)
        {
            _trailRenderer.startColor = color;
            _trailRenderer.endColor = Color.clear;
        }
    }
}
