// Stand-in for Unity: RectOffset, the left/right/top/bottom padding of layouts and styles.
using System;
namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }
}
