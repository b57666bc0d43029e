/*
 * Turns stick input into rigidbody motion for a character body. On each managed update,
 * UpdateScript fetches the input controller through the parent actor's brain. UpdateMovement
 * converts the left axis into a local move vector, probes the ground and applies air steering,
 * ApplyExtraTurnRotation spins the body about Y, and UpdateAnimator, empty here, receives the
 * result. While grounded, OnAnimatorMove lets animator root motion set horizontal velocity;
 * CheckJump and unpausing overwrite velocity directly. IsGrounded, groundNormal and groundPosition
 * are refreshed by CheckGroundStatus and read by the turn, jump, root-motion and stick-to-ground
 * steps.
 */
using UnityEngine;

using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.Audio;

namespace Briteto.ContentLibrary
{
    public class BritetoActorBodyCharacter : BritetoActorBody
    {
        [SerializeField]
        protected float movingTurnSpeed = 360;
        [SerializeField]
        protected float stationaryTurnSpeed = 180;
        [SerializeField]
        protected float airTurnSpeed = 90;
        [SerializeField]
        protected float moveSpeedMultiplier = 1f;
        [SerializeField]
        protected float airSpeed = 0.2f;
        [SerializeField]
        protected float snapToGroundSpeed = 25f;
        [SerializeField]
        protected float jumpHeight = 2f;

        protected float turnAmount;
        protected Vector3 groundNormal;
        protected Vector3 groundPosition;

        [SerializeField, Tooltip( "Which layers do we want to detect when checking for ground" )]
        protected LayerMask checkGroundLayerMask = Physics.AllLayers;
        [HideInInspector] public float forwardAmount;

        private Vector3 cachedMovement;

        public CapsuleCollider CapsuleCollider => myCollider as CapsuleCollider;
        public SkinnedMeshRenderer SkinnedMeshRenderer => myRenderer as SkinnedMeshRenderer;

        protected Vector3 GroundNormal => groundNormal;

        protected FootstepCue footstepCue;

