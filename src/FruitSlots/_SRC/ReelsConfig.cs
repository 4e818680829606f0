/*
 * Asset created from the editor menu that holds reel settings: a rotation time, the icon sprites
 * and a deceleration curve.
 */
using UnityEngine;

namespace FruitSlots._SRC
{
    [CreateAssetMenu(menuName = "EvleNor/FieldConfig", fileName = "FieldConfig")]
    public class ReelsConfig : ScriptableObject
    {
        [SerializeField] public float rotationTime;
        [SerializeField] public Sprite[] iconSprites;
        [SerializeField] public AnimationCurve deceleration;
    }
}
