/*
 * Scrolls the Image material's texture sideways every frame by speed times frame time. At a speed
 * of 0.1 it moves one full texture width in 10 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI
{
    public class MovingTexture : MonoBehaviour   
    {
        [SerializeField] private float _movingSpeedTexture = 0.1f;

        private Material _material;
        private Vector2 _offset;

        #region UnityEvents 

        void Awake()
        {
            _material = GetComponent<Image>().material;
        }

        void Update()
        {
            _offset.x += _movingSpeedTexture * Time.deltaTime;
            _material.mainTextureOffset = _offset;
        }
        #endregion
    }
}
