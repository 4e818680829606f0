/*
 * Helpers for showing QR codes in the UI. One renders text into a QR texture with ZXing; the other
 * resizes a RawImage to fit its parent while keeping the texture's aspect ratio.
 */
using org.ElvoMex.Core;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

namespace SolreTec.Common.Tools
{
    public class QrCodeUtils
    {
        public static Texture2D GenerateQRCode(string textForEncoding, int width, int height)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Width = width,
                    Height = height,
                    Margin = 0,
                }
            };
            writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
            // A margin of 0 drops the quiet zone around the code, and the UTF-8 hint lets
            // non-ASCII text be encoded.
            var color32 = writer.Write(textForEncoding);

            var texture2D = new Texture2D(width, height);
            texture2D.SetPixels32(color32);
            // Apply uploads the pixels to the GPU; without it the texture keeps showing its
            // initial contents.
            texture2D.Apply();
            return texture2D;
        }


        public static Vector2 FitWithParent(RawImage image, float padding = 0)
        {
            // Without a texture both sizes stay 0, so the image is shrunk to nothing.
            float w = 0, h = 0;
            var parent = image.transform.parent as RectTransform;
            var imageTransform = image.GetComponent<RectTransform>();

            // check if there is something to do
            if (image.texture != null)
            {
                // Without a RectTransform parent the size is returned unchanged.
                if (!parent)
                {
                    return imageTransform.sizeDelta;
                }

                // Padding is the fraction of the parent to leave empty, e.g. 0.1 keeps 90% of each
                // side.
                padding = 1 - padding;
                float ratio = (float) image.texture.width / image.texture.height;
                var rect = new Rect(0, 0, parent.rect.width, parent.rect.height);
                // A rounded z angle of 90 or 270 swaps the available width and height.
                if (Mathf.RoundToInt(imageTransform.eulerAngles.z) % 180 == 90)
                {
                    //Invert the bounds if the image is rotated
                    rect.size = new Vector2(rect.height, rect.width);
                }

                //Size by height first
                h = rect.height * padding;
                w = h * ratio;
                // For example, with a 400 by 300 parent, a 200 by 100 texture and no padding,
                // sizing by height gives 600 by 300. That is too wide, so the width-based fallback
                // gives 400 by 200.
                if (w > rect.width * padding)
                { //If it doesn't fit, fallback to width;
                    w = rect.width * padding;
                    h = w / ratio;
                }
            }


            imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
            imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
            return imageTransform.sizeDelta;
        }
    }
}
