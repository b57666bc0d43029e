/*
 * Defines player-count ranges as a serializable pair of minimum and maximum values, with three
 * shared read-only presets.
 */
namespace Briteto.ContentLibrary
{
    public static class GameModeData
    {
        [System.Serializable]
        public struct MinMaxPlayers
        {
            public int minPlayers;
            public int maxPlayers;

            public MinMaxPlayers(int min, int max)
            {
                minPlayers = min;
                maxPlayers = max;
            }
        };

        /// <summary>
        /// Two presets allow a minimum of zero, while ForceTwoPlayer fixes both bounds at two.
        /// </summary>
        public static readonly MinMaxPlayers SinglePlayer = new MinMaxPlayers(0, 1);
        public static readonly MinMaxPlayers OptionalTwoPlayer = new MinMaxPlayers(0, 2);
        public static readonly MinMaxPlayers ForceTwoPlayer = new MinMaxPlayers(2, 2);
    }
}
