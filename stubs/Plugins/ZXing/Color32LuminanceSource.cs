// Stand-in for ZXing.Net's Color32LuminanceSource (in its Unity build only, not in the NuGet package): the luminance of Unity's Color32 pixels, whose rows run bottom-up, as ZXing's top-down rows.
using UnityEngine;

namespace ZXing
{
    public class Color32LuminanceSource : BaseLuminanceSource
    {
        public Color32LuminanceSource(Color32[] color32s, int width, int height)
            : base(width, height)
        {
            for (int y = 0; y < height; y++)
            {
                int sourceRow = y * width;
                int targetRow = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = color32s[sourceRow + x];
                    luminances[targetRow + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
                }
            }
        }

        protected Color32LuminanceSource(byte[] luminances, int width, int height)
            : base(luminances, width, height)
        {
        }

        protected override LuminanceSource CreateLuminanceSource(byte[] newLuminances, int width, int height)
        {
            return new Color32LuminanceSource(newLuminances, width, height);
        }
    }
}
