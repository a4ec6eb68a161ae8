/*
 * Exercises the paint tools. The centre is a Paintable on a wall renderer whose material carries
 * an 8×8 pattern texture, with maps per texture property for painting, stamping, clearing and
 * exporting. Brush, mesh, texture and cursor helpers are tested alongside it. Each test gets its
 * own temporary directory for exported files, and Dispose deletes it with all its contents. Pixels
 * reads a map's painted render texture back into a Texture2D, so the assertions compare plain
 * colour arrays.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZendeVik.NightPainter;
using ZendeVik.Utilities;

namespace ZendeVik.Tests
{
    public class PainterTests : Play, System.IDisposable
    {
        /// <summary>
        /// xUnit builds the class per test, so each test writes into a fresh directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("paint").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Red grows with x and green with y in steps of 30/255, while blue stays 1. Every pixel of
        /// the pattern therefore differs, and a misplaced write shows up.
        /// </summary>
        static Texture2D Pattern(int size = 8)
        {
            var t = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++) t.SetPixel(x, y, new Color(x * 30 / 255f, y * 30 / 255f, 1f));
            return t;
        }

        static Color[] Pixels(PaintableTexture map) => map.PaintedTexture.ToTexture2D().GetPixels();

        /// <summary>
        /// The renderer, material and maps are set up inside the load callback, so the Paintable
        /// starts with them in place.
        /// </summary>
        static Paintable Build(params PaintableTextureGroup[] maps)
        {
            Paintable p = null;
            Host.Load(() =>
            {
                var r = Make<MeshRenderer>("Wall");
                r.sharedMaterial = new Material(Shader.Find("Lit"));
                r.sharedMaterial.SetTexture("_MainTex", Pattern());
                r.sharedMaterial.SetTexture("_Mask", null);
                p = r.gameObject.AddComponent<Paintable>();
                p.defaultMaps = maps;
            });
            return p;
        }

        /// <summary>
        /// Resolution 8 matches the pattern's size, so pixels compare one to one. The clear colour
        /// defaults to transparent black unless one is given.
        /// </summary>
        static PaintableTextureGroup Map(string id, Color clear = default) => new PaintableTextureGroup(id, new PaintableOptions { resolution = 8, clearColour = clear });

        [Fact]
        public void PaintableTakesTheMaterialTexturePaintsAndExportsIt()
        {
            var p = Build(Map("_MainTex"));
            p.Paint(new Vector3(0.5f, 0.5f), Brush.Default);
            p.Export(Path.Combine(dir, "skin.png"));
            var read = new Texture2D(1, 1);
            Assert.True(read.LoadImage(File.ReadAllBytes(Path.Combine(dir, "skin.png"))));
            Assert.Equal(Pattern().GetPixels(), read.GetPixels());
            // The material's _MainTex now points at the map's painted render texture rather than
            // the original pattern.
            Assert.Same(p.maps[0].PaintedTexture, p.renderer.sharedMaterial.GetTexture("_MainTex"));
        }

        [Fact]
        public void AwakeBuildsMapsTheMaterialHasAndLookupFallsBackToTheFirst()
        {
            LogType warned = LogType.Log;
            // Records the log type of whichever message names _Bump.
            Application.logMessageReceived += (m, t, type) => { if (m.Contains("'_Bump'")) warned = type; };
            var p = Build(Map("_MainTex"), Map("_Bump"), Map("_Mask", Color.green));
            // Only maps for properties the material holds are built. The _Bump map is left out and
            // reported as a warning.
            Assert.Equal(new[] { "_MainTex", "_Mask" }, p.maps.Select(m => m.ID));
            Assert.Equal(LogType.Warning, warned);
            Assert.Equal(Pattern().GetPixels(), Pixels(p.maps[0]));
            // The _MainTex map starts as the material's texture. _Mask has no texture, so its map
            // is filled with its clear colour, green.
            Assert.All(Pixels(p.maps[1]), c => Assert.Equal(Color.green, c));
            Assert.Same(p.maps[1], p.GetMapByID("_Mask"));
            // An unknown ID falls back to the first map.
            Assert.Same(p.maps[0], p.GetMapByID("_Nope"));

            // The only map names a property the material lacks, so none is built. CanPaint is
            // false, Paint does nothing, and lookups return null because there is no first map to
            // fall back on.
            var empty = Build(new PaintableTextureGroup("_Detail"));
            Assert.False(empty.CanPaint);
            empty.Paint(Vector3.zero, Brush.Default);
            Assert.Null(empty.GetMapByID("_MainTex"));
        }

        [Fact]
        public void DrawTextureChangesOnlyItsRectAndClearRestoresTheOriginal()
        {
            var p = Build(Map("_MainTex"), Map("_Mask", Color.green));
            var red = new Texture2D(2, 2);
            red.SetPixels(Enumerable.Repeat(Color.red, 4).ToArray());
            var before = Pattern().GetPixels();
            // In UV space, centre (0.25, 0.75) with size 2 on an 8-pixel map covers columns 1 and
            // 2 and rows 5 and 6. Pixel i is column i % 8 and row i / 8, so red lands on 41, 42,
            // 49 and 50, and everything else keeps the pattern.
            p.ExperimentalDrawTexture(new Vector2(0.25f, 0.75f), 2f, red);
            var after = Pixels(p.maps[0]);
            for (int i = 0; i < 64; i++)
                Assert.Equal(i % 8 is 1 or 2 && i / 8 is 5 or 6 ? Color.red : before[i], after[i]);

            // Clearing an unknown ID falls back to the first map, as lookup does, and restores the
            // pattern.
            p.Clear("_Nope");
            Assert.Equal(before, Pixels(p.maps[0]));
            p.ExperimentalDrawTexture(new Vector2(0.5f, 0.5f), 2f, red);
            // Dirties the mask by rendering red into its texture directly, so ClearAll has
            // something to undo in both maps.
            Graphics.SetRenderTarget(p.maps[1].PaintedTexture);
            GL.Clear(false, true, Color.red);
            p.ClearAll();
            Assert.Equal(before, Pixels(p.maps[0]));
            Assert.NotEqual(Color.red, Pixels(p.maps[1])[0]);
            var painted = p.maps[0].PaintedTexture;
            // Disposing a map destroys its render texture, which reads as null after the frame. It
            // also puts the original texture back on the material.
            p.maps[0].Dispose();
            Host.Frame();
            Assert.True(painted == null);
            Assert.Equal(before, ((Texture2D)p.renderer.sharedMaterial.GetTexture("_MainTex")).GetPixels());
        }

        [Fact]
        public void ExportReplacesTheExtensionPerFormatAndExportAllWritesEachMap()
        {
            var p = Build(Map("_MainTex"), Map("_Mask", Color.green));
            var skin = Path.Combine(dir, "out", "skin.png");
            Directory.CreateDirectory(Path.GetDirectoryName(skin));
            var tex = new Texture2D(1, 1);
            // Each format replaces the extension with its own lowercased name. The written file
            // must start with that format's leading bytes, compared as BitConverter's
            // dash-separated hex.
            foreach (var (format, magic) in new[] { (Paintable.ExportFormat.JPG, "FF-D8"), (Paintable.ExportFormat.TGA, "00-00-0A"), (Paintable.ExportFormat.EXR, "76-2F-31-01") })
            {
                p.Export(skin, "_Mask", format);
                var bytes = File.ReadAllBytes(Path.ChangeExtension(skin, format.ToString().ToLowerInvariant()));
                Assert.StartsWith(magic, System.BitConverter.ToString(bytes));
            }
            Assert.True(tex.LoadImage(File.ReadAllBytes(Path.ChangeExtension(skin, "tga"))));
            // The mask export holds the mask's green clear colour.
            Assert.All(tex.GetPixels(), c => Assert.Equal(Color.green, c));

            // ExportAllMaps writes one PNG per map, named by its ID.
            p.ExportAllMaps(dir);
            Assert.True(tex.LoadImage(File.ReadAllBytes(Path.Combine(dir, "_MainTex.png"))));
            Assert.Equal(Pattern().GetPixels(), tex.GetPixels());
            Assert.True(File.Exists(Path.Combine(dir, "_Mask.png")));
        }

        [Fact]
        public void BrushDefaultIsFreshAndRandomizingStaysInRange()
        {
            var brush = Brush.Default;
            Assert.Equal((0.1f, 1f, 1f, Color.black), (brush.Size, brush.Softness, brush.Strength, brush.BrushColour));
            brush.Size = 5;
            // Default returns a new brush on every access, so changing one leaves the next Default
            // at size 0.1.
            Assert.Equal(0.1f, Brush.Default.Size);
            for (int i = 0; i < 50; i++)
            {
                // Each channel is drawn between the two colours' channels. Equal channels stay
                // fixed, so b stays 0.5 and a stays 1, and the size falls between 2 and 3.
                brush.RandomizeColour(new Color(0f, 0.2f, 0.5f, 1f), new Color(0.1f, 0.4f, 0.5f, 1f));
                brush.RandomizeSize(2f, 3f);
                var c = brush.BrushColour;
                Assert.True(c.r <= 0.1f && c.g >= 0.2f && c.g <= 0.4f && c.b == 0.5f && c.a == 1f && brush.Size >= 2f && brush.Size <= 3f);
            }
        }

        [Fact]
        public void CombineMeshesMergesIntoTheFirstFilterAndNeedsTwo()
        {
            var tri = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 } };
            var a = Make<MeshFilter>("A");
            var b = Make<MeshFilter>("B");
            a.sharedMesh = b.sharedMesh = tri;
            b.transform.position = new Vector3(5, 0, 0);
            b.transform.localScale = new Vector3(2, 3, 1);

            // With a single filter, CombineMeshes logs and leaves the mesh untouched.
            MeshHelper.CombineMeshes(true, a);
            Assert.Contains(logs, l => l.Contains("Not enough meshes"));
            Assert.Same(tri, a.sharedMesh);

            // Merged vertices are placed by each filter's transform. B is scaled by (2, 3, 1) and
            // moved 5 along x, so (1, 0, 0) becomes (7, 0, 0) and (0, 1, 0) becomes (5, 3, 0). B
            // is destroyed, which shows a frame later.
            MeshHelper.CombineMeshes(true, a, b);
            Host.Frame();
            var v = a.sharedMesh.vertices;
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, a.sharedMesh.triangles);
            Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(5, 0, 0), new Vector3(7, 0, 0), new Vector3(5, 3, 0) }, v);
            Assert.True(a.gameObject.activeSelf && b == null);
        }

        [Fact]
        public void DrawSelectionGridBuildsAQuadInFrontOfTheCamera()
        {
            var cam = Make<Camera>("Cam");
            cam.transform.position = new Vector3(0, 0, -10);
            var filter = Make<MeshFilter>("Grid");
            filter.gameObject.AddComponent<MeshRenderer>();
            var mat = new Material(Shader.Find("Unlit"));
            Host.MousePosition = new Vector3(1920, 1080);
            var m = cam.MousePositionToWorld();

            filter.DrawSelectionGrid(cam, new Vector3(1, 2, 3), mat);
            // The corners take x and y from the start point and from the mouse's world point, with
            // z dropped to 0, and the triangles are 0-1-2 and 2-1-3. The filter moves to one unit
            // in front of the camera at z -10, that is, to -9.
            Assert.Equal(new[] { new Vector3(1, 2, 0), new Vector3(m.x, 2), new Vector3(1, m.y), new Vector3(m.x, m.y) }, filter.sharedMesh.vertices);
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, filter.sharedMesh.triangles);
            Assert.Equal(new Vector3(0, 0, -9), filter.transform.position);
            Assert.Same(mat, filter.GetComponent<MeshRenderer>().sharedMaterial);
            // Makes sure the mouse point is off both axes, so no two corners coincide.
            Assert.NotEqual(0f, m.x * m.y);
        }

        [Fact]
        public void TextureHelpersReadRenderTexturesLoadSpritesAndSetTheCursor()
        {
            var rt = new RenderTexture(4, 2, 0);
            Graphics.SetRenderTarget(rt);
            GL.Clear(false, true, Color.blue);
            var tex = rt.ToTexture2D();
            // Reads back size and colour, and leaves no render texture active afterwards.
            Assert.Equal((4, 2, Color.blue), (tex.width, tex.height, tex.GetPixel(3, 1)));
            Assert.Null(RenderTexture.active);

            var file = Path.Combine(dir, "icon.png");
            File.WriteAllBytes(file, Pattern(5).EncodeToPNG());
            var sprite = GameHelper.FileToSprite(file);
            Assert.Equal((5f, 5f), (sprite.rect.width, sprite.rect.height));
            // The sprite spans the whole image and keeps its pixels.
            Assert.Equal(Pattern(5).GetPixels(), sprite.texture.GetPixels());

            GameHelper.SetCursorImage(tex);
            // The cursor texture is read back through the private static field named texture.
            Assert.Same(tex, typeof(Cursor).GetField("texture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            Assert.Equal(Color.black, Paintable.SampleFromCursor());
        }
    }
}
