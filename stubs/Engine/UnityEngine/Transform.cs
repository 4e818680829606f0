// Stands in for the engine's Transform and RectTransform: the hierarchy and its position, rotation and scale
// (nothing is laid out or drawn; a RectTransform's rect follows its size, anchors and parent).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Transform, this one is not enumerable, so children are reached only through
    /// childCount and GetChild.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new();
        /// <summary>
        /// An internal field here, where Unity has a public localRotation property.
        /// </summary>
        internal Quaternion localRotation = Quaternion.identity;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => parentT; set => SetParent(value); }
        public int childCount => children.Count;
        /// <summary>
        /// Internal here, while Unity exposes lossyScale publicly.
        /// </summary>
        internal Vector3 lossyScale => parentT is null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        public Vector3 position
        {
            get => parentT?.TransformPoint(localPosition) ?? localPosition;
            set => localPosition = parentT?.InverseTransformPoint(value) ?? value;
        }

        public Quaternion rotation
        {
            get => parentT is null ? localRotation : Quaternion.Mul(parentT.rotation, localRotation);
            set => localRotation = parentT is null ? value : Quaternion.Mul(parentT.rotation.Inverse, value);
        }

        /// <summary>Degrees in [0, 360), the engine's Z, then X, then Y order.</summary>
        public Vector3 eulerAngles { get => rotation.Euler(); set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 up
        {
            get => rotation.Rotate(new Vector3(0, 1, 0));
            set => rotation = Quaternion.FromTo(new Vector3(0, 1, 0), value);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>worldPositionStays keeps the world pose; otherwise the local values stay.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!ReferenceEquals(parent, parentT)) EngineLoop.Change(gameObject, () => Reparent(parent, worldPositionStays));
        }

        void Reparent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            var r = rotation;
            Attach(parent);
            if (!worldPositionStays) return;
            position = p;
            rotation = r;
            localScale = Vector3.Div(s, parent?.lossyScale ?? Vector3.one);
        }

        internal void Attach(Transform parent)
        {
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            // A root object keeps its place and nothing happens, while Unity moves it to the front
            // of the scene's root objects.
            if (parentT is null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(0, this);
        }

        public Transform GetChild(int index) => children[index];

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation.Rotate(Vector3.Scale(localScale, p));
            return parentT?.TransformPoint(v) ?? v;
        }

        internal Vector3 InverseTransformPoint(Vector3 p) =>
            Vector3.Div(localRotation.Inverse.Rotate((parentT?.InverseTransformPoint(p) ?? p) - localPosition), localScale);

        /// <summary>This transform and all below it, depth first.</summary>
        internal IEnumerable<Transform> Tree()
        {
            yield return this;
            foreach (var c in children.ToArray())
            foreach (var t in c.Tree())
                yield return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// An internal field here; in Unity pivot is a public property.
        /// </summary>
        internal Vector2 pivot = new(0.5f, 0.5f);

        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100, 100);
        Rect ParentRect => (parentT as RectTransform)?.rect ?? default;

        public Rect rect
        {
            get
            {
                var s = sizeDelta + Vector2.Scale(ParentRect.size, anchorMax - anchorMin);
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        /// <summary>The pivot's offset from the anchor point in the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - Anchor;
            set => localPosition = new Vector3(value.x + Anchor.x, value.y + Anchor.y, localPosition.z);
        }

        Vector2 Anchor
        {
            get
            {
                var p = ParentRect;
                return new Vector2(p.x + p.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
                    p.y + p.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = sizeDelta, p = ParentRect.size, d = anchorMax - anchorMin;
            if (axis == Axis.Horizontal) s.x = size - p.x * d.x;
            else s.y = size - p.y * d.y;
            sizeDelta = s;
        }
    }
}
