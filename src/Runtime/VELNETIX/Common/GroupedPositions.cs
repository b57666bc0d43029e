/*
 * Holds four nullable integer positions, FinishPos through SettlingDown, each null by default.
 */
namespace Briteto.VELNETIX
{
    public struct FormPositions
    {
        public int? FinishPos;
        public int? M400;
        public int? M800;
        public int? SettlingDown;
    }
}
