/*
 * Renders a history entry with TextMeshPro. Text and font material go to tValue, and each stage
 * indexes datas to set the background sprite, the font material and an optional extra object.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RocketGame.UI
{
    public class HistoryItemTmp : AHistoryItem
    {
        [SerializeField] private TMP_Text tValue;

        [SerializeField] private List<RocketHistoryData> datas;

        protected override void SetText(string text)
        {
            tValue.text = text;
        }

        protected override void SetTextMaterial(Material mat)
        {
            tValue.fontMaterial = mat;
        }

        protected override void ApplyStage(int stage)
        {
            // All extra objects are switched off first so only the chosen stage's object stays on.
            // datas needs at least four entries, since stage 3 is indexed directly.
            datas.ForEach(d => d.SetActiveObject(false));
            var rocket = datas[stage];
            iBg.sprite = rocket.sprite;
            SetTextMaterial(rocket.fontMaterial);
            rocket.SetActiveObject(true);
        }

        [Serializable]
        class RocketHistoryData
        {
            public Sprite sprite;
            public Material fontMaterial;
            public GameObject addObject;
            public void SetActiveObject(bool isActive)
            {
                if (addObject != null)
                {
                    addObject.SetActive(isActive);
                }
                
            }
        }
    }
}
