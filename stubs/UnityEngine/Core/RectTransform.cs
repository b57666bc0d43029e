// Stand-in for Unity: RectTransform, keeping anchors, pivot, size and anchored position (no layout pass).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 anchored, size = new Vector2(100f, 100f), aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);

        Vector2 AnchorReference()
        {
            if (!(parentTf is RectTransform p)) return Vector2.zero;
            Rect pr = p.rect;
            return pr.min + Vector2.Scale(pr.size, aMin + Vector2.Scale(aMax - aMin, piv));
        }
        internal override Vector3 LocalPos
        {
            get { var a = anchored + AnchorReference(); return new Vector3(a.x, a.y, localPos.z); }
            set { anchored = new Vector2(value.x, value.y) - AnchorReference(); localPos = new Vector3(0f, 0f, value.z); }
        }
        public Vector2 anchoredPosition { get => anchored; set => anchored = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchored.x, anchored.y, localPos.z); set { anchored = value; localPos.z = value.z; } }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 anchorMin { get => aMin; set => aMin = value; }
        public Vector2 anchorMax { get => aMax; set => aMax = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(size, piv);
            set { var d = value - offsetMin; size -= d; anchored += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(size, Vector2.one - piv);
            set { var d = value - offsetMax; size += d; anchored += Vector2.Scale(d, piv); }
        }
        Vector2 ParentSize => parentTf is RectTransform p ? p.rect.size : Vector2.zero;
        public Rect rect
        {
            get
            {
                var s = Vector2.Scale(ParentSize, aMax - aMin) + size;
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            int i = (int)axis;
            var s = size;
            s[i] = value - ParentSize[i] * (aMax[i] - aMin[i]);
            size = s;
        }
    }
}
