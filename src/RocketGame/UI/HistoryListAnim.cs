/*
 * Shows the model's "History" list as a strip of cloned proto items sized to fit targetCount
 * across rtMask. OnHistoryChanged grows the pool and resizes the items and rtAnim. It then either
 * sets the values at once or, when a full list changes, runs Anim to slide rtAnim by one item
 * width, hiding the first item and then enabling it again. _last keeps the previous list to choose
 * between the two paths.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Tools;
using UnityEngine;

namespace RocketGame.UI
{
    public class HistoryListAnim : Binder
    {
        public AHistoryItem proto;
        public RectTransform rtAnim;
        public RectTransform rtMask;

        private float _offset;

        public float spacing = 1f;
        public float paddingSide = 4f;
        public float timeAnim = 0.5f;
        public int targetCount = 10;

        [Range(0, 1)] public float timeEnableNewElement = 0.75f;

        protected readonly List<AHistoryItem> items = new List<AHistoryItem>();

        private List<long> _last = new List<long>();

        public HistoryListAnim()
        {
            AddAwake(Init);
        }

        public void Init()
        {
            proto.gameObject.SetActive(false);

            if (!rtAnim) rtAnim = GetComponent<RectTransform>();
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();

            AutoBind("OnHistoryChanged", OnHistoryChanged);
        }

        public virtual void OnHistoryChanged()
        {
            var history = Model.GetList("History", new List<long>());

            var list = history.Count > targetCount ? new List<long>(history.Take(targetCount)) : history;
            // A full list gets one spare item beyond targetCount, so 11 items for a targetCount of
            // 10. Items are never removed from the pool.
            while (items.Count < (list.Count == targetCount ? targetCount + 1 : list.Count))
            {
                var historyItemTmp = Instantiate(proto, transform, false);

                historyItemTmp.gameObject.SetActive(true);

                items.Add(historyItemTmp);
            }

            // Worked example: mask width 500, spacing 1, padding 4 and targetCount 10 give (500 -
            // (9 + 8)) / 10 = 48.3.
            var itemSize = (rtMask.rect.width - (spacing * (targetCount - 1) + paddingSide * 2)) / targetCount;

            items.ForEach(i => { i.RectTransformItem.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, itemSize); });

            rtAnim.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rtMask.rect.width + itemSize);

            // The rest position is -_offset, half an item to the right. Anim starts at _offset and
            // lerps to -_offset, which is a shift of one item width.
            _offset = -itemSize / 2;


            // The strip animates only when both the old and the new list are full and differ. The
            // first fill, or a shorter list, is set instantly.
            if (_last.Count == targetCount && list.Count == targetCount && !_last.SequenceEqual(list))
            {
                Anim(list);
            }
            else
            {
                rtAnim.localPosition = new Vector2(-_offset, rtAnim.localPosition.y);
                SetValues(list);
            }

            _last = list;
        }


        public void Anim(List<long> values)
        {
            Path = CPath.Create();

            // The slide lasts timeAnim, split at timeEnableNewElement. With 0.5 and 0.75, the
            // first 0.375 s covers f from 0 to 0.75, then the first item is enabled, and the last
            // 0.125 s covers the rest.
            Path.Action(() =>
                {
                    rtAnim.localPosition = new Vector2(_offset, rtAnim.localPosition.y);
                    SetValues(values);
                    items.First().Disable();
                })
                .EasingLinear(timeAnim * timeEnableNewElement, 0, timeEnableNewElement, f =>
                {
                    rtAnim.localPosition = new Vector2(Mathf.Lerp(_offset, -_offset, f), rtAnim.localPosition.y);
                })
                .Action(() => { items.First().Enable(); })
                .EasingLinear(
                    timeAnim * (1 - timeEnableNewElement),
                    timeEnableNewElement,
                    1,
                    f => { rtAnim.localPosition = new Vector2(Mathf.Lerp(_offset, -_offset, f), rtAnim.localPosition.y); }
                );
        }

        protected virtual void SetValues(List<long> values)
        {
            for (var index = 0; index < items.Count; index++)
            {
                // Items left from a longer list are hidden; a full list keeps its spare item.
                items[index].gameObject.SetActive(index < values.Count || values.Count == targetCount);
                if (index < values.Count) items[index].SetValue(values[index]);
            }
        }
    }
}
