/*
 * Hit reaction kinds as static integer hashes of their names, computed once through ToHash so
 * reactions are compared as ints, for example against hitReactionTypeHash.
 */
namespace Briteto.ContentLibrary.DamageModule
{
    public static class HitReactionType
    {
        public static readonly int None = "None".ToHash(true);
        public static readonly int Flinch = "Flinch".ToHash(true);
        public static readonly int KnockBack = "KnockBack".ToHash(true);
        public static readonly int Stun = "Stun".ToHash(true);
        public static readonly int KnockDown = "KnockDown".ToHash(true);
        public static readonly int InstantKill = "InstantKill".ToHash(true);
    }
}
