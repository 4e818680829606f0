/*
 * Smooths a 2D position with a spring-damper model and can drive a Transform with the result. Each
 * Update integrates toward the input position and places the target there, tilted by the smoothed
 * horizontal velocity.
 */
using UnityEngine;

namespace RocketGame
{
    public class SecondOrderDynamics
    {
        public Transform target;
        float _f, _z, _r;
        public float F
        {
            get{ return _f; }
            set { if (_f != value) { _f = value; ReCompConstants(); } }
        }
        public float Z
        {
            get{ return _z; }
            set { if (_z != value) { _z = value; ReCompConstants(); } }
        }
        public float R
        {
            get{ return _r; }
            set { if (_r != value) { _r = value; ReCompConstants(); } }
        }

        Vector2 xp;
        Vector2 y, yd;
        float k1, k2, k3;

        void ReCompConstants()
        {
            // With f 1.25, z 0.5 and r 2 this gives k1 ≈ 0.127, k2 ≈ 0.0162 and k3 ≈ 0.127.
            k1 = Z / (Mathf.PI * F);
            k2 = 1 / (Mathf.PI * 2 * F * (Mathf.PI * 2 * F));
            k3 = R * Z / (Mathf.PI * 2 * F);
        }

        public SecondOrderDynamics(float f, float z, float r, Vector2 x0)
        {
            _f = f;
            _z = z;
            _r = r;
            ReCompConstants();

            xp = x0;
            y = x0;
            yd = Vector2.zero;
        }

        public void Update(float T, Vector2 x, Vector2? xd = null)
        {
            if (xd == null)
            {
                // When no velocity is given it is estimated from the previous input; xp is only
                // updated on this branch.
                xd = (x - xp) / T;
                xp = x;
            }
            // Raising k2 keeps large steps stable. At 60 fps with the constants above, T·k1 ≈
            // 0.0021 stays below k2, so k2 itself is used.
            float k2_stable = Mathf.Max(k2, T * T / 2 + T * k1 / 2, T * k1);
            y = y + T * yd;
            yd = yd + T * (x + k3 * xd.Value - y - k1 * yd) / k2_stable;

            if (target)
                target.SetPositionAndRotation(y, Quaternion.Euler(0,0, - Vector2.Dot(yd, Vector2.right)));
        }
    }

}
