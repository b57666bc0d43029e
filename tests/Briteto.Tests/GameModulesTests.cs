/*
 * Exercises the game modules over running frames: steering, grounding, jumping and breadcrumbs on
 * characters; interactables and their users; direct, physical and area damage; projectiles;
 * destructibles; the camera manager's blends, shakes, dollies, triggers, freezes, post effects and
 * model viewer; culling groups; goal-state brains; and a few small components. Builders create
 * each object inactive, add components, write serialised private fields through Set, and only then
 * activate it, so Awake and OnEnable run on complete objects. The constructor adds a
 * BritetoBehaviourManager for every test. Tests advance time with Frames and StepUntil and check
 * state between steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.Audio;
using Briteto.ContentLibrary.CameraModule;
using Briteto.ContentLibrary.DamageModule;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.ModelViewerModule;
using UnityEngine;
using Xunit;

namespace Briteto.Tests
{
	// The game modules, joined as a game joins them; fields an asset would give are set directly.
	public class GameModulesTests : EngineTest
	{
		// A game's brain calls UpdateSteering each update.
		public class SteeringBrain : BritetoActorBrainCharacter { public override void UpdateScript() { base.UpdateScript(); UpdateSteering(); } }
		/// <summary>
		/// Checks goal conditions every update, so the state machine can switch to a
		/// higher-priority goal.
		/// </summary>
		public class GoalBrain : BritetoActorBrain { public override void UpdateScript() { base.UpdateScript(); goalStateMachine.CheckConditions(); } }
		/// <summary>
		/// Moves cameraTransform onto the dolly when one is assigned; without a dolly it changes
		/// nothing.
		/// </summary>
		public class Follow : BritetoCameraController { public override void UpdateController() { if (dolly != null) cameraTransform.position = dolly.transform.position; } }
		/// <summary>
		/// A dolly that places the camera but leaves its rotation alone.
		/// </summary>
		public class Dolly : BritetoCameraDolly { public override bool SetsPosition() => true; public override bool SetsRotation() => false; }

		/// <summary>
		/// Keeps each hit response the damage system reports back, so tests can read which victims
		/// were hit, for how much and how they responded.
		/// </summary>
		public class Attacker : BritetoActor
		{
			public readonly List<ActorVictimHitResponse> Responses = new List<ActorVictimHitResponse>();
			public override void OnRespondToVictimDamageTaken(ActorVictimHitResponse response) => Responses.Add(response);
		}

		/// <summary>
		/// Tracks whether the camera manager has started or stopped it. Its id hashes "Blur" the
		/// same way the test's calls do, so they find it.
		/// </summary>
		public class Post : IDynamicPostEffect
		{
			public bool Active;
			public void StartPostEffect() => Active = true;
			public void StopPostEffect() => Active = false;
			public bool IsActive() => Active;
			public int NameId => "Blur".ToHash(true);
			public string NameStringId => "Blur";
		}

		/// <summary>
		/// Logs every culling state change it receives as "band&lt;previous visible&lt;wasVisible".
		/// </summary>
		public class Member : MonoBehaviour, ICullingGroupMember
		{
			public readonly List<string> Log = new List<string>();
			public void SetState(CullingGroupData d, int band, int was, bool visible, bool wasVisible) => Log.Add(band + "<" + was + " " + visible + "<" + wasVisible);
		}

		/// <summary>
		/// Searches each base class in turn, because DeclaredOnly lookup on the runtime type misses
		/// private fields declared higher up. A name found nowhere throws, so a misnamed field
		/// fails the test at once.
		/// </summary>
		static void Set(object o, string name, object value)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(o, value); return; }
			}
			throw new System.MissingFieldException(name);
		}

		static GameObject Make(string name, Vector3 position = default, GameObject parent = null, bool active = true)
		{
			var go = new GameObject(name);
			// Active state is set before parenting; a child made active under an inactive root
			// stays inactive until the root is activated.
			go.SetActive(active);
			// A null parent makes the object a root. With worldPositionStays false, the
			// localPosition set next is relative to the parent.
			go.transform.SetParent(parent?.transform, false);
			go.transform.localPosition = position;
			return go;
		}

		// An actor object, inactive until its body and brain are set; the caller activates it.
		static TActor Actor<TActor, TBody, TBrain>(string name, Vector3 position, System.Action<GameObject> body = null, System.Action<GameObject> brain = null)
			where TActor : BritetoActor where TBody : BritetoActorBody where TBrain : BritetoActorBrain
		{
			// The root stays inactive, so no actor, body or brain script wakes before the caller
			// activates it.
			var root = Make(name, position, active: false);
			var actor = root.AddComponent<TActor>();
			var b = Make("Body", parent: root);
			// The callback runs before the body script is added, so the body's colliders sit in
			// the order the callback adds them; the trigger-first case below relies on that.
			body?.Invoke(b);
			actor.ActorBody = b.AddComponent<TBody>();
			var br = Make("Brain", parent: root);
			brain?.Invoke(br);
			actor.ActorBrain = br.AddComponent<TBrain>();
			return actor;
		}

		static BritetoActorCharacter Character<TBrain>(Vector3 position) where TBrain : BritetoActorBrainCharacter
		{
			// The capsule is raised 1 m so its base sits at the actor's feet on the ground at y =
			// 0.
			var actor = Actor<BritetoActorCharacter, BritetoActorBodyCharacter, TBrain>("Player", position, b =>
			{
				b.AddComponent<Animator>();
				b.AddComponent<Rigidbody>();
				b.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
			});
			// BreadCrumbs is added to the root before activation, so it starts together with the
			// actor.
			actor.gameObject.AddComponent<BreadCrumbs>();
			actor.gameObject.SetActive(true);
			return actor;
		}

		static Attacker Target(Vector3 position, float health)
		{
			// Kinematic, so a target without ground stays where it is placed.
			var actor = Actor<Attacker, BritetoActorBody, BritetoActorBrain>("Target", position, b => { b.AddComponent<Rigidbody>().isKinematic = true; b.AddComponent<BoxCollider>(); });
			actor.gameObject.SetActive(true);
			actor.Health.HealthMax = health;
			actor.Health.HealthCurrent = health;
			return actor;
		}

		/// <summary>
		/// wait false makes the object used on contact, as the auto-use test shows. Each prompt and
		/// use event appends its short name to log; with no log the listeners do nothing.
		/// </summary>
		static InteractableObject Pickup(Vector3 position, List<string> log = null, bool wait = true)
		{
			var actor = Actor<PickupActor, PickupBody, PickupBrain>("Pickup", position, b =>
			{
				b.AddComponent<BoxCollider>().isTrigger = true;
				var use = b.AddComponent<InteractableObject>();
				Set(use, "waitForInteraction", wait);
				foreach (var e in new[] { "show", "use", "hide" })
				{
					var ev = new UnityEngine.Events.UnityEvent();
					// foreach gives each iteration its own e, so every listener logs its own event
					// name.
					ev.AddListener(() => log?.Add(e));
					Set(use, e == "use" ? "OnUse" : e == "show" ? "OnShowUsePrompt" : "OnHideUsePrompt", ev);
				}
			}, br => br.AddComponent<BritetoInputControllerCharacter>());
			actor.gameObject.SetActive(true);
			return actor.GetComponentInChildren<InteractableObject>();
		}

		static InteractableUser User(BritetoActor owner, bool sorted = false)
		{
			// A child of the owner's body, so it moves with the body. It stays inactive until
			// sortedList is set.
			var go = Make("User", parent: owner.ActorBody.gameObject, active: false);
			go.AddComponent<BoxCollider>().isTrigger = true;
			Set(go.AddComponent<InteractableUser>(), "sortedList", sorted);
			go.SetActive(true);
			return go.GetComponent<InteractableUser>();
		}

		static ActorDestructible Crate(Vector3 position)
		{
			DestructiblePhysicsBody pieces = null;
			var actor = Actor<ActorDestructible, ActorBodyDestructible, ActorBrainDestructible>("Crate", position, b =>
			{
				b.AddComponent<MeshRenderer>();
				b.AddComponent<Rigidbody>().isKinematic = true;
				b.AddComponent<BoxCollider>();
				// Two pieces sit at x -0.5 and +0.5 under a Pieces object inside the body. They
				// begin inactive and kinematic until the crate is destroyed.
				pieces = Make("Pieces", parent: b).AddComponent<DestructiblePhysicsBody>();
				for (int i = 0; i < 2; i++)
					pieces.Rigidbodies.Add(Make("Piece", new Vector3(i - 0.5f, 0, 0), pieces.gameObject).AddComponent<Rigidbody>());
			});
			// Assigned after Actor returns but before activation, so the body sees its pieces when
			// it wakes.
			actor.GetActorBody<ActorBodyDestructible>().PhysicsBody = pieces;
			actor.gameObject.SetActive(true);
			return actor;
		}

		/// <summary>
		/// An inactive template holding a trigger sphere; the manager copies it to fill its pools.
		/// </summary>
		static GameObject DamagePrefab<TActor, TBody>() where TActor : BritetoActorDamage where TBody : BritetoActorBodyDamage
		{
			var go = Make(typeof(TActor).Name, active: false);
			var actor = go.AddComponent<TActor>();
			var body = Make("Body", parent: go);
			body.AddComponent<SphereCollider>().isTrigger = true;
			actor.ActorBody = body.AddComponent<TBody>();
			return go;
		}

		/// <summary>
		/// Zap deals 0.1 and Punch 0.25. Blast deals 30 a second while growing from 0.5 to 3 over
		/// 0.5 s, and lasts aoeLifeTime. instances caps how many Blasts can exist at once.
		/// </summary>
		static BritetoDamageManager DamageManager(int instances = 4, float aoeLifeTime = 0f)
		{
			var go = Make("DamageManager", active: false);
			var dm = go.AddComponent<BritetoDamageManager>();
			Set(dm, "damageActorAoEPrefab", DamagePrefab<BritetoActorDamageAoE, BritetoActorBodyDamageAoE>());
			Set(dm, "damageActorPhysicalPrefab", DamagePrefab<BritetoActorDamagePhysical, BritetoActorBodyDamage>());
			Set(dm, "maxAoEDamageInstances", instances);
			Set(dm, "damageClassPhysicalDefinitions", new[] { new DamageClassPhysicalDefinition { definitionName = "Punch", hitReactionType = "Flinch", damageAmount = 0.25f, colliderType = PhysicalColliderPrimitiveType.Sphere, collisionLayerName = "", colliderExtents = Vector3.one } });
			Set(dm, "damageClassRaycastDefinitions", new DamageClassRaycastDefinition[0]);
			Set(dm, "damageClassAoEDefinitions", new[] { new DamageClassAoEDefinition { definitionName = "Blast", hitReactionType = "KnockBack", damageAmountPerSecond = 30f, innerRadius = 0.5f, outerRadius = 3f, growthTime = 0.5f, lifeTime = aoeLifeTime, collisionLayerName = "" } });
			Set(dm, "damageClassDirectDefinitions", new[] { new DamageClassDirectDefinition { definitionName = "Zap", hitReactionType = "Stun", damageAmount = 0.1f } });
			go.SetActive(true);
			// Called only after activation, once the prefabs and definitions are set.
			dm.CreateDamagePoolsAndInstances();
			return dm;
		}

		/// <summary>
		/// Definitions are looked up by name hash, so an unknown name is refused. Returns whether
		/// DoDamage accepted the request.
		/// </summary>
		static bool Damage<T>(T damageClass, BritetoActor attacker, string definition) where T : DamageClassBase
		{
			var data = new DoDamageData<T> { damageClass = damageClass };
			data.damageData.actorAttacker = attacker;
			data.damageData.damageDefinitionNameHash = definition.ToHash(true);
			return BritetoDamageManager.DoDamage(data);
		}

		/// <summary>
		/// Explodes with the named area definition for 0.5 s. A lifetimeFired above zero ends a
		/// flight that hits nothing. Empty particle and audio arrays let firing and exploding play
		/// no effects.
		/// </summary>
		static ProjectileActor Projectile(string aoe, float lifetimeFired = 0f)
		{
			var actor = Actor<ProjectileActor, ProjectileBody, ProjectileBrain>("Projectile", Vector3.zero, b =>
			{
				b.AddComponent<Rigidbody>();
				var sphere = b.AddComponent<SphereCollider>();
				sphere.isTrigger = true;
				sphere.radius = 0.2f;
			}, br => br.AddComponent<ProjectileInputController>());
			Set(actor, "aoeDamageDefinitionName", aoe);
			Set(actor, "maxLifetimeExplode", 0.5f);
			Set(actor, "maxLifetimeFired", lifetimeFired);
			foreach (var n in new[] { "onFire", "onExplode" })
			{
				Set(actor.ActorBody, n + "Particles", new ParticleSystem[0]);
				Set(actor.ActorBody, n + "Audio", new AudioCue[0]);
			}
			actor.gameObject.SetActive(true);
			return actor;
		}

		static BritetoCameraManager CameraManager(Keyframe[] damping)
		{
			var go = Make("CameraManager", active: false);
			var cm = go.AddComponent<BritetoCameraManager>();
			// The curve scales shakes and blends; the tests pass a falling curve or a flat one.
			Set(cm, "dampingCurve", new AnimationCurve { keys = damping });
			go.SetActive(true);
			// Runs after activation, so the manager is awake before it scans the scene.
			cm.InitForCurrentScene();
			return cm;
		}

		static Camera MainCamera()
		{
			var go = new GameObject("Main Camera");
			// The tag is what makes Camera.main find this camera.
			go.tag = "MainCamera";
			return go.AddComponent<Camera>();
		}

		static T Controller<T>(BritetoCameraManager cm, string name, Vector3 position) where T : BritetoCameraController
		{
			var c = Make(name, position).AddComponent<T>();
			// Adding a controller and assigning the camera to it must both succeed; a duplicate
			// name would fail here.
			Assert.True(cm.AddCameraController(c));
			Assert.True(cm.AssignCameraToController(name));
			return c;
		}

		/// <summary>
		/// Every test gets a fresh behaviour manager, which runs the actors' update scripts.
		/// </summary>
		public GameModulesTests() => new GameObject("Managers").AddComponent<BritetoBehaviourManager>();

		[Fact]
		public void CharacterStandsSteersTurnsJumpsAndTeleportsToItsBestBreadcrumb()
		{
			// The box's top face lies at y = 0.
			Make("Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
			var actor = Character<SteeringBrain>(Vector3.zero);
			var crumbs = actor.GetComponent<BreadCrumbs>();
			crumbs.timeBetweenRecordingCrumbs = 0.1f;
			crumbs.minDistanceBetweenCrumbs = 1f;
			crumbs.maxAmountOfCrumbs = 5;
			var body = actor.GetActorBody<BritetoActorBodyCharacter>();
			var brain = actor.GetActorBrain<SteeringBrain>();
			var goal = brain.Target = Make("Goal", new Vector3(0, 0, 10));
			// Three frames let the body settle on the ground. The brain then steers straight at
			// the goal 10 m ahead: full forward, with no turn.
			Frames(3);
			Assert.True(body.IsGrounded);
			Assert.True(brain.BritetoInputControllerCharacter.AxisLeft.y > 0.99f);
			Assert.Equal(1f, body.forwardAmount, 3);
			Assert.Equal(0f, body.Rigidbody.angularVelocity.y, 3);

			// The goal moves to the side, so the body starts turning.
			goal.transform.position = new Vector3(10, 0, 0);
			Frames(1);
			Assert.True(body.Rigidbody.angularVelocity.y > 0);
			brain.BritetoInputControllerCharacter.ButtonJump = true;
			body.CheckJump(brain.BritetoInputControllerCharacter);
			// Jump speed sqrt(2 × 2 × 9.81), about 6.26 m/s, lifts the body 2 m under 9.81
			// gravity, and the body leaves the ground at once.
			Assert.Equal(Mathf.Sqrt(2 * 2f * 9.81f), body.Rigidbody.velocity.y, 3);
			Assert.False(body.IsGrounded);

			// Only the starting crumb exists so far.
			Assert.Single(crumbs.breadCrumbs);
			body.transform.position = new Vector3(0, 0, 3);
			Frames(10);
			// 3.5 is within the 1 m minimum of the crumb at 3, so no crumb is added there; the
			// crumbs end at 0, 3 and 6.
			body.transform.position = new Vector3(0, 0, 3.5f);
			Frames(10);
			body.transform.position = new Vector3(0, 0, 6);
			Frames(10);
			Assert.Equal(3, crumbs.breadCrumbs.Count);
			// Far below the ground, the teleport puts the body back on the latest crumb and uses
			// that crumb up, leaving two.
			body.transform.position = new Vector3(0, -50, 6);
			actor.TeleportBodyToBestCrumb();
			Assert.Equal(new Vector3(0, 0, 6), body.transform.position);
			Assert.Equal(2, crumbs.breadCrumbs.Count);

			// A body whose first collider is a trigger still grounds itself by its capsule.
			var sensing = Actor<BritetoActorCharacter, BritetoActorBodyCharacter, BritetoActorBrainCharacter>("Sensing", new Vector3(5, 0, 0), b =>
			{
				b.AddComponent<Rigidbody>();
				b.AddComponent<BoxCollider>().isTrigger = true;
				b.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
			});
			sensing.gameObject.SetActive(true);
			Frames(1);
			Assert.True(sensing.GetActorBody<BritetoActorBodyCharacter>().IsGrounded);
		}

		[Fact]
		public void InteractableUserPromptsThenUsingAPickupPicksItUpAndDestroysIt()
		{
			var player = Character<BritetoActorBrainCharacter>(new Vector3(0, 0, -5));
			var user = User(player);
			var log = new List<string>();
			var pickup = Pickup(new Vector3(0, 0.5f, 0), log);
			// At 5 m the user's trigger doesn't reach the pickup.
			Frames(3);
			Assert.False(user.CanInteract);
			player.ActorBody.transform.position = new Vector3(0, 0, -0.5f);
			Frames(3);
			Assert.True(user.CanInteract);
			player.ActorBody.transform.position = new Vector3(0, 0, -5f);
			Frames(3);
			Assert.False(user.CanInteract);
			player.ActorBody.transform.position = new Vector3(0, 0, -0.5f);
			// Leaving and coming back logs hide and then show again.
			Frames(3);

			// The pickup is still present right after Use; it goes once later frames run.
			user.GetClosestWaitingInteractableObject<InteractableObject>().Use(player);
			Assert.True(pickup != null);
			Frames(5);
			Assert.Equal("show hide show use", string.Join(" ", log));
			// Unity's overloaded == reports the destroyed pickup as null.
			Assert.True(pickup == null);
			Assert.False(user.CanInteract);
		}

		[Fact]
		public void ProjectileFiresHitsExplodesWithAreaDamageAndFinishes()
		{
			DamageManager();
			var shooter = Target(new Vector3(0, 0, -10), 1f);
			var victim = Target(new Vector3(0, 0, 5), 100f);
			var projectile = Projectile("Blast");
			Frames(2);
			Assert.Equal(ProjectileState.NotFired, projectile.State);
			// Fired from z 2 at 10 m/s along +z, with the shooter recorded as its owner.
			projectile.FireProjectile(new Vector3(0, 0.5f, 2), Quaternion.identity, new Vector3(0, 0, 10), Vector3.zero, shooter);
			Frames(2);
			Assert.Equal(ProjectileState.Fired, projectile.State);
			Assert.Equal(new Vector3(0, 0.5f, 2), projectile.ActorBody.transform.position);
			Assert.Equal(new Vector3(0, 0, 10), projectile.ActorBody.Rigidbody.velocity);

			// The stand-in moves no bodies: carry it onto the victim as its flight would.
			projectile.ActorBody.transform.position = new Vector3(0, 0.5f, 4.6f);
			// Touching the victim makes it explode.
			Frames(2);
			Assert.Equal(ProjectileState.Exploded, projectile.State);
			Frames(10);
			Assert.True(victim.Health.HealthCurrent < 100f);
			// Area damage to the victim reports back to the shooter.
			Assert.Contains(shooter.Responses, r => r.actorVictim == victim);
			StepUntil(() => projectile == null, 5f);
			// With a 0.5 s explode lifetime, the projectile is gone well within 1.5 s of game
			// time.
			Assert.True(Time.time < 1.5f);
		}

		[Fact]
		public void DamageManagerDealsDirectPhysicalAndGrowingAreaDamageAndTellsTheAttacker()
		{
			DamageManager();
			var attacker = Target(new Vector3(0, 0, -20), 1f);
			var victim = Target(new Vector3(0, 0, 0), 100f);
			Frames(1);
			Assert.True(Damage(new DamageClassDirect { actorVictim = victim }, attacker, "Zap"));
			Frames(1);
			Assert.Equal(99.9f, victim.Health.HealthCurrent, 3);
			// A Punch sphere spawned 1 m up overlaps the victim and takes 0.25: 99.9 - 0.25 =
			// 99.65.
			Assert.True(Damage(new DamageClassPhysical { spawnPosition = new Vector3(0, 1, 0), autoDestroy = true }, attacker, "Punch"));
			Frames(3);
			Assert.Equal(99.65f, victim.Health.HealthCurrent, 3);
			// Responses arrive in hit order and carry the damage actually dealt.
			Assert.Equal(new[] { 0.1f, 0.25f }, attacker.Responses.ConvertAll(r => r.damageTaken));

			// The area grows from 0.5 to 3 over 0.5 s and deals 30 a second while the victim is inside.
			Assert.True(Damage(new DamageClassAoE { spawnPosition = new Vector3(0, 0.5f, 2.5f) }, attacker, "Blast"));
			var radii = new List<float>();
			// The only area body in the scene is the Blast just spawned.
			var aoe = Object.FindObjectOfType<BritetoActorBodyDamageAoE>().GetComponent<SphereCollider>();
			for (int i = 0; i < 40; i++) { Frames(1); radii.Add(aoe.radius); }
			Assert.True(radii[0] < 1f);
			Assert.Equal(3f, radii[radii.Count - 1], 3);
			// About 30 a second while the victim, 2.5 m away, is inside the growing sphere.
			Assert.InRange(99.65f - victim.Health.HealthCurrent, 4f, 8f);
			// With a lifetime of 0 the area is back in its pool, inactive, by the end.
			Assert.False(aoe.gameObject.activeInHierarchy);
		}

		[Fact]
		public void DestructibleTakesDamageToZeroAndFreesItsPiecesAwayFromTheAttacker()
		{
			DamageManager();
			var attacker = Target(new Vector3(0, 0, -5), 1f);
			var crate = Crate(Vector3.zero);
			ActorDestructible destroyed = null;
			crate.OnDestroyedEvent += a => destroyed = a;
			var body = crate.GetActorBody<ActorBodyDestructible>();
			var piece = body.PhysicsBody.Rigidbodies[0];
			Frames(2);
			// Pieces stay hidden, and the whole crate renders, until it is destroyed.
			Assert.False(piece.gameObject.activeSelf);
			Assert.True(body.Renderer.enabled);

			Assert.True(Damage(new DamageClassDirect { actorVictim = crate }, attacker, "Zap"));
			Frames(1);
			// Crate health starts at 1, so one Zap leaves 0.9.
			Assert.Equal(0.9f, crate.Health.HealthCurrent, 3);
			Assert.Null(destroyed);
			Assert.Equal(new[] { VictimHitResponseType.FullDamage }, attacker.Responses.ConvertAll(r => r.victimResponseTypeHash));
			// Nine more Zaps bring health to about zero and raise OnDestroyedEvent.
			for (int i = 0; i < 9; i++) { Damage(new DamageClassDirect { actorVictim = crate }, attacker, "Zap"); Frames(1); }
			Assert.True(crate.Health.HealthCurrent <= 0.0001f);
			Assert.Same(crate, destroyed);
			Frames(2);
			Assert.True(crate.HasBeenDestroyed());
			Assert.False(body.Renderer.enabled || body.Collider.enabled);
			Assert.True(piece.gameObject.activeSelf && !piece.isKinematic);
			// A freed piece flies along +z, away from the damaging actor at z -5.
			Assert.Equal(new Vector3(0, 0, 8), piece.velocity);
		}

		[Fact]
		public void CameraManagerActivatesBlendsShakesUsesDolliesSwitchesOnTriggerAndTheModelViewerOrbits()
		{
			var cam = MainCamera().transform;
			// Shakes fall off from full strength to nothing over 0.5 s.
			var cm = CameraManager(new[] { new Keyframe(0, 1), new Keyframe(0.5f, 0) });
			var a = Controller<Follow>(cm, "CamA", new Vector3(0, 5, 0));
			Controller<Follow>(cm, "CamB", new Vector3(10, 5, 0));
			// A controller that is already added is refused.
			Assert.False(cm.AddCameraController(a));
			Assert.True(cm.ActivateCameraController("CamA"));
			Frames(2);
			Assert.Equal(new Vector3(0, 5, 0), cam.position);

			cm.ActivateCameraController("CamB", 1f);
			Frames(30);
			// Halfway through the 1 s blend, the camera lies between CamA and CamB.
			Assert.InRange(cam.position.x, 3f, 7f);
			Frames(32);
			Assert.Equal(new Vector3(10, 5, 0), cam.position);
			Assert.Equal("CamB", cm.GetCurrentCameraControllerInstanceName());

			cm.ShakeCamera(new Vector3(0.5f, 0, 0));
			Frames(1);
			// The shake pushes the camera off its place at once, then fades back.
			Assert.True(cam.position.x > 10.2f);
			Frames(40);
			Assert.Equal(new Vector3(10, 5, 0), cam.position);

			Make("Dolly", new Vector3(3, 3, 3)).AddComponent<Dolly>();
			// The manager finds the new dolly without being told about it.
			Assert.Equal(1, cm.GetNumDollies());
			// The dolly closest to the origin goes to CamB, whose Follow then moves the camera
			// onto it.
			cm.AssignClosestDollyToController("CamB", Vector3.zero);
			Frames(1);
			Assert.Equal(new Vector3(3, 3, 3), cam.position);

			var post = new Post();
			Assert.True(cm.RegisterDynamicPostEffect(post));
			cm.StartPostEffect("Blur".ToHash(true));
			Assert.True(post.Active);
			cm.StopPostEffect("Blur".ToHash(true));
			Assert.False(post.Active);

			// Players need the input manager before AssignPlayerIndex.
			new GameObject("Input").AddComponent<BritetoInputManager>();
			var player = Character<BritetoActorBrainCharacter>(new Vector3(0, 0, -10));
			player.AssignPlayerIndex(0);
			a.SetTargetActor(player);
			var trigger = Make("Trigger", active: false);
			trigger.AddComponent<BoxCollider>().isTrigger = true;
			// The trigger stays inactive until its controller list is set. When the player enters,
			// CamA is activated.
			Set(trigger.AddComponent<BritetoCameraTrigger>(), "cameraControllerNames", new List<string> { "CamA" });
			trigger.SetActive(true);
			Frames(2);
			// At z -10 the player is outside the trigger, so CamB stays current.
			Assert.Equal("CamB", cm.GetCurrentCameraControllerInstanceName());
			player.ActorBody.transform.position = Vector3.zero;
			Frames(2);
			Assert.Equal("CamA", cm.GetCurrentCameraControllerInstanceName());

			// The model viewer orbits its target and dollies out from the player's axes.
			Controller<CameraControllerModelViewer>(cm, "MV", Vector3.zero).SetTargetActor(player);
			cm.ActivateCameraController("MV");
			Frames(2);
			// The model viewer starts 5 m from its target.
			Assert.Equal(5f, (cam.position - player.ActorBody.transform.position).magnitude, 3);
			var input = Rewired.ReInput.players.GetPlayer(0);
			input.SetAxis(ModelViewerInputActions.OrbitCameraHorizontal, 1f);
			input.SetAxis(ModelViewerInputActions.DollyCameraZ, -1f);
			Frames(60);
			input.SetAxis(ModelViewerInputActions.OrbitCameraHorizontal, 0f);
			input.SetAxis(ModelViewerInputActions.DollyCameraZ, 0f);
			// A minute of full orbit input turns the camera about 120 degrees, and dollying out
			// moves it to about 5.25 m.
			Assert.InRange(cam.eulerAngles.y, 115f, 125f);
			Assert.Equal(5.25f, (cam.position - player.ActorBody.transform.position).magnitude, 1);
		}

		[Fact]
		public void CullingGroupReportsDistanceBandAndVisibilityChanges()
		{
			var camera = MainCamera();
			var group = new CullingGroupData();
			// Band 0 lies within 5 m, band 1 between 5 and 20 m.
			Set(group, "boundingDistances", new[] { 5f, 20f });
			Set(group, "useVisibilityCulling", true);
			group.Initialise();
			group.SetDistanceReferencePoint(camera.transform);
			group.SetVisibilityReferencePoint(camera);
			var member = new GameObject("M").AddComponent<Member>();
			group.AddToCullingGroup(member.gameObject, new Vector3(0, 0, 3), 0.5f);
			// An object without an ICullingGroupMember component is not added.
			group.AddToCullingGroup(new GameObject("not a member"), new Vector3(0, 0, 3), 0.5f);
			Assert.Equal(1, group.GroupMemberCount);
			Frames(2);
			group.Update();
			// Adding an existing member again moves its sphere instead of adding a second entry.
			group.AddToCullingGroup(member.gameObject, new Vector3(0, 0, 10), 0.5f);
			Frames(2);
			group.AddToCullingGroup(member.gameObject, new Vector3(0, 0, -10), 0.5f);
			Frames(2);
			// Only changes are reported: the move to 10 m changes the band from 0 to 1, and the
			// move behind the camera changes only visibility.
			Assert.Equal(new[] { "1<0 True<True", "1<1 False<True" }, member.Log);
		}

		[Fact]
		public void SteeringSlowsWhenArrivingAndTurnsAsideFromAnObstacle()
		{
			var actor = Character<SteeringBrain>(Vector3.zero);
			var brain = actor.GetActorBrain<SteeringBrain>();
			var goal = brain.Target = Make("Goal", new Vector3(0, 0, 1));
			Frames(2);
			// With the goal 1 m ahead, arrival halves the forward axis to 0.5.
			Assert.Equal(new Vector2(0, 0.5f), brain.BritetoInputControllerCharacter.AxisLeft);
			goal.transform.position = new Vector3(0, 0, 10);
			// A wall turned 30 degrees lies between the actor and the goal.
			var wall = Make("Wall", new Vector3(0.5f, 0.5f, 1.2f));
			wall.AddComponent<BoxCollider>().size = new Vector3(4, 2, 0.2f);
			wall.transform.rotation = Quaternion.Euler(0, 30, 0);
			Frames(1);
			var axis = brain.BritetoInputControllerCharacter.AxisLeft;
			// Steering turns to negative x while still moving forward.
			Assert.True(axis.x < -0.1f && axis.y > 0f, axis.ToString());
		}

		[Fact]
		public void GoalStatesRunByPriorityAndThePreemptedOneIsExited()
		{
			var brain = new GameObject("Brain").AddComponent<GoalBrain>();
			var log = new List<string>();
			bool alarmed = false;
			IEnumerator Loop() { while (true) yield return null; }
			// A lower number wins: alarm (1) preempts idle (2) while alarmed, and idle runs
			// whenever nothing else applies.
			var idle = new BritetoActorBrain.GoalState(null, 2, a => true, Loop, () => log.Add("idle exit"));
			var alarm = new BritetoActorBrain.GoalState(null, 1, a => alarmed, Loop, () => log.Add("alarm exit"));
			brain.AddGoalState(idle);
			brain.AddGoalState(alarm);
			Frames(2);
			Assert.True(brain.IsRunningGoalState(idle));
			alarmed = true;
			Frames(2);
			Assert.True(brain.IsRunningGoalState(alarm));
			alarmed = false;
			// When the alarm ends, alarm is exited and idle resumes.
			Frames(1);
			Assert.True(brain.IsRunningGoalState(idle));
			// At priority 0 idle outranks alarm, so the alarm no longer preempts it and nothing
			// more is exited.
			idle.Priority = 0;
			alarmed = true;
			Frames(2);
			Assert.True(brain.IsRunningGoalState(idle));
			Assert.Equal(new[] { "idle exit", "alarm exit" }, log);
		}

		[Fact]
		public void AutoUsedInteractablesAreUsedOnContactAndASortedUserListsTheNearestFirst()
		{
			var player = Character<BritetoActorBrainCharacter>(new Vector3(0, 0, -5));
			var user = User(player, sorted: true);
			var log = new List<string>();
			var far = Pickup(new Vector3(0.9f, 0.5f, 0));
			// An auto-used pickup is used and destroyed on contact, and never enters the user's
			// list.
			var auto = Pickup(new Vector3(0, 0.5f, 0.8f), log, wait: false);
			var near = Pickup(new Vector3(-0.6f, 0.5f, 0));
			Frames(2);
			player.ActorBody.transform.position = Vector3.zero;
			Frames(5);
			Assert.Equal(new[] { "use" }, log);
			Assert.True(auto == null);
			// The sorted list puts the nearer pickup (0.6 m) before the farther one (0.9 m).
			Assert.Equal(new[] { near, far }, user.InteractableObjectList);
			Assert.Same(near, user.GetClosestInteractableObject<InteractableObject>());
		}

		[Fact]
		public void ProjectileIgnoresItsShooterAndOnTimeoutFinishesWithoutDamageHandingItselfBack()
		{
			DamageManager();
			var shooter = Target(new Vector3(0, 0, 5), 10f);
			var projectile = Projectile("Blast", lifetimeFired: 0.2f);
			GameObject handed = null;
			projectile.onFinishedDelegate = go => handed = go;
			Frames(1);
			// Fired from inside the shooter's own box, the projectile ignores that contact and
			// stays Fired.
			projectile.FireProjectile(new Vector3(0, 0.5f, 5), Quaternion.identity, Vector3.forward, Vector3.zero, shooter);
			Frames(5);
			Assert.Equal(ProjectileState.Fired, projectile.State);
			// Once the 0.2 s flight lifetime ends, the projectile finishes without exploding and
			// calls onFinishedDelegate.
			StepUntil(() => handed != null, 5f);
			Assert.Equal(ProjectileState.Finished, projectile.State);
			Assert.Same(projectile.gameObject, handed);
			Frames(2);
			// With a delegate set, the finished projectile is handed over rather than destroyed.
			Assert.True(projectile != null);
			Assert.Equal(10f, shooter.Health.HealthCurrent);
		}

		[Fact]
		public void DamageManagerRefusesUnknownDefinitionsAndEmptyPoolsAndSparesTheAttacker()
		{
			// A pool of one area instance, each lasting 0.2 s.
			DamageManager(instances: 1, aoeLifeTime: 0.2f);
			var attacker = Target(Vector3.zero, 10f);
			var victim = Target(new Vector3(2, 0, 0), 10f);
			Frames(1);
			Assert.False(Damage(new DamageClassDirect { actorVictim = victim }, attacker, "Nope"));
			Assert.True(Damage(new DamageClassAoE { spawnPosition = Vector3.zero }, attacker, "Blast"));
			// The only area instance is busy, so a second Blast is refused.
			Assert.False(Damage(new DamageClassAoE { spawnPosition = Vector3.zero }, attacker, "Blast"));
			Assert.Equal(3f, Object.FindObjectOfType<BritetoActorBodyDamageAoE>().GetComponent<SphereCollider>().radius);
			Frames(20);
			// The damaging actor at the centre of its own blast takes no damage.
			Assert.Equal(10f, attacker.Health.HealthCurrent);
			Assert.InRange(victim.Health.HealthCurrent, 3.5f, 9.5f);
			// After its lifetime the instance is back in the pool, so a new Blast is accepted.
			Assert.True(Damage(new DamageClassAoE { spawnPosition = Vector3.zero }, attacker, "Blast"));
		}

		[Fact]
		public void DestructibleExplodesOnDirectDestroyRebuildsOnHealthResetAndCanBeInvulnerable()
		{
			DamageManager();
			var attacker = Target(new Vector3(0, 0, -5), 1f);
			var crate = Crate(Vector3.zero);
			var pieces = crate.GetActorBody<ActorBodyDestructible>().PhysicsBody.Rigidbodies;
			Frames(2);
			// An explosion at the origin pushes the two pieces apart along x.
			crate.DirectDestroy(ForceDescription.Explosion(10f, 5f, Vector3.zero));
			Frames(2);
			Assert.True(crate.HasBeenDestroyed());
			Assert.True(pieces[0].velocity.x < 0 && pieces[1].velocity.x > 0);

			// Resetting health rebuilds the crate: pieces become inactive and kinematic again at
			// their starting local positions.
			crate.Health.Reset();
			Frames(2);
			Assert.False(crate.HasBeenDestroyed());
			Assert.True(!pieces[0].gameObject.activeSelf && pieces[0].isKinematic);
			Assert.Equal(new Vector3(-0.5f, 0, 0), pieces[0].transform.localPosition);

			// Healing is capped at the maximum of 1.
			crate.Health.TakeHealth(-5f);
			Assert.Equal(1f, crate.Health.HealthCurrent);
			// With takesDamage off, Zap changes nothing and the response is NoDamage.
			Set(crate, "takesDamage", false);
			Damage(new DamageClassDirect { actorVictim = crate }, attacker, "Zap");
			Frames(1);
			Assert.Equal(1f, crate.Health.HealthCurrent);
			Assert.Equal(VictimHitResponseType.NoDamage, attacker.Responses[0].victimResponseTypeHash);
			// Direct TakeHealth calls ignore takesDamage and can take health below zero: 1 - 2 - 2
			// = -1.
			crate.Health.TakeHealth(2f);
			crate.Health.TakeHealth(2f);
			Assert.Equal(-1f, crate.Health.HealthCurrent);
		}

		[Fact]
		public void CameraManagerRefusesUnknownControllersFreezesOnRequestAndClampsShake()
		{
			var cam = MainCamera().transform;
			var cm = CameraManager(new[] { new Keyframe(0, 1), new Keyframe(1, 1) });
			var a = Controller<Follow>(cm, "CamA", new Vector3(0, 5, 0));
			Assert.False(cm.ActivateCameraController("Nope"));
			Assert.False(cm.AssignCameraToController("Nope"));
			Assert.True(cm.ActivateCameraController("CamA"));
			Frames(1);
			// Controller updates are frozen for 0.5 s, so the camera stays put while CamA moves.
			cm.StopControllerUpdates(0.5f);
			a.transform.position = new Vector3(1, 5, 0);
			Frames(10);
			Assert.Equal(new Vector3(0, 5, 0), cam.position);
			cm.ResumeControllerUpdates();
			Frames(1);
			Assert.Equal(new Vector3(1, 5, 0), cam.position);
			// A 0.1 s freeze ends within the eight frames, so the camera catches up.
			cm.StopControllerUpdates(0.1f);
			a.transform.position = new Vector3(2, 5, 0);
			Frames(8);
			Assert.Equal(new Vector3(2, 5, 0), cam.position);

			// The shake is clamped: a request of 5 moves the camera only 1 along x.
			cm.ShakeCamera(new Vector3(5, 0, 0));
			Frames(1);
			Assert.Equal(new Vector3(3, 5, 0), cam.position);
		}

		[Fact]
		public void SmallComponentsBlinkFaceTheCameraPickMaterialsMeasureAndPlayCues()
		{
			var cam = MainCamera();
			cam.transform.rotation = Quaternion.Euler(0, 90, 0);
			var face = new GameObject("Face").AddComponent<AlwaysFaceCamera>();
			var skin = Make("Blink").AddComponent<SkinnedMeshRenderer>();
			skin.gameObject.AddComponent<BlendShapeBlink>();
			float closed = 0;
			// The blink closes blend shape 1 above 50 at some point within ten frames, while shape
			// 0 stays at 0.
			for (int i = 0; i < 10; i++) { Frames(1); closed = Mathf.Max(closed, skin.GetBlendShapeWeight(1)); }
			Assert.True(closed > 50f);
			Frames(20);
			Assert.Equal(0f, skin.GetBlendShapeWeight(0));
			// The facing object takes on the camera's forward and up, both turned 90 degrees.
			Assert.True((face.transform.forward - cam.transform.forward).magnitude < 1e-3f && (face.transform.up - cam.transform.up).magnitude < 1e-3f);

			var rr = Make("RR", active: false);
			var randomise = rr.AddComponent<RandomiseRendererMaterials>();
			var renderer = rr.AddComponent<MeshRenderer>();
			// Two material slots, of which only slot 1 belongs to a group.
			renderer.sharedMaterials = new Material[2];
			var m1 = new Material(Shader.Find("a"));
			var m2 = new Material(Shader.Find("b"));
			Set(randomise, "materialSelection", new[] { m1, m2 });
			Set(randomise, "rendererGroups", new[] { new RandomiseRendererMaterials.RendererGroup { MaterialIndex = 1, Renderers = new Renderer[] { renderer } } });
			Set(randomise, "randomiseOnEnabled", true);
			// Activation randomises the group's slot to one of the two materials.
			rr.SetActive(true);
			Assert.Contains(renderer.sharedMaterials[1], new[] { m1, m2 });
			// Index 5 gives m2 in slot 1 and leaves slot 0 unset.
			randomise.SelectMaterialForAllGroups(5);
			Assert.Equal(new[] { null, m2 }, renderer.sharedMaterials);

			var rail = Make("Rail", new Vector3(3, 4, 0)).AddComponent<RailNode>();
			Assert.Equal(5f, rail.CalculateDistanceToPoint(Vector3.zero));
			// Returns the distance worked out by the previous call.
			Assert.Equal(5f, rail.GetDistanceToPoint());

			CameraManager(new[] { new Keyframe(0, 1) });
			var label = Make("Helper").AddComponent<UnityEngine.UI.Text>();
			label.gameObject.AddComponent<CameraTransformHelper>();
			Frames(2);
			// The helper shows the camera's yaw and pitch; this camera faces yaw 90.
			Assert.Contains("90.00, 0.00 (E)", label.text);

			// Starts the audio manager with two sources.
			Make("Audio").AddComponent<BritetoAudioManager>().Initialise(2);
			var cue = ScriptableObject.CreateInstance<AudioCue>();
			cue.soundClips = new[] { new AudioClip { length = 1f } };
			cue.spatialBlend = 0f;
			var cues = new GameObject("Animated").AddComponent<AnimationAudioCue>();
			cues.PlayAudioEvent(cue);
			// The pooled source that received the cue's clip.
			var source = System.Array.Find(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null);
			Assert.True(source.isPlaying);
			// Pausing the cues stops the source that is playing.
			cues.SetAnimationAudioCuesPaused(true);
			Assert.False(source.isPlaying);
		}
	}
}
