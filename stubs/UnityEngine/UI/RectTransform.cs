// Stands in for Unity; not the engine. RectTransform: a Transform with a size; no layout runs.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPos.z); }
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        internal bool Contains(Vector2 point)
        {
            Vector3 c = position, s = lossyScale;
            return Mathf.Abs(point.x - c.x) <= Mathf.Abs(sizeDelta.x * s.x) / 2f && Mathf.Abs(point.y - c.y) <= Mathf.Abs(sizeDelta.y * s.y) / 2f;
        }
    }
}
