// Stands in for ZXing's engine build (zxing.unity): the non-generic BarcodeWriter, over ZXing.Net, whose Write gives
// the engine's Color32 pixels, row-major from the matrix's first row, black on white.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() => Renderer = new Color32Renderer();

        sealed class Color32Renderer : IBarcodeRenderer<Color32[]>
        {
            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                var pixels = new Color32[matrix.Width * matrix.Height];
                for (int y = 0, i = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++, i++)
                    pixels[i] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
                return pixels;
            }
        }
    }
}
