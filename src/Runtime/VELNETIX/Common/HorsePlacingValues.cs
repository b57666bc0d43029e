namespace Briteto.VELNETIX
{
    public enum HorsePlacingValues
    {
        // Placing values, 
        Unknown = 0, // Unknown

        FailedToFinish = -1, // Ff
        LostRider = -2, // Lr
        Fell = -3,  // Fe
        Disqualified = -4, // Dq
        LeftAtPost = -5, // Ap
        BroughtDown = -6, // Bd
        RanOff = -7, // Ro
        CountNeg  = -8 // just an added in to define count of values
    }
}
