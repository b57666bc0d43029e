/*
 * Data types for the damage system. Serializable definitions hold per-kind settings edited in the
 * inspector. DamageClassBase subclasses carry per-call spawn and attach options, and DamageData
 * travels with each hit. DoDamageData pairs a class with DamageData for InitialiseDamage, and
 * StopDamageData names the damage to stop.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public class DamageClassType
    {
        /// <summary>
        /// Damage kinds as name hashes, matched against damageClassTypeHash.
        /// </summary>
        public readonly static int Physical = "Physical".ToHash(true);
        public readonly static int Raycast = "Raycast".ToHash(true);
        public readonly static int AoE = "AoE".ToHash(true);
        public readonly static int Direct = "Direct".ToHash(true);
    }

    // Defintions/Data
    [System.Serializable]
    public abstract class DamageClassDefinition
    {
        [Header("Definition")]
        public string definitionName;
        /// <summary>
        /// The hash fields sit beside their strings and are hidden from the inspector; the damage
        /// actors read the hash.
        /// </summary>
        [HideInInspector]
        public int definitionNameHash;

        [Header("Damage")]
        public string hitReactionType;
        [HideInInspector]
        public int hitReactionTypeHash;

        [Tooltip("If true any overlapped actor can only be hit once for a given DoDamage.\nRelevant for damage that is applied over multiple frames that should only hit a given actor once.")]
        [SerializeField]
        public bool cacheOverlappedActors = false;
    }

    [System.Serializable]
    public class DamageClassPhysicalDefinition : DamageClassDefinition
    {
        public float damageAmount;

        [Header("Collision")]
        public PhysicalColliderPrimitiveType colliderType;
        public string collisionLayerName;
        [Tooltip("Sphere: x = radius, Box: x, y, z = extents, Capsule: x = radius, y = height")]
        public Vector3 colliderExtents;

        [Header("Attachment")]
        public string transformAttachName;
        public Vector3 attachOffset;
    }

    [System.Serializable]
    public class DamageClassRaycastDefinition : DamageClassDefinition
    {
        public float damageAmountPerRay;

        [Header("Raycast")]
        public Vector2 spread;
        public int rayCount;
        public float speed;
        public float range;
    }

    [System.Serializable]
    public class DamageClassAoEDefinition : DamageClassDefinition
    {
        public float damageAmountPerSecond;

        [Header("Area of Effect")]
        public float damageAngle;
        public float innerRadius;
        public float outerRadius;
        public float growthTime;
        public float lifeTime;

        [Header("Collision")]
        public string collisionLayerName;
        public bool shouldOcclude;

        [Header("Attachment")]
        public string transformAttachName;
    }

    [System.Serializable]
    public class DamageClassDirectDefinition : DamageClassDefinition
    {
        public float damageAmount;
    }

    public class UserDamageData
    {

    }

    /// <summary>
    /// A struct, so assigning it copies every field; a changed copy must be stored back, as
    /// DoDamageData.damageData is in the physical InitialiseDamage.
    /// </summary>
    public struct DamageData
    {
        public BritetoActor actorAttacker;
        public BritetoActorAllegiance allegiance;

        public Vector3 attackForce;
        public BritetoActorDamage damageActor;
        public int damageClassTypeHash;
        public int damageDefinitionNameHash;

        public float damageAmount;
        
        public int damageFlags;
        /// <summary>
        /// Optional set shared by damage actors that should count hits together; null makes each
        /// actor use its own set.
        /// </summary>
        public OverlappedActorsSet sharedSet;

        public int hitReactionTypeHash;

        public bool isAllyAbilty;
        public UserDamageData userData;

        /// <summary>
        /// Resets only the force, amount, flags and ally flag; the attacker, hashes, shared set and
        /// user data keep their values.
        /// </summary>
        public void Initialise()
        {
            this.attackForce = Vector3.zero;
            this.damageAmount = 0;
            this.damageFlags = 0;
            this.isAllyAbilty = false;
        }
    }

    public class UserVictimHitResponseData
    {

    }

    public abstract class DamageClassBase
    {
        public Quaternion spawnRotation;
        public Vector3 spawnPosition;

        /// <summary>
        /// Defaults to the identity rotation at the origin.
        /// </summary>
        public DamageClassBase()
        {
            spawnRotation = Quaternion.identity;
            spawnPosition = Vector3.zero;
        }
    }

    public class DamageClassPhysical : DamageClassBase
    {
        public BritetoActor attachActor;
        public bool autoDestroy;

        /// <summary>
        /// Per-axis multiplier on the definition's collider extents; the default of one leaves them
        /// unchanged.
        /// </summary>
        public Vector3 colliderExtentsScale = Vector3.one;
    }

    public class DamageClassRaycast : DamageClassBase
    {
        
    }

    public class DamageClassAoE : DamageClassBase
    {
        public BritetoActor attachActor;
        public float lifeTime;
        public float maxRadiusOverride;
    }

    public class DamageClassDirect : DamageClassBase
    {
        public BritetoActor actorVictim;
    }

    /// <summary>
    /// A class that holds a struct field: code that copies damageData out and edits it has to
    /// assign it back here.
    /// </summary>
    public class DoDamageData<T> where T : DamageClassBase
    {
        public T damageClass;
        public DamageData damageData;
    }

    /// <summary>
    /// Carries the damage actor, the attacker, and the type and definition hashes of the damage to
    /// stop.
    /// </summary>
    public class StopDamageData
    {
        public BritetoActorDamage actorDamage;
        public BritetoActor actorAttacker;

        public int damageClassTypeHash;
        public int damageDefinitionNameHash;
    }
}
