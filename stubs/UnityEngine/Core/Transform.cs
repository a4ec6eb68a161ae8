// Stands in for Unity; not the engine. Transform hierarchy and space conversions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        /// <summary>
        /// Nothing in this stub ever sets hasChanged, so it only holds what callers assign; Unity
        /// sets it to true whenever position, rotation or scale change.
        /// </summary>
        public bool hasChanged { get; set; }

        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.localToWorldMatrix.MultiplyPoint3x4(localPos);
            set => localPos = parentT == null ? value : parentT.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = (parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix => parentT == null ? Matrix4x4.TRS(localPos, localRot, localScl) : parentT.localToWorldMatrix * Matrix4x4.TRS(localPos, localRot, localScl);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            if (!was && gameObject.activeInHierarchy) Host.Activate(gameObject);
            else if (was && !gameObject.activeInHierarchy) Host.Deactivate(gameObject);
        }
        internal void ReplaceWith(Transform t)
        {
            t.localPos = localPos; t.localRot = localRot; t.localScl = localScl;
            t.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
            t.children = children;
            foreach (var c in children) c.parentT = t;
            destroyed = true;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        /// <summary>
        /// A transform without a parent always reports sibling index 0 here, and SetSiblingIndex
        /// does nothing for it, unlike Unity, which orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);
        public void SetSiblingIndex(int index) { if (parentT == null) return; parentT.children.Remove(this); parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
