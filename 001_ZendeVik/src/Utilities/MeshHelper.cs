/*
 * Merges several MeshFilters into the first, turns the mouse position into world space, and builds
 * a camera-facing quad between a start point and the mouse for drag selection.
 */
using UnityEngine;

namespace ZendeVik.Utilities
{
    public static class MeshHelper
    {
        public static void CombineMeshes(bool removeDisabledMeshes = true, params MeshFilter[] meshes)
        {
            // Because meshes is a params array after an optional bool, callers must pass the bool
            // before listing the filters.
            if (meshes.Length < 2)
            {
                Debug.LogWarning($"Not enough meshes provided to combine ({meshes.Length}).");
                return;
            }

            //Store the new meshes
            CombineInstance[] combine = new CombineInstance[meshes.Length];

            //Remap the meshes based on the mesh filter objects
            for (int i = 0; i < meshes.Length; i++)
            {
                combine[i].mesh = meshes[i].sharedMesh;
                combine[i].transform = meshes[i].transform.localToWorldMatrix;
                // Every source, the first included, is deactivated, and vertices are baked with
                // each filter's localToWorldMatrix; only meshes[0] is reactivated.
                meshes[i].gameObject.SetActive(false);
            }

            //Remap mesh filter 0 with the new mesh
            meshes[0].mesh = new Mesh();
            meshes[0].mesh.CombineMeshes(combine);
            meshes[0].gameObject.SetActive(true);

            //Remove meshes
            if (removeDisabledMeshes)
            {
                for (int i = 1; i < meshes.Length; i++)
                {
                    Object.Destroy(meshes[i].gameObject);
                }
            }
        }
        public static Vector3 MousePositionToWorld(this Camera view)
        {
            return view.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, view.transform.position.z)).Invert();
        }
        public static void DrawSelectionGrid(this MeshFilter rend, Camera viewReference, Vector3 start, Material material = null)
        {
            // One unit in front of the camera, turned 180° about y so the quad faces back toward
            // it.
            rend.transform.rotation = viewReference.transform.rotation * Quaternion.Euler(0, 180, 0);
            rend.transform.position = viewReference.transform.position + viewReference.transform.forward;

            Mesh mesh = new Mesh();
            Vector3 mPos = viewReference.MousePositionToWorld();
            start.z = 0;
            // start and the mouse point are opposite corners: start (0,0) and mouse (2,3) give
            // (0,0), (2,0), (0,3), (2,3), covered by triangles 0,1,2 and 2,1,3. A MeshRenderer is
            // needed on the same object.
            Vector3[] verts = new Vector3[4]
            {
                start,
                new Vector3(mPos.x, start.y),
                new Vector3(start.x, mPos.y),
                new Vector3(mPos.x, mPos.y)
            };

            Vector2[] uv = new Vector2[4]
            {
                new Vector2(0,0),
                new Vector2(1,0),
                new Vector2(0,1),
                new Vector2(1,1)
            };

            int[] triangles = new int[6]
            {
                0,1,2,
                2,1,3
            };

            mesh.SetVertices(verts);
            mesh.SetTriangles(triangles, 0);
            mesh.SetUVs(0, uv);
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.Optimize();

            rend.mesh = mesh;
            rend.GetComponent<MeshRenderer>().material = material;
        }
    }
}
