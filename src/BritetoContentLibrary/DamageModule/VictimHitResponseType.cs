/*
 * Victim response kinds as name hashes; a damage actor that is itself hit answers with NoDamage.
 */
namespace Briteto.ContentLibrary.DamageModule
{
    public static class VictimHitResponseType
    {
        public static readonly int None = "None".ToHash(true);
        public static readonly int NoDamage = "NoDamage".ToHash(true);
        public static readonly int FullDamage = "FullDamage".ToHash(true);
    }
}
