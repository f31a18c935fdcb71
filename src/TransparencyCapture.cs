using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

/// <summary>
/// Exports the avatar as a PNG with a transparent background: the images of the given layers, in their
/// order, tinted by their colour and blended over each other at their anchored positions, one layer a
/// frame while the exporter overlay shows the progress.
/// </summary>
public static class TransparencyCapture {
    public static IEnumerator Screenshot(Layers layers, Canvas canvas, Camera camera, List<Layer> parts, bool share) {
        List<Image> images = new List<Image>();
        foreach (Layer part in parts) {
            images.AddRange(part.GetImages());
        }
        // The picture is the bounding box of the centre point and all images, so none is cut off.
        int left = 0, bottom = 0, right = 1, top = 1;
        foreach (Image image in images) {
            int[] box = Box(image);
            left = Math.Min(left, box[0]);
            bottom = Math.Min(bottom, box[1]);
            right = Math.Max(right, box[0] + box[2]);
            top = Math.Max(top, box[1] + box[3]);
        }
        Texture2D tex = new Texture2D(right - left, top - bottom);
        Color[] pixels = tex.GetPixels();

        for (int i = 0; i < parts.Count; i++) {
            layers.UpdateProgress((float) i / parts.Count);
            foreach (Image image in parts[i].GetImages()) {
                Draw(pixels, tex.width, image, left, bottom);
            }
            yield return null;
        }
        tex.SetPixels(pixels);

        string path;
        int n = 0;
        do {
            path = Path.Combine(Application.persistentDataPath, "avatar_" + n++ + ".png");
        } while (File.Exists(path));
        SaveTexture(path, tex);
        Debug.Log("Avatar exported to " + path);
        layers.UpdateProgress(1);

        if (share) {
            NPBinding.Sharing.ShareImageAtPath(string.Empty, path);
        }
    }

    public static IEnumerator Share(Layers layers, Canvas canvas, Camera camera, List<Layer> parts) {
        return Screenshot(layers, canvas, camera, parts, true);
    }

    public static void SaveTexture(string path, Texture2D texture) {
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }

    /// <summary>
    /// x, y of the lower left corner, width and height of the image, centred on its anchored position.
    /// </summary>
    private static int[] Box(Image image) {
        Vector2 size = image.rectTransform.sizeDelta;
        Vector2 at = image.rectTransform.anchoredPosition;
        return new int[] { (int) Math.Floor(at.x - size.x / 2), (int) Math.Floor(at.y - size.y / 2), (int) size.x, (int) size.y };
    }

    /// <summary>
    /// Blends the image's sprite, scaled to the image's size and tinted by its colour, over the pixels.
    /// </summary>
    private static void Draw(Color[] pixels, int width, Image image, int left, int bottom) {
        Texture2D source = image.sprite.texture;
        Color[] texels = source.GetPixels();
        int[] box = Box(image);
        for (int y = 0; y < box[3]; y++) {
            for (int x = 0; x < box[2]; x++) {
                Color c = texels[y * source.height / box[3] * source.width + x * source.width / box[2]] * image.color;
                int at = (box[1] - bottom + y) * width + box[0] - left + x;
                Color d = pixels[at];
                float a = c.a + d.a * (1 - c.a);
                if (a > 0) {
                    pixels[at] = new Color((c.r * c.a + d.r * d.a * (1 - c.a)) / a, (c.g * c.a + d.g * d.a * (1 - c.a)) / a, (c.b * c.a + d.b * d.a * (1 - c.a)) / a, a);
                }
            }
        }
    }
}
