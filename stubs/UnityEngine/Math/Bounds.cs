// Stand-in for Unity: Bounds, an axis-aligned box from its centre and half-size.
using Newtonsoft.Json;
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        [JsonIgnore] public Vector3 size => extents * 2f;
    }
}
