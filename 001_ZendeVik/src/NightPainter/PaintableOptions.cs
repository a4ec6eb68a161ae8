/*
 * Serializable per-map settings that PaintableTexture reads when creating its textures and
 * deciding whether to clear them.
 */
using System;
using UnityEngine;

namespace ZendeVik.NightPainter
{
   [Serializable]
   public class PaintableOptions
   {
      public int resolution = 512;
      public FilterMode filterMode;
      public TextureWrapMode wrapMode;
      public Color clearColour = Color.white;
      public bool clearMapColour = false;
      public bool mipMaps = false;
   }
}
