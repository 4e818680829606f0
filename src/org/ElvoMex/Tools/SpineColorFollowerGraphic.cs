/*
 * Each frame copies the color of a named slot of a Spine SkeletonGraphic onto this object's
 * Graphic, or only the slot's alpha when onlyAlpha is set.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using org.ElvoMex.Core.Utils;

namespace org.ElvoMex.Tools
{
    [RequireComponent(typeof(Graphic))]
    public class SpineColorFollowerGraphic : MonoBehaviour
    {
        [SerializeField] private SkeletonGraphic skeletonGraphic;

        [SpineSlot(dataField: "skeletonGraphic")] [SerializeField]
        private string slotName;

        [SerializeField] private bool onlyAlpha;

        private Graphic _component;
        private Slot _slot;

        private void Awake()
        {
            _component = GetComponent<Graphic>();
            // The slot is looked up only once, so later changes to slotName are not picked up.
            _slot = skeletonGraphic.Skeleton.FindSlot(slotName);
        }


        private void Update()
        {
            var color = _slot.GetColor();
            _component.color = onlyAlpha ? _component.color.SetA(color.a) : color;
        }
    }
}
