/*
 * Makes a renderer's material textures paintable, keeping one PaintableTexture per shader texture
 * property in maps. Awake first finds the renderer and the three shaders, and the PaintableTexture
 * constructor needs both. It then tries to add a map for each defaultMaps entry, skipping with a
 * warning any property the shared material lacks. Paint, Clear and Export find maps by ID; a null
 * or unknown ID falls back to the first map. Export reads a map's render texture back into a
 * Texture2D and writes it to disk in the chosen format.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZendeVik.Utilities;
using System;

namespace ZendeVik.NightPainter
{
   public class Paintable : MonoBehaviour
   {
      public enum ExportFormat
      {
         PNG,
         JPG,
         EXR,
         TGA
      }

      /// <summary>
      /// Filled at runtime by TryAddMap. The first entry is the fallback for every lookup.
      /// </summary>
      [HideInInspector] public List<PaintableTexture> maps = new List<PaintableTexture>();

      /// <summary>
      /// Can be assigned beforehand; otherwise GetRequiredData takes the first Renderer in
      /// children. The new modifier hides Component.renderer.
      /// </summary>
      [HideInInspector] public new Renderer renderer;

      public Shader PaintShader { get; private set; }
      public Shader IslandFixerShader { get; private set; }
      public Shader Tilefix { get; private set; }

      /// <summary>
      /// Each entry is tried in Awake; the default entry targets "_MainTex".
      /// </summary>
      public PaintableTextureGroup[] defaultMaps = new PaintableTextureGroup[]
      {
         new PaintableTextureGroup("_MainTex")
      };

      public bool CanPaint => maps.Count > 0;

      /// <summary>
      /// GetRequiredData must run first, because TryAddMap uses the renderer and PaintableTexture
      /// uses the shaders it finds.
      /// </summary>
      private void Awake()
      {
         GetRequiredData();

         for (int i = 0; i < defaultMaps.Length; i++)
         {
            TryAddMap(defaultMaps[i]);
         }
      }

      #region Inline Paintable Methods

      /// <summary>
      /// Reads the pixel under the mouse from a fresh full screenshot; the texture is created on
      /// every call and destroyed once read.
      /// </summary>
      public static Color SampleFromCursor()
      {
         Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture();
         Vector3 mousePosition = Input.mousePosition;
         // Input.mousePosition and GetPixel both count pixels from the bottom-left, so the floored
         // coordinates index the screenshot directly.
         Color colour = screenshot.GetPixel(Mathf.FloorToInt(mousePosition.x), Mathf.FloorToInt(mousePosition.y));
         Destroy(screenshot);
         return colour;
      }

      #endregion

      #region Utility Methods

      /// <summary>
      /// The property check uses the shared material, but the map is built on renderer.material,
      /// the renderer's own instance. IDs already in maps are not checked, and lookups return the
      /// first match.
      /// </summary>
      public bool TryAddMap(PaintableTextureGroup paintableTexture)
      {
         if (!DoesPaintableContainMap(paintableTexture.mapID))
         {
            Debug.LogWarning($"Paintable({name}) does not contain a property named '{paintableTexture.mapID}' in the shader.");
            return false;
         }

         // Group options pass through, so resolution, filtering and clearing follow the entry.
         maps.Add(new PaintableTexture(paintableTexture.mapID, this, renderer.material, paintableTexture.options));

         return true;
      }

      /// <summary>
      /// Uses default PaintableOptions.
      /// </summary>
      public bool TryAddMap(string mapID)
      {
         if (!DoesPaintableContainMap(mapID))
         {
            Debug.LogWarning($"Paintable({name}) does not contain a property named '{mapID}' in the shader.");
            return false;
         }

         maps.Add(new PaintableTexture(mapID, this, renderer.material));

         return true;
      }

      /// <summary>
      /// Ordinal, case-sensitive match.
      /// </summary>
      public PaintableTexture GetMapByID(string id)
      {
         for (int i = 0; i < maps.Count; i++)
         {
            if (string.CompareOrdinal(maps[i].ID, id) == 0)
               return maps[i];
         }

         // A null or unmatched ID gets the first map, and an empty list gives null.
         return maps.Count > 0 ? maps[0] : null;
      }

      //Check if the paintable contains the texture/map ID. In URP and HDPR this could be "_BaseMap, else "_MainTex"
      public bool DoesPaintableContainMap(string mapID) => renderer.sharedMaterial.HasProperty(mapID);

      /// <summary>
      /// Because of the fallback in GetMapByID, an ID that matches no map clears the first map
      /// instead.
      /// </summary>
      public void Clear(params string[] mapID)
      {
         for (int i = 0; i < mapID.Length; i++)
         {
            PaintableTexture map = GetMapByID(mapID[i]);
            map?.Clear();
         }
      }

      public void ClearAll()
      {
         for (int i = 0; i < maps.Count; i++)
            maps[i]?.Clear();
      }

      /// <summary>
      /// Each file is named after its map ID inside folderPath, with Export adding the extension,
      /// e.g. "_MainTex.png".
      /// </summary>
      public void ExportAllMaps(string folderPath, ExportFormat format = ExportFormat.PNG)
      {
         for (int i = 0; i<maps.Count; i++)
            Export(Path.Combine(folderPath, maps[i].ID), maps[i].ID, format);
      }

      public void Export(string path, string mapID = null, ExportFormat format = ExportFormat.PNG)
      {
         // An extension reported by StringHelper is replaced with the format's lower-case name;
         // otherwise that name is appended, so "out/a" with JPG becomes "out/a.jpg".
         path = StringHelper.HasExtension(path) ? StringHelper.TrimExtension(path) + "." + format.ToString().ToLowerInvariant() : path + "." + format.ToString().ToLowerInvariant();

         // A null mapID reads maps[0] directly, so maps must not be empty.
         PaintableTexture map = GetMapByID(mapID ?? maps[0].ID);

         Texture2D texture2D = GameHelper.ToTexture2D(map.PaintedTexture);

         byte[] bytes;

         switch (format)
         {
            case ExportFormat.PNG:
               bytes = texture2D.EncodeToPNG();
               break;
            case ExportFormat.JPG:
               bytes = texture2D.EncodeToJPG();
               break;
            case ExportFormat.EXR:
               bytes = texture2D.EncodeToEXR();
               break;
            case ExportFormat.TGA:
               bytes = texture2D.EncodeToTGA();
               break;
            default:
               bytes = texture2D.EncodeToPNG();
               break;
         }

         File.WriteAllBytes(path, bytes);
      }

      /// <summary>
      /// Draws tex into the first map. position is normalized 0..1 and is scaled to pixels.
      /// </summary>
      public void ExperimentalDrawTexture(Vector2 position, float size, Texture2D tex)
      {
         if (tex == null)
            return;

         RenderTexture texture = maps[0].PaintedTexture;

         position.x *= texture.width;
         position.y *= texture.height;

         RenderTexture.active = texture;

         GL.PushMatrix();
         // The top-left pixel origin is why the rect below flips y with texture.height -
         // position.y.
         GL.LoadPixelMatrix(0, texture.width, texture.height, 0);

         // Width is 2 * tex.width / size and the left edge is offset by half that, which centres
         // the image. For example, a 64-pixel texture with size 2 is drawn 64 wide, starting 32
         // left of position.x.
         Graphics.DrawTexture(new Rect(position.x - tex.width / size, texture.height - position.y - tex.height / size, tex.width / (size * 0.5f), tex.height / (size * 0.5f)), tex);

         GL.PopMatrix();

         // Clears the active target afterwards, leaving none set.
         RenderTexture.active = null;
      }

      #endregion

      #region Paint Methods

      /// <summary>
      /// The parameter maps shadows the field and holds IDs; passing none paints nothing.
      /// </summary>
      public void Paint(Vector3 position, Brush brush, params string[] maps)
      {
         for (int i = 0; i < maps.Length; i++)
            Paint(maps[i], position, brush);
      }

      /// <summary>
      /// A null ID paints the first map.
      /// </summary>
      public void Paint(Vector3 position, Brush brush) => Paint(null, position, brush);

      /// <summary>
      /// The default colour, new Color(), is all zero, including alpha.
      /// </summary>
      public void Paint(Vector3 position, float size = 0.1f, float softness = 0.5f, float strength = 1, Color color = new Color())
         => Paint(null, position, size, softness, strength, color);

      public void Paint(string mapID, Vector3 position, Brush brush)
         => Paint(mapID, position, brush.Size, brush.Softness, brush.Strength, brush.BrushColour);

      /// <summary>
      /// Paints nothing while no map was added. An unmatched ID paints the first map.
      /// </summary>
      public void Paint(string mapID, Vector3 position, float size = 0.1f, float softness = 0.5f, float strength = 1, Color color = new Color())
      {
         if (!CanPaint)
            return;

         PaintableTexture map = GetMapByID(mapID);
         map?.Paint(position, size, softness, strength, color);
      }

      #endregion

      private void GetRequiredData()
      {
         // A renderer set before Awake is kept.
         renderer = renderer == null ? GetComponentInChildren<Renderer>() : renderer;
         
         PaintShader = Shader.Find("ZendeVik/NightPainter/Paint");
         IslandFixerShader = Shader.Find("ZendeVik/NightPainter/PaintIslandFixer");
         Tilefix = Shader.Find("ZendeVik/NightPainter/Tiler");
      }
   }
}
