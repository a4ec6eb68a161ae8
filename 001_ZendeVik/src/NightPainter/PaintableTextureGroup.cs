/*
 * Pairs a shader texture property name with its options. The constructor substitutes "_MainTex"
 * and fresh options for null arguments, but a default-initialized struct keeps both null.
 */
using System;
using UnityEngine;

namespace ZendeVik.NightPainter
{
   [Serializable]
   public struct PaintableTextureGroup
   {
      public string mapID;
      public PaintableOptions options;

      public PaintableTextureGroup(string mapID = null, PaintableOptions options = null)
      {
         this.mapID = mapID ?? "_MainTex";
         this.options = options ?? new PaintableOptions();
      }
   }
}
