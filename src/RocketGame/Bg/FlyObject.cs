using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.Bg
{
    /// <summary>
    /// A background object the spawner sends across its rect: it moves along its direction at its
    /// maximum speed times the rate, turns at its rotate speed, and goes back to the pool once it is
    /// farther from the rect's centre than the given distance, or when the spawner restarts.
    /// </summary>
    public class FlyObject : MonoBehaviour
    {
        [SerializeField] private Graphic _graphic;

        private RectTransform _parent;
        private FlyObjectsSpawner _spawner;
        private float _maxDistance;
        private float _maxSpeed;
        private float _rateSpeed;
        private float _rotateSpeed;
        private Vector2 _direction;

        public bool IsActiveObject { get; set; }

        public virtual void SetColor(Color color) => _graphic.color = color;

        public void Init(RectTransform parent, float maxDistance, FlyObjectsSpawner spawner)
        {
            _parent = parent;
            _maxDistance = maxDistance;
            _spawner = spawner;
            spawner.OnRestart += () =>
            {
                if (IsActiveObject) spawner.ReturnObjectToPool(this);
            };
        }

        public void SetRateSpeed(float rate) => _rateSpeed = rate;

        public void SetRotateSpeed(float rate) => _rotateSpeed = rate;

        public void SetMaxSpeed(float speed) => _maxSpeed = speed;

        public void SetDirection(Vector2 direction) => _direction = direction.normalized;

        public void SetStartRotate(float angle) => transform.eulerAngles = new Vector3(0, 0, angle);

        private void Update()
        {
            if (!IsActiveObject || _spawner == null) return;
            transform.localPosition += (Vector3)(_direction * (_maxSpeed * _rateSpeed * Time.deltaTime));
            transform.eulerAngles += new Vector3(0, 0, _rotateSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.position, _parent.position) > _maxDistance) _spawner.ReturnObjectToPool(this);
        }
    }
}
