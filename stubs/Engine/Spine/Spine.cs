// Stands in for the Spine runtime and spine-unity: a skeleton with no data answers every slot with a blank white
// slot; nothing is drawn or animated.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Skeleton
    {
        readonly Dictionary<string, Slot> slots = new();

        public Slot FindSlot(string slotName) =>
            slotName == null ? null : slots.TryGetValue(slotName, out var s) ? s : slots[slotName] = new Slot();
    }

    public class Slot
    {
        internal Color color = Color.white;
    }
}

namespace Spine.Unity
{
    public static class SkeletonExtensions
    {
        public static Color GetColor(this Slot s) => s.color;
    }

    public class SkeletonGraphic : Graphic
    {
        [field: NonSerialized] public Skeleton Skeleton { get; } = new();
    }

    public class SpineSlot : Attribute
    {
        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true,
            bool fallbackToTextField = false)
        {
        }
    }
}
