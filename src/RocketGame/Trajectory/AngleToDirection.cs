/*
 * Update stores and logs the RectTransform's world position every frame. LateU1pdate turns
 * transform.up toward the normalized vector from the current position back to the stored one, by
 * at most Time.deltaTime per call, and logs a value derived from Mathf.Atan2 of that vector.
 */
using UnityEngine;

namespace RocketGame.Trajectory {

    public class AngleToDirection : MonoBehaviour {

        protected RectTransform rectTransform => (RectTransform) transform;
        protected Vector3 m_LastPosition;

        void Update() {
            m_LastPosition = rectTransform.position;
            Debug.Log("|||===> " + rectTransform.position);
        }
        
        void LateU1pdate() {
           
            

            transform.up = Vector3.MoveTowards(transform.up, (m_LastPosition - rectTransform.position).normalized, Time.deltaTime);
            Debug.Log("l|||===> " + rectTransform.position + " :" + Mathf.Atan2( (m_LastPosition.y - rectTransform.position.y), (m_LastPosition.x - rectTransform.position.x))  *  360 / Mathf.PI);
            
        }
    }
}
