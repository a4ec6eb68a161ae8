/*
 * Routes one material texture property through a RenderTexture that painting draws into. The
 * constructor makes a paint material and runs BeginCache. BeginCache copies the existing texture,
 * or a new 1024x1024 one, into PaintedTexture and creates scratch textures. It then optionally
 * bakes tiling, points the material at PaintedTexture, records two command buffers and runs the
 * seam buffer once. Each Paint sets brush values on PaintMaterial and replays the same
 * paintBuffer. Dispose restores the original texture and destroys what BeginCache made.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZendeVik.NightPainter
{
   public class PaintableTexture : IDisposable
   {
      public string ID { get; }
      public RenderTexture PaintedTexture { get; private set; }
      public Paintable Paintable { get; }
      public Material Material { get; }
      public Material PaintMaterial { get; }

      /// <summary>
      /// Size of the source texture, not of PaintedTexture, which is Options.resolution square.
      /// </summary>
      public int Width => MainTexture.width;
      public int Height => MainTexture.height;

      public PaintableOptions Options { get; private set; }

      /// <summary>
      /// Scratch target the renderer is drawn into. It ends each Paint holding the latest result,
      /// so the next stroke adds to it.
      /// </summary>
      private RenderTexture bufferTexture;
      /// <summary>
      /// Filled once by seamBuffer, then read by the seam material as "_IlsandMap".
      /// </summary>
      private RenderTexture markedIslands;
      private RenderTexture fixedIslands;
      /// <summary>
      /// The material's texture before painting. Clear copies from it and Dispose puts it back on
      /// the material.
      /// </summary>
      private Texture MainTexture { get; set; }

      private Material fixedIslandSeamMaterial;
      /// <summary>
      /// seamBuffer runs once in BeginCache; paintBuffer is replayed on every Paint.
      /// </summary>
      private CommandBuffer seamBuffer;
      private CommandBuffer paintBuffer;

      public PaintableTexture(string shaderTextureID, Paintable paintable, Material defaultMaterial, PaintableOptions options = null)
      {
         ID = shaderTextureID;
         this.Paintable = paintable;
         this.Material = defaultMaterial;
         Options = options ?? new PaintableOptions();

         // Needs Paintable.PaintShader, so the owning Paintable must have run GetRequiredData
         // first.
         PaintMaterial = new Material(this.Paintable.PaintShader);
         PaintMaterial.SetPass(0);

         BeginCache();
      }

      /// <summary>
      /// Brush values are set on PaintMaterial before paintBuffer executes, and the buffer's
      /// DrawRenderer reads them at that point.
      /// </summary>
      public void Paint(Vector3 position, float size = 0.1f, float softness = 0.5f, float strength = 1, Color color = new Color())
      {
         PaintMaterial.SetVector("_Mouse", position);
         PaintMaterial.SetFloat("_BrushSize", size);
         // softness is passed to the shader's hardness property.
         PaintMaterial.SetFloat("_BrushHardness", softness);
         PaintMaterial.SetFloat("_BrushOpacity", strength);
         PaintMaterial.SetColor("_BrushColor", color);

         Graphics.ExecuteCommandBuffer(paintBuffer);
      }

      /// <summary>
      /// Copies the source texture back over all painting; clearColour is not applied here.
      /// </summary>
      public void Clear() => Blit(MainTexture, PaintedTexture);

      /// <summary>
      /// Destroys every texture and material BeginCache made except any Tiler or seam-pass
      /// material; afterwards this instance can no longer paint.
      /// </summary>
      public void Dispose()
      {
         Clear();

         // The material shows its own texture again before the render textures and materials made
         // here are destroyed.
         Material.SetTexture(ID, MainTexture);
         UnityEngine.Object.Destroy(bufferTexture);
         UnityEngine.Object.Destroy(PaintedTexture);
         UnityEngine.Object.Destroy(fixedIslands);
         UnityEngine.Object.Destroy(markedIslands);
         UnityEngine.Object.Destroy(fixedIslandSeamMaterial);
         UnityEngine.Object.Destroy(PaintMaterial);

         bufferTexture = null;
         PaintedTexture = null;
         fixedIslands = null;
         markedIslands = null;
         fixedIslandSeamMaterial = null;

         seamBuffer.Dispose();
         paintBuffer.Dispose();

         GC.Collect();
      }

      private void BeginCache()
      {
         // With no texture on the property, a 1024x1024 Texture2D is assigned, and PaintedTexture
         // is cleared to clearColour whatever clearMapColour says.
         if (Material.GetTexture(ID) == null)
         {
            Material.SetTexture(ID, CreateDefaultTexture(1024, 1024));
            MainTexture = Material.GetTexture(ID);
            PaintedTexture = CreateRenderTextureFromDefault();

            Blit(MainTexture, PaintedTexture);

            Graphics.SetRenderTarget(PaintedTexture);
            GL.Clear(false, true, Options.clearColour);
         }
         else
         {
            MainTexture = Material.GetTexture(ID);
            PaintedTexture = CreateRenderTextureFromDefault();

            Blit(MainTexture, PaintedTexture);

            // An existing texture keeps its pixels unless clearMapColour is set.
            if (Options.clearMapColour)
            {
               Graphics.SetRenderTarget(PaintedTexture);
               GL.Clear(false, true, Options.clearColour);
            }
         }

         bufferTexture = CreateRenderTextureFromDefault();
         markedIslands = CreateRenderTextureFromDefault();
         // Only a single channel is kept for the island map.
         markedIslands.format = RenderTextureFormat.R8;

         if (Options.clearMapColour)
         {
            Graphics.SetRenderTarget(markedIslands);
            GL.Clear(false, true, Options.clearColour);

            Graphics.SetRenderTarget(bufferTexture);
            GL.Clear(false, true, Options.clearColour);
         }

         // Shares PaintedTexture's size and format so blits between them match.
         fixedIslands = new RenderTexture(PaintedTexture.descriptor);
         fixedIslandSeamMaterial = new Material(Paintable.IslandFixerShader);

         paintBuffer = new CommandBuffer
         {
            name = $"{Paintable}[{ID}] Paint Buffer"
         };
         // Tiling is baked through paintBuffer, before the paint commands are recorded, and the
         // buffer is cleared afterwards so these commands never replay on Paint.
         if (Material.GetTextureScale(ID) != Vector2.one)
            ApplyTiling();

         seamBuffer = new CommandBuffer 
         {
            name = $"{Paintable}[{ID}] Seam Buffer"
         };

         ApplyMap();

         ConstructBuffers();
         FixIslandSeams();
      }

      private void FixIslandSeams()
      {
         Graphics.ExecuteCommandBuffer(seamBuffer);
      }

      /// <summary>
      /// Draws the renderer with the Tiler material, carrying the material's texture scale, into
      /// bufferTexture, then copies the result into PaintedTexture.
      /// </summary>
      private void ApplyTiling()
      {
         Material m = new Material(Paintable.Tilefix);
         m.SetPass(0);
         m.SetTexture("_MainTex", MainTexture);
         m.SetTextureScale("_MainTex", Material.GetTextureScale(ID));

         paintBuffer.Blit(MainTexture, bufferTexture);
         paintBuffer.SetRenderTarget(bufferTexture);
         paintBuffer.DrawRenderer(Paintable.renderer, m);
         paintBuffer.Blit(bufferTexture, PaintedTexture);

         Graphics.ExecuteCommandBuffer(paintBuffer);
         paintBuffer.Clear();

         // The repeats now sit inside PaintedTexture, so resetting the scale to one keeps the
         // material from tiling them a second time. For example, a scale of (2,2) is baked in and
         // the material then uses (1,1).
         Material.SetTextureScale(ID, Vector2.one);
      }

      /// <summary>
      /// Records the per-stroke sequence: draw the renderer with PaintMaterial into bufferTexture,
      /// run the seam pass into fixedIslands, then copy the result back to both bufferTexture and
      /// PaintedTexture.
      /// </summary>
      private void ConstructBuffers()
      {
         fixedIslandSeamMaterial.SetTexture("_IlsandMap", markedIslands);
         fixedIslandSeamMaterial.SetTexture("_MainTex", PaintedTexture);

         // No clear is recorded, so each stroke draws over the previous contents.
         paintBuffer.SetRenderTarget(bufferTexture);
         paintBuffer.DrawRenderer(Paintable.renderer, PaintMaterial);
         paintBuffer.Blit(bufferTexture, fixedIslands, fixedIslandSeamMaterial);
         // Copying back into bufferTexture keeps the scratch texture in step with the painted
         // result.
         paintBuffer.Blit(fixedIslands, bufferTexture);
         paintBuffer.Blit(bufferTexture, PaintedTexture);

         // The island map is drawn with a fresh paint-shader material that has no PaintedTexture
         // set, unlike PaintMaterial.
         seamBuffer.SetRenderTarget(markedIslands);
         Material m = new Material(Paintable.PaintShader);
         m.SetPass(0);
         seamBuffer.DrawRenderer(Paintable.renderer, m);
      }

      private void ApplyMap()
      {
         PaintMaterial.SetTexture("_MainTex", PaintedTexture);
         Material.SetTexture(ID, PaintedTexture);
      }

      private void Blit(Texture source, RenderTexture target) => Graphics.Blit(source, target);

      private Texture2D CreateDefaultTexture(int width, int height)
      {
         return new Texture2D(width, height)
         {
            filterMode = Options.filterMode,
            wrapMode = Options.wrapMode,
            anisoLevel = 0
         };
      }

      /// <summary>
      /// Square at Options.resolution, with no depth buffer.
      /// </summary>
      private RenderTexture CreateRenderTextureFromDefault()
      {
         return new RenderTexture(Options.resolution, Options.resolution, 0)
         {
            filterMode = Options.filterMode,
            wrapMode = Options.wrapMode,
            useMipMap = Options.mipMaps,
            anisoLevel = 0
         };
      }
   }
}
