// Stand-in for Unity: Rect, a 2D rectangle from its corner (x, y) and size.
using Newtonsoft.Json;
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        [JsonIgnore] public Vector2 size => new Vector2(width, height);
        [JsonIgnore] public Vector2 min => new Vector2(x, y);
        [JsonIgnore] public float xMin => x;
        [JsonIgnore] public float yMin => y;
        [JsonIgnore] public float yMax => y + height;

        public void Set(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }
}
