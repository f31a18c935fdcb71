// Stand-in for the TextureScale community script: resizes a texture in place by bilinear filtering.
using UnityEngine;

public static class TextureScale {
    public static void Bilinear (Texture2D tex, int newWidth, int newHeight) {
        Color[] source = tex.GetPixels ();
        int width = tex.width, height = tex.height;
        Color[] result = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++) {
            float fy = newHeight > 1 ? y * (height - 1f) / (newHeight - 1) : 0;
            int y0 = (int) fy, y1 = y0 + 1 < height ? y0 + 1 : y0;
            for (int x = 0; x < newWidth; x++) {
                float fx = newWidth > 1 ? x * (width - 1f) / (newWidth - 1) : 0;
                int x0 = (int) fx, x1 = x0 + 1 < width ? x0 + 1 : x0;
                result[y * newWidth + x] = Mix (Mix (source[y0 * width + x0], source[y0 * width + x1], fx - x0),
                    Mix (source[y1 * width + x0], source[y1 * width + x1], fx - x0), fy - y0);
            }
        }
        // No Apply follows here, unlike the script, which applies after SetPixels.
        tex.Resize (newWidth, newHeight);
        tex.SetPixels (result);
    }

    private static Color Mix (Color a, Color b, float t) {
        return new Color (a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
