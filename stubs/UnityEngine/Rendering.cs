// Stand-in for UnityEngine's Camera, Material, Shader, Texture, Texture2D and Sprite (Unity can't be
// had here). Textures hold real RGBA pixels; PNG goes through SixLabors.ImageSharp.
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 9f / 16f;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static Shader() { EngineHost.OnReset += found.Clear; }

        /// <summary>
        /// Any name yields a shader here, made on first use and kept until an EngineHost reset,
        /// unlike Unity, whose Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader))
            {
                found[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) : this(source.shader) { foreach (var pair in source.floats) floats[pair.Key] = pair.Value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels; // RGBA, 4 bytes a pixel, blank (transparent) until an image is loaded

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// Format and mipChain are ignored, so the pixels stay RGBA with no mipmaps whatever is
        /// asked, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { width = w; height = h; pixels = new byte[w * h * 4]; }

        public byte[] EncodeToPNG()
        {
            using (var image = Image.LoadPixelData<Rgba32>(pixels, width, height))
            using (var stream = new MemoryStream())
            {
                image.SaveAsPng(stream);
                return stream.ToArray();
            }
        }

        // Replaces size and pixels with the decoded image; false (texture unchanged) if it is no image.
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var image = Image.Load<Rgba32>(data))
                {
                    Resize(image.Width, image.Height);
                    image.CopyPixelDataTo(pixels);
                }
                return true;
            }
            catch (ImageFormatException)
            {
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect };
    }
}
