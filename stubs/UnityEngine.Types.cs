// Stand-in for the Unity engine (UnityEngine): values, assets and the device that src/ calls. Screen,
// platform and paths are set by the host; textures keep their pixels, decoded and encoded as PNG by the
// Stb packages, and the screen that ReadPixels reads stays blank because nothing is rendered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
    public struct Color {
        public float r, g, b, a;

        public Color (float r, float g, float b, float a = 1) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color (1, 1, 1, 1);

        public static Color operator * (Color x, Color y) {
            return new Color (x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        }

        public override string ToString () {
            return string.Format (CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Vector2 {
        public float x, y;

        public Vector2 (float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2 (0, 0);

        public override string ToString () {
            return string.Format (CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3 (float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Lerp (Vector3 a, Vector3 b, float t) {
            t = Mathf.Clamp01 (t);
            return new Vector3 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString () {
            return string.Format (CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect (float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf {
        public static int RoundToInt (float f) {
            return (int) Math.Round (f);
        }

        public static float Clamp01 (float t) {
            return Math.Clamp (t, 0f, 1f);
        }

        public static float Lerp (float a, float b, float t) {
            return a + (b - a) * Clamp01 (t);
        }
    }

    public static class Random {
        private static System.Random random = new System.Random ();

        /// <summary>An int from min up to, not including, max.</summary>
        public static int Range (int min, int max) {
            return max > min ? random.Next (min, max) : min;
        }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range (float min, float max) {
            return min + (float) (random.Next (int.MaxValue) / (double) (int.MaxValue - 1)) * (max - min);
        }
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public enum SystemLanguage {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Screen {
        public static int width, height;
        public static float dpi;
    }

    public static class Application {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath, dataPath;

        /// <summary>The language of the OS culture, Unknown where it has none of these names.</summary>
        public static SystemLanguage systemLanguage =>
            Enum.TryParse (CultureInfo.CurrentUICulture.EnglishName.Split (' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;

        /// <summary>
        /// Prints the address instead of opening it, unlike Unity, which hands it to the system
        /// browser.
        /// </summary>
        public static void OpenURL (string url) {
            Console.WriteLine ("[open url] " + url);
        }
    }

    public static class Debug {
        public static void Log (object message) {
            Console.WriteLine (message);
        }

        public static void LogException (Exception e) {
            Console.WriteLine ("[exception] " + e);
        }
    }

    /// <summary>Ints kept in PlayerPrefs.txt under Application.persistentDataPath.</summary>
    public static class PlayerPrefs {
        private static Dictionary<string, int> ints;
        private static string file;

        private static Dictionary<string, int> Ints () {
            string path = Path.Combine (Application.persistentDataPath, "PlayerPrefs.txt");
            if (path != file) {
                file = path;
                ints = File.Exists (path) ? File.ReadAllLines (path).Select (l => l.Split ('=')).ToDictionary (p => p[0], p => int.Parse (p[1])) : new Dictionary<string, int> ();
            }
            return ints;
        }

        public static int GetInt (string key, int defaultValue) {
            return Ints ().TryGetValue (key, out int v) ? v : defaultValue;
        }

        public static void SetInt (string key, int value) {
            Ints ()[key] = value;
        }

        public static void Save () {
            File.WriteAllLines (file, Ints ().Select (p => p.Key + "=" + p.Value));
        }
    }

    /// <summary>Reads the Resources folder beside the build output; the same path gives the same object.</summary>
    public static class Resources {
        private static Dictionary<string, Object> loaded = new Dictionary<string, Object> ();

        public static Object Load (string path, Type type) {
            string key = type.Name + ":" + path;
            if (!loaded.TryGetValue (key, out Object asset)) {
                loaded[key] = asset = Read (Path.Combine (AppContext.BaseDirectory, "Resources", path), type);
                if (asset) {
                    asset.name = path;
                }
            }
            return asset;
        }

        private static Object Read (string file, Type type) {
            if (type == typeof (TextAsset)) {
                string found = new[] { ".txt", ".xml" }.Select (e => file + e).FirstOrDefault (File.Exists);
                return found == null ? null : new TextAsset { text = File.ReadAllText (found) };
            }
            // Every type other than TextAsset is read from a .png and returned as a Sprite, even
            // when a Texture2D is asked for; Unity returns an object of the requested type.
            if (!File.Exists (file + ".png")) {
                return null;
            }
            Texture2D tex = new Texture2D (2, 2);
            tex.LoadImage (File.ReadAllBytes (file + ".png"));
            return new Sprite { texture = tex, rect = new Rect (0, 0, tex.width, tex.height) };
        }

        /// <summary>
        /// Does nothing here; Unity unloads the assets that nothing references any more.
        /// </summary>
        public static void UnloadUnusedAssets () { }
    }

    public class TextAsset : Object {
        public string text;
    }

    public class Sprite : Object {
        public Texture2D texture;
        public Rect rect;

        /// <summary>
        /// The pivot and pixelsPerUnit are ignored here, while Unity stores them on the sprite.
        /// </summary>
        public static Sprite Create (Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public enum TextureFormat { RGBA32, RGB24 }

    /// <summary>Pixels are kept bottom row first, as in Unity.</summary>
    public class Texture2D : Object {
        private Color[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D (int width, int height) : this (width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored: every texture here holds float colours,
        /// where Unity allocates storage in the given format.
        /// </summary>
        public Texture2D (int width, int height, TextureFormat format, bool mipChain) {
            Resize (width, height);
        }

        public bool Resize (int width, int height) {
            this.width = width;
            this.height = height;
            // Resizing here discards the old pixels and leaves all of them transparent black;
            // Unity leaves the content undefined.
            pixels = new Color[width * height];
            return true;
        }

        public Color[] GetPixels () {
            return (Color[]) pixels.Clone ();
        }

        public void SetPixels (Color[] colors) {
            colors.CopyTo (pixels, 0);
        }

        /// <summary>
        /// Does nothing, since reads come straight from the pixel array; Unity needs Apply to
        /// upload changes to the GPU.
        /// </summary>
        public void Apply () { }

        /// <summary>
        /// Leaves the texture unchanged; Unity copies that rectangle of the screen into it at
        /// destX, destY.
        /// </summary>
        public void ReadPixels (Rect source, int destX, int destY) { }

        public bool LoadImage (byte[] data) {
            ImageResult image = ImageResult.FromMemory (data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Resize (image.Width, image.Height);
            for (int i = 0; i < pixels.Length; i++) {
                int at = ((height - 1 - i / width) * width + i % width) * 4;
                pixels[i] = new Color (image.Data[at] / 255f, image.Data[at + 1] / 255f, image.Data[at + 2] / 255f, image.Data[at + 3] / 255f);
            }
            return true;
        }

        public byte[] EncodeToPNG () {
            byte[] data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++) {
                Color c = pixels[(height - 1 - i / width) * width + i % width];
                new[] { c.r, c.g, c.b, c.a }.Select (v => (byte) Math.Round (Mathf.Clamp01 (v) * 255)).ToArray ().CopyTo (data, i * 4);
            }
            using (MemoryStream png = new MemoryStream ()) {
                new ImageWriter ().WritePng (data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
                return png.ToArray ();
            }
        }
    }

    public class Canvas : Behaviour {
        public float referencePixelsPerUnit = 100;
        public float scaleFactor = 1;
    }

    public class Camera : Behaviour {
        public static Camera main;
    }

    public class TextMesh : Component {
        public string text;
    }
}
