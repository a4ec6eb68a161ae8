// Stands in for Unity; not the engine. Meshes hold their arrays; renderers hold materials and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        internal Component owner;
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public int vertexCount => verts.Length;

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        /// <summary>
        /// The submesh index is ignored and the triangles replace the whole list, while Unity keeps
        /// a separate triangle list for each submesh.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) => this.triangles = triangles;
        /// <summary>
        /// Channels other than 0 are dropped silently here, while Unity stores UVs for channels 0
        /// to 7.
        /// </summary>
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; }
        /// <summary>
        /// RecalculateBounds and Optimize do nothing here, while Unity recomputes bounds and
        /// reorders the mesh data.
        /// </summary>
        public void RecalculateBounds() { }
        public void Optimize() { }
        public void Clear() { verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; tris = new int[0]; }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]).normalized;
                for (int k = 0; k < 3; k++) n[tris[i + k]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        /// <summary>
        /// The mergeSubMeshes flag and each instance's subMeshIndex are ignored, and every mesh
        /// goes whole into one triangle list. Unity instead takes only the chosen submesh and keeps
        /// submeshes apart when merging is off.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var nr = new List<Vector3>(); var uv0 = new List<Vector2>(); var t = new List<int>();
            bool allNormals = true, allUvs = true;
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                var m = useMatrices ? c.transform : Matrix4x4.identity;
                int offset = v.Count;
                foreach (var p in c.mesh.verts) v.Add(m.MultiplyPoint3x4(p));
                allNormals &= c.mesh.norms.Length == c.mesh.verts.Length;
                allUvs &= c.mesh.uvs.Length == c.mesh.verts.Length;
                if (allNormals) foreach (var d in c.mesh.norms) nr.Add(m.MultiplyVector(d).normalized);
                if (allUvs) uv0.AddRange(c.mesh.uvs);
                foreach (var i in c.mesh.tris) t.Add(i + offset);
            }
            verts = v.ToArray(); tris = t.ToArray();
            norms = allNormals ? nr.ToArray() : new Vector3[0];
            uvs = allUvs ? uv0.ToArray() : new Vector2[0];
        }

        internal Mesh Copy() => new Mesh { objectName = objectName + " Instance", verts = verts, norms = norms, uvs = uvs, tris = tris };
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh.owner != this) { sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy(); sharedMesh.owner = this; }
                return sharedMesh;
            }
            set { sharedMesh = value; if (value != null) value.owner = this; }
        }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
        public Material material
        {
            get { if (mats.Length > 0) Own(0); return sharedMaterial; }
            set { sharedMaterial = value; if (value != null) value.owner = this; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
            set { mats = (Material[])value.Clone(); foreach (var m in mats) if (m != null) m.owner = this; }
        }
        void Own(int i)
        {
            if (mats[i] == null || mats[i].owner == this) return;
            mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
        }
    }

    public class MeshRenderer : Renderer { }
}
