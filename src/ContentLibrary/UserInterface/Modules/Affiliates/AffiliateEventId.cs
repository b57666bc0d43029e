using System;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// This class is used to identify a specific event for a particular affiliate. 
    /// </summary>
    public abstract class AffiliateEventId
    {
        protected abstract bool AreIdsEqual(AffiliateEventId otherId);

        public static bool operator ==(AffiliateEventId id1, AffiliateEventId id2)
        {
            // If both are the same instance or both null, return true
            if (ReferenceEquals(id1, id2))
            {
                return true;
            }

            // If one is null but not both, return false.
            if ((object)id1 == null)
            {
                // With only id1 null, id2's AreIdsEqual decides, receiving null as its argument.
                return id2.AreIdsEqual(id1);
            }
            return id1.AreIdsEqual(id2);
        }

        public static bool operator !=(AffiliateEventId id1, AffiliateEventId id2)
        {
            // If both are the same instance or both null, return false
            if (ReferenceEquals(id1, id2))
            {
                return false;
            }
            // If one is null but not both, return true.
            if ((object)id1 == null)
            {
                return !id2.AreIdsEqual(id1);
            }
            return !id1.AreIdsEqual(id2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AffiliateEventId otherId = obj as AffiliateEventId;
            // This != is the overloaded operator calling AreIdsEqual(null), so derived classes
            // must return false for null.
            if (otherId != null)
            {
                return AreIdsEqual(otherId);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Equality is decided by the derived AreIdsEqual, so a constant keeps equal ids on equal hash codes.
            return 0;
        }

        /// <summary>
        /// Overrides supply the detail shown in brackets by
        /// AffiliateEventIdContainer.ToDebugString.
        /// </summary>
        public virtual string ToDebugString()
        {
            return string.Empty;
        }
    }
}
