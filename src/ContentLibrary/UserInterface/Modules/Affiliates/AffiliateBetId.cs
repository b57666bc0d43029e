using Newtonsoft.Json;
using System;
namespace Briteto.VELNETIX
{
    /// <summary>
    /// This class is ued identify a bet on an individual affiliate. 
    /// </summary>
    public abstract class AffiliateBetId
    {
        /// <summary>
        /// Not written to JSON with the bet id; only the constructor sets it.
        /// </summary>
        [JsonIgnore]
        public AffiliateEventId AffiliteEventId { get; private set; }

        protected AffiliateBetId(AffiliateEventId affiliteEventId)
        {
            this.AffiliteEventId = affiliteEventId;
        }

        protected abstract bool AreIdsEqual(AffiliateBetId otherId);
        protected abstract Type AffiliateType { get; }

        public static bool operator ==(AffiliateBetId id1, AffiliateBetId id2)
        {
            // If both are the same instance or both null, return true
            if (ReferenceEquals(id1, id2))
            {
                return true;
            }

            // If one is null but not both, return false.
            if ((object)id1 == null)
            {
                // With only id1 null, the result is whatever id2's AreIdsEqual returns when given
                // null.
                return id2.AreIdsEqual(id1);
            }

            return id1.AreIdsEqual(id2);
        }

        public static bool operator !=(AffiliateBetId id1, AffiliateBetId id2)
        {
            // If both are the same instance or both null, return false
            if (ReferenceEquals(id1, id2))
            {
                return false;
            }
            // If one is null but not both, return true.
            if ((object)id1 == null)
            {
                return ! id2.AreIdsEqual(id1);
            }

            return ! id1.AreIdsEqual(id2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AffiliateBetId otherId = obj as AffiliateBetId;
            // This != is the overloaded operator, so it relies on AreIdsEqual(null) returning
            // false for a non-null id.
            if (otherId != null)
            {
                return AreIdsEqual(otherId);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes by affiliate type only, so ids that AreIdsEqual treats as equal must share an
            // AffiliateType.
            return AffiliateType != null ? AffiliateType.GetHashCode() : 0;
        }

        public Affiliate GetAffiliateInstance()
        {
            // Returns null when no AffiliateManager instance exists.
            if (Singleton<AffiliateManager>.Instance != null)
            {
                return AffiliateManager.GetAffiliate(AffiliateType);
            }
            return null;
        }
    }
}