        protected override void Initialise()
        {
            base.Initialise();

            // base.Initialise has already filled myCollider and myRenderer from any Collider or
            // Renderer, so these calls assign only when nothing was found; CapsuleCollider and
            // SkinnedMeshRenderer are null if the component found first is another kind.
            PopulateCollider<CapsuleCollider>();
            PopulateRenderer<SkinnedMeshRenderer>();

            cachedMovement = Vector3.zero;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected virtual void Start()
        {
            // Registers with the behaviour manager at priority 1000, while brains register at 500;
            // UpdateScript is driven through this registration.
            BritetoBehaviourManager.AddUpdate( this, 1000 );

            if( Rigidbody != null )
            {
                // Freezing X and Z rotation leaves only yaw free, which ApplyExtraTurnRotation
                // drives through angularVelocity.
                Rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }

            if( Animator != null && hideAnimatorWarnings == true )
            {
                Animator.logWarnings = false;
            }

            footstepCue = GetComponent<FootstepCue>();
        }

        protected BritetoActor cachedParentActor;

        public override void UpdateScript()
        {
            // The parent actor is looked up once and cached; RefreshCachedParentActor clears it so
            // the next update searches again.
            if( cachedParentActor == null )
            {
                cachedParentActor = GetParentActor<BritetoActorCharacter>();
            }

            BritetoInputControllerCharacter britetoInputController = cachedParentActor.GetActorBrain<BritetoActorBrainCharacter>().GetInputController<BritetoInputControllerCharacter>();
            Vector3 move = UpdateMovement( britetoInputController );
            ApplyExtraTurnRotation();

            UpdateAnimator( move, britetoInputController );
        }

        public void RefreshCachedParentActor()
        {
            cachedParentActor = null;
        }

        public override void SetPaused( bool isPause, int pauseType )
        {
            Rigidbody rBody = GetComponent<Rigidbody>();

            if( rBody != null )
            {
                if( isPause )
                {
                    // pauseCount is read before base.SetPaused runs, so velocity is captured only
                    // when the count is still zero, while every unpause writes the stored velocity
                    // back.
                    if( pauseCount == 0 )
                    {
                        cachedMovement = rBody.velocity;
                    }
                }
                else
                {
                    rBody.velocity = cachedMovement;
                }
            }

            base.SetPaused( isPause, pauseType );
        }

        public virtual void ApplyAirControl( BritetoInputControllerCharacter inputController )
        {
            if( !IsGrounded )
            {
                Vector3 move;
                move.x = inputController.AxisLeft.x;
                move.y = 0;
                move.z = inputController.AxisLeft.y;
                // Input longer than 1 is clamped: (1, 1) has length 1.414 and becomes (0.707,
                // 0.707).
                if( move.magnitude > 1 )
                {
                    move.Normalize();
                }

                move *= airSpeed;

                move.y = 0;

                Debug.DrawLine( transform.position, transform.position + ( move * 100 ) );

                // Unlike UpdateMovement, the input here stays in world axes. MoveTowards moves the
                // current velocity at most 3 × deltaTime per frame toward the target, and then the
                // vertical component is restored so gravity is untouched.
                move = Vector3.MoveTowards( Rigidbody.velocity, move, Time.deltaTime * 3 );
                move.y = Rigidbody.velocity.y;
                Rigidbody.velocity = move;
            }
        }

        public virtual Vector3 UpdateMovement( BritetoInputControllerCharacter inputController, bool checkGround = true )
        {
            Vector3 move;
            move.x = inputController.AxisLeft.x;
            move.y = 0;
            move.z = inputController.AxisLeft.y;
            if( move.magnitude > 1 ) { move.Normalize(); }

            // Treats the input as a world direction and converts it to body space: with the body
            // facing world +Z, input (1, 0) stays (1, 0, 0).
            move = transform.InverseTransformDirection( move );

            if( checkGround == true )
            {
                CheckGroundStatus();

                // Projecting on the ground normal tilts the move along slopes; with no ground hit
                // the normal is Vector3.up, which removes only the y component, already 0.
                move = Vector3.ProjectOnPlane( move, groundNormal );
            }

            // turnAmount is in radians: local (1, 0, 0) gives atan2(1, 0) = π/2 ≈ 1.571 and
            // forwardAmount 0, a pure sideways turn.
            turnAmount = Mathf.Atan2( move.x, move.z );
            forwardAmount = move.z;

            ApplyAirControl( inputController );

            return move;
        }

        public virtual void CheckJump( BritetoInputControllerCharacter inputController )
        {
            // Example: jumpHeight 2 with gravity -9.81 gives sqrt(39.24) ≈ 6.26 m/s upward, and
            // the horizontal velocity is kept.
            if( IsGrounded && inputController.ButtonJump )
            {
                // We don't have a convenient evaluator to just apply Jump controls, so we are calculating a jump speed to achieve approximately the same jump height
                float vertJumpSpeed = Mathf.Sqrt( 2 * jumpHeight * -Physics.gravity.y );
                Vector3 v = GetComponent<Rigidbody>().velocity;
                v.y = vertJumpSpeed;
                Rigidbody.velocity = v;

                // Clearing IsGrounded and root motion at once stops OnAnimatorMove from
                // overwriting the new upward velocity.
                IsGrounded = false;
                Animator.applyRootMotion = false;
            }
        }

        protected virtual void UpdateAnimator( Vector3 move, BritetoInputControllerCharacter inputController )
        {
        }

        protected virtual void ResetAnimatorVariables()
        {
            // Zeroes the locomotion and jump parameters; Animator is dereferenced without a check,
            // so it must be present.
            Animator.SetFloat( "Vertical", 0 );
            Animator.SetFloat( "Horizontal", 0 );
            Animator.SetFloat( "InputMagnitude", 0 );
            Animator.SetFloat( "RawInputAngle", 0 );
            Animator.SetBool( "IsJump", false );
        }

        protected virtual void ApplyExtraTurnRotation()
        {
            if( Rigidbody )
            {
                float turnSpeed = 0.0f;

                if( IsGrounded )
                {
                    // Mathf.Lerp clamps forwardAmount to 0–1: at 0.5 the speed is 180 + 0.5 × 180
                    // = 270, and backward input gets the stationary 180.
                    turnSpeed = Mathf.Lerp( stationaryTurnSpeed, movingTurnSpeed, forwardAmount );
                }
                else
                {
                    turnSpeed = airTurnSpeed;
                }

                // Example: turnAmount 1.571, turnSpeed 270 and deltaTime 0.02 give a yaw rate of
                // about 8.48; the rate is replaced each update, not accumulated.
                Rigidbody.angularVelocity = new Vector3( 0, turnAmount * turnSpeed * Time.deltaTime, 0.0f );
            }
        }

        public virtual void OnAnimatorMove()
        {
            // The deltaTime guard avoids dividing by zero when time is stopped. Root-motion
            // displacement becomes velocity: 0.05 m over 0.02 s with multiplier 1 gives 2.5 m/s,
            // and the rigidbody's vertical speed is kept.
            if( Rigidbody && IsGrounded && Time.deltaTime > 0 )
            {
                // The animator is driving root motion. 
                Vector3 v = ( Animator.deltaPosition * moveSpeedMultiplier ) / Time.deltaTime;
                v.y = Rigidbody.velocity.y;
                Rigidbody.velocity = v;
            }
        }

        protected virtual void CheckGroundStatus()
        {
            RaycastHit hitInfo;

            // Requires a CapsuleCollider. With radius 0.5 the cast starts 0.5 above the pivot with
            // a 0.25 sphere and travels 0.5 down, so ground up to 0.25 below the pivot counts;
            // trigger colliders are ignored.
            float radius = CapsuleCollider.radius;
            
            if( Physics.SphereCast( transform.position + Vector3.up * radius, radius / 2, Vector3.down, out hitInfo, radius, checkGroundLayerMask, QueryTriggerInteraction.Ignore ) )
            {
                groundNormal = hitInfo.normal;
                groundPosition = hitInfo.point;
                IsGrounded = true;
                if( footstepCue )
                {
                    // The physic material of the hit collider is handed to the footstep component,
                    // and it is set to null while airborne.
                    footstepCue.currentGround = hitInfo.collider.material;
                }
            }
            else
            {
                IsGrounded = false;
                groundNormal = Vector3.up;
                if( footstepCue )
                {
                    footstepCue.currentGround = null;
                }
            }
        }

        protected virtual void ApplyStickToGround()
        {
            if( IsGrounded )
            {
                // Adds vertical velocity in proportion to the height gap: standing 0.04 above the
                // hit point with snapToGroundSpeed 25 adds -1 m/s.
                Vector3 add = Vector3.up * ( groundPosition.y - transform.position.y );
                Rigidbody.velocity += ( add * snapToGroundSpeed );
            }
        }
    }
}
