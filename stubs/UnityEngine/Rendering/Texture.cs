// Stands in for Unity; not the engine. Textures hold their pixels as Color arrays, row 0 at the bottom.
using System;
using System.IO;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32, R8, RGBAHalf, RGBAFloat }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default, R8, ARGBFloat, RFloat }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        internal int w, h;
        Color[] px;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;

        internal Color[] Pixels
        {
            get
            {
                if (px == null || px.Length != w * h) { px = new Color[w * h]; Array.Fill(px, Fit(default)); }
                return px;
            }
        }
        internal void Drop() => px = null;
        internal virtual Color Fit(Color c) => c;
        internal static Color Fit(Color c, bool bytes, int channels)
        {
            if (bytes) c = new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
            return channels == 1 ? new Color(c.r, 0f, 0f, 1f) : channels == 3 ? new Color(c.r, c.g, c.b, 1f) : c;
        }
        static float Q(float v) => Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;

        internal Color At(float u, float v)
        {
            int x = Mathf.Clamp((int)(u * w), 0, w - 1), y = Mathf.Clamp((int)(v * h), 0, h - 1);
            return Pixels[y * w + x];
        }
        internal void CopyFrom(Texture source)
        {
            if (source == null || source == this || w * h == 0) return;
            var to = Pixels;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) to[y * w + x] = Fit(source.At((x + 0.5f) / w, (y + 0.5f) / h));
        }
        internal void Fill(Color c) => Array.Fill(Pixels, Fit(c));
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipChain argument is ignored, and the texture never has more than one level, whereas
        /// Unity builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; format = textureFormat; }

        internal override Color Fit(Color c) => Fit(c, format != TextureFormat.RGBAHalf && format != TextureFormat.RGBAFloat, format == TextureFormat.R8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4);
        int Wrap(int i, int n) => wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(i, 0, n - 1) : ((i % n) + n) % n;

        public Color GetPixel(int x, int y) => Pixels[Wrap(y, h) * w + Wrap(x, w)];
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = Fit(color); }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != w * h) throw new ArgumentException("Array size must match the texture's pixel count.");
            var p = Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = Fit(colors[i]);
        }
        /// <summary>
        /// Does nothing, since pixel writes already land in Pixels. Unity uploads the changes to
        /// the GPU here.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var from = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = sx + x, fy = sy + y;
                    // With no active RenderTexture this stub writes black, whereas Unity reads
                    // from the screen's back buffer.
                    var c = from == null ? Color.black : fx >= 0 && fy >= 0 && fx < from.w && fy < from.h ? from.Pixels[fy * from.w + fx] : Color.clear;
                    SetPixel(destX + x, destY + y, c);
                }
        }

        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            w = img.Width; h = img.Height;
            format = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            Drop();
            var p = Pixels;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    p[y * w + x] = Fit(new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f));
                }
            return true;
        }

        byte[] Bytes(int channels)
        {
            var b = new byte[w * h * channels];
            var p = Pixels;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = p[(h - 1 - y) * w + x];
                    int i = (y * w + x) * channels;
                    b[i] = B(c.r); b[i + 1] = B(c.g); b[i + 2] = B(c.b);
                    if (channels == 4) b[i + 3] = B(c.a);
                }
            return b;
        }
        static byte B(float v) => (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
        int Channels => format == TextureFormat.RGB24 || format == TextureFormat.R8 ? 3 : 4;
        static StbImageWriteSharp.ColorComponents Comp(int channels) => channels == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;

        public byte[] EncodeToPNG() { var s = new MemoryStream(); new ImageWriter().WritePng(Bytes(Channels), w, h, Comp(Channels), s); return s.ToArray(); }
        public byte[] EncodeToTGA() { var s = new MemoryStream(); new ImageWriter().WriteTga(Bytes(Channels), w, h, Comp(Channels), s); return s.ToArray(); }
        public byte[] EncodeToJPG(int quality = 75) { var s = new MemoryStream(); new ImageWriter().WriteJpg(Bytes(3), w, h, Comp(3), s, quality); return s.ToArray(); }

        public byte[] EncodeToEXR()
        {
            var s = new MemoryStream();
            var o = new BinaryWriter(s);
            void Attr(string name, string type, int size) { o.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0")); o.Write(size); }
            o.Write(20000630); o.Write(2);
            Attr("channels", "chlist", 4 * 18 + 1);
            foreach (char c in "ABGR") { o.Write((byte)c); o.Write((byte)0); o.Write(1); o.Write(0); o.Write(1); o.Write(1); }
            o.Write((byte)0);
            Attr("compression", "compression", 1); o.Write((byte)0);
            Attr("dataWindow", "box2i", 16); o.Write(0); o.Write(0); o.Write(w - 1); o.Write(h - 1);
            Attr("displayWindow", "box2i", 16); o.Write(0); o.Write(0); o.Write(w - 1); o.Write(h - 1);
            Attr("lineOrder", "lineOrder", 1); o.Write((byte)0);
            Attr("pixelAspectRatio", "float", 4); o.Write(1f);
            Attr("screenWindowCenter", "v2f", 8); o.Write(0f); o.Write(0f);
            Attr("screenWindowWidth", "float", 4); o.Write(1f);
            o.Write((byte)0);
            long start = s.Position + 8L * h, chunk = 8 + w * 4 * 2;
            for (int y = 0; y < h; y++) o.Write((ulong)(start + y * chunk));
            var p = Pixels;
            for (int y = 0; y < h; y++)
            {
                o.Write(y); o.Write(w * 4 * 2);
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++) o.Write((Half)p[row + x].a);
                for (int x = 0; x < w; x++) o.Write((Half)p[row + x].b);
                for (int x = 0; x < w; x++) o.Write((Half)p[row + x].g);
                for (int x = 0; x < w; x++) o.Write((Half)p[row + x].r);
            }
            return s.ToArray();
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, depthBufferBits;
        public RenderTextureFormat colorFormat;
        public bool useMipMap;
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat = RenderTextureFormat.Default, int depthBufferBits = 0)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; useMipMap = false;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }
        public bool useMipMap { get; set; }
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(w, h, format, depth) { useMipMap = useMipMap };

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) { w = width; h = height; this.depth = depth; this.format = format; }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { useMipMap = desc.useMipMap; }

        internal override Color Fit(Color c) => Fit(c, format == RenderTextureFormat.ARGB32 || format == RenderTextureFormat.Default || format == RenderTextureFormat.R8, format == RenderTextureFormat.R8 || format == RenderTextureFormat.RFloat ? 1 : 4);
        /// <summary>
        /// Nothing is allocated, since pixels are made lazily on first access, and it always
        /// reports success.
        /// </summary>
        public bool Create() => true;
        public void Release() => Drop();
        static void HostReset() => active = null;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
}
