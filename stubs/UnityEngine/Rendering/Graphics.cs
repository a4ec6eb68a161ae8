// Stands in for Unity; not the engine. No shader runs: blits and draws copy pixels between textures.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            // A null dest draws nothing here, while Unity blits to the screen.
            RenderTexture.active = dest;
            dest?.CopyFrom(source);
        }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { foreach (var command in buffer.commands.ToArray()) command(); }

        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            var target = RenderTexture.active;
            if (target == null || texture == null) return;
            var (l, r, b, t) = GL.pixel ?? (0f, target.w, 0f, target.h);
            float x0 = (screenRect.xMin - l) / (r - l) * target.w, x1 = (screenRect.xMax - l) / (r - l) * target.w;
            float y0 = (screenRect.yMin - b) / (t - b) * target.h, y1 = (screenRect.yMax - b) / (t - b) * target.h;
            var p = target.Pixels;
            for (int y = Math.Max(0, (int)Math.Ceiling(Math.Min(y0, y1) - 0.5f)); y < target.h && y + 0.5f < Math.Max(y0, y1); y++)
                for (int x = Math.Max(0, (int)Math.Ceiling(Math.Min(x0, x1) - 0.5f)); x < target.w && x + 0.5f < Math.Max(x0, x1); x++)
                {
                    var c = texture.At((x + 0.5f - x0) / (x1 - x0), 1f - (y + 0.5f - y0) / (y1 - y0));
                    var d = p[y * target.w + x];
                    p[y * target.w + x] = target.Fit(new Color(c.r * c.a + d.r * (1f - c.a), c.g * c.a + d.g * (1f - c.a), c.b * c.a + d.b * (1f - c.a), c.a + d.a * (1f - c.a)));
                }
        }
    }

    public static class GL
    {
        internal static (float l, float r, float b, float t)? pixel;
        static readonly Stack<(float, float, float, float)?> stack = new Stack<(float, float, float, float)?>();
        public static void PushMatrix() => stack.Push(pixel);
        public static void PopMatrix() { if (stack.Count > 0) pixel = stack.Pop(); }
        public static void LoadPixelMatrix() => pixel = null;
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) => pixel = (left, right, bottom, top);
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { if (clearColor) RenderTexture.active?.Fill(backgroundColor); }
        static void HostReset() { pixel = null; stack.Clear(); }
    }

    public static class ScreenCapture
    {
        // A blank image compresses to almost nothing; it is written directly, as stb's encoder takes seconds at this size.
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        /// <summary>
        /// The file is written at once, holds only black pixels and its path is printed to the
        /// console. Unity instead writes the rendered frame at the end of the frame and prints
        /// nothing.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int s = Math.Max(1, superSize);
            var path = Path.GetFullPath(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            int w = Screen.width * s, h = Screen.height * s;
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) { var row = new byte[1 + w * 3]; for (int y = 0; y < h; y++) z.Write(row); }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w); BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h); header[8] = 8; header[9] = 2;
            using (var f = File.Create(path))
            {
                f.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                Chunk(f, "IHDR", header); Chunk(f, "IDAT", idat.ToArray()); Chunk(f, "IEND", new byte[0]);
            }
            Console.WriteLine($"[ScreenCapture] {path}");
        }
        static void Chunk(Stream f, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1)); }
            var n = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(n, data.Length); f.Write(n); f.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(n, ~crc); f.Write(n);
        }
    }
}

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        internal readonly List<Action> commands = new List<Action>();
        public string name { get; set; }
        public void Blit(Texture source, RenderTexture dest) => commands.Add(() => Graphics.Blit(source, dest));
        public void Blit(Texture source, RenderTexture dest, Material mat) => commands.Add(() => Graphics.Blit(source, dest, mat));
        public void SetRenderTarget(RenderTexture rt) => commands.Add(() => RenderTexture.active = rt);
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
            => commands.Add(() => RenderTexture.active?.CopyFrom(material?.GetTexture("_MainTex")));
        public void Clear() => commands.Clear();
        public void Dispose() => commands.Clear();
    }
}
