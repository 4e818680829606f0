// Stands in for TextMeshPro's text components. Nothing is drawn: every text that is set is logged.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        string shown;
        Material fontMaterial_;

        /// <summary>Raised for every text that is set, with the component and the text.</summary>
        public static event Action<TMP_Text, string> TextSet;

        /// <summary>Setting logs "[text] object/path = text" when the text changes, and raises TextSet.</summary>
        public virtual string text
        {
            get => shown;
            set
            {
                if (shown != value) Console.WriteLine($"[text] {EngineLoop.Path(this)} = {value}");
                shown = value;
                TextSet?.Invoke(this, value);
            }
        }

        public virtual Material fontMaterial { get => fontMaterial_ ??= new Material(); set => fontMaterial_ = value; }
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
