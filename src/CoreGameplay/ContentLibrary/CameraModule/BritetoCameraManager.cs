using System.Collections.Generic;
using UnityEngine;
namespace Briteto.ContentLibrary.CameraModule
{
    public class BritetoCameraManager : Singleton<BritetoCameraManager>
    {
        public const string MAIN_CAMERA_TAG = "MainCamera";

        [Header("Decimal Place Settings")]
        [SerializeField] [Range(-1, 5)] protected int positionDecimalDigits = -1;
        [SerializeField] [Range(-1, 5)] protected int rotationDecimalDigits = -1;
        [SerializeField] [Range(-1, 5)] protected int fieldOfViewDecimalDigits = -1;

        [Header("Shake Settings")]
        [SerializeField] private float maxShakeOffset = 1;

        [SerializeField]
        [Tooltip("A BritetoCameraController prefab must be added here for it to be accessible from the CameraManager")]
        private List<GameObject> CameraControllerPrefabs;

        [SerializeField]
        [Tooltip("A Camera prefab must be added here for it to be accessible from the CameraManager")]
        private List<GameObject> CameraPrefabs;

        private Dictionary<string, BritetoCameraController> cameraControllers;

        public List<CameraData> cameras;

        private List<BritetoCameraDolly> dollies;

        private List<IDynamicPostEffect> dynamicPostEffects;

        [SerializeField] private AnimationCurve dampingCurve;
        /// <summary>
        /// The last damping key's time is the shake lifetime at speed 1. A curve with no keys gives
        /// 0, and then shakes are discarded instead of applied.
        /// </summary>
        private float dampingCurveTime = 0.0f;

        /// <summary>
        /// -1 means not paused. A positive value counts down in seconds.
        /// </summary>
        private float controllerPauseTimer = -1f;

        private static readonly Vector3 DefaultCameraPosition = Vector3.zero;
        private static readonly Quaternion DefaultCameraRotation = Quaternion.identity;
        private static readonly float DefaultCameraFieldOfView = 60;

        List<ShakeData> shakeForces;

        /// <summary>
        /// This function adds the provided camera controller prefab to the list of spawnable camera controllers
        /// </summary>
        /// <param name="CameraControllerPrefab"></param>
        /// <returns>If it returns false, it means the supplied prefab must be missing a camera controller component</returns>
        public bool AddCameraControllerPrefab(GameObject CameraControllerPrefab)
        {
            if (CameraControllerPrefab.GetComponent<BritetoCameraController>() != null)
            {
                CameraControllerPrefabs.Add(CameraControllerPrefab);
                return true;
            }

            Debug.LogError("Supplied prefab does not contain a BritetoCameraController component");
            return false;
        }

        protected override void Awake()
        {
            base.Awake();
            // The manager outlives scene loads, so per-scene lists must be emptied through
            // DeinitForCurrentScene.
            DontDestroy();

            cameraControllers   = new Dictionary<string, BritetoCameraController>();
            cameras             = new List<CameraData>();
            dollies             = new List<BritetoCameraDolly>();
            dynamicPostEffects  = new List<IDynamicPostEffect>();
            shakeForces = new List<ShakeData>();

            Keyframe[] keyframes = dampingCurve.keys;
            int keyframevalues = keyframes.Length;
            // For example, keys at 0 and 0.5 give a shake lifetime of 0.5 s.
            dampingCurveTime = 0 < keyframevalues ? keyframes[keyframevalues - 1].time : 0.0f;
        }

        protected void Start()
        {
            BritetoBehaviourManager.AddUpdate(this, 2000);


            //As a precaution, we reset all the controllers. This makes sure we're in position and rotation when starting the camera.
            Dictionary<string, BritetoCameraController>.Enumerator enumer = cameraControllers.GetEnumerator();

            while (enumer.MoveNext())
            {
                // Awake has just created an empty dictionary, so this only resets controllers
                // added between Awake and Start.
                enumer.Current.Value.ResetPosition();
            }
        }

        /// <summary>
        /// This function should be called everytime a new gameplay scene is loaded. CameraManager acts as a singleton that
        /// persists between scene loads. This function pushes a default camera into the Camera Manager list, which
        /// gameplay cameras will add onto.
        /// </summary>
        public void InitForCurrentScene()
        {
            // Each call appends another entry. Calling it twice without Deinit registers the main
            // camera twice, and tag lookups return the first entry.
            CameraData cameraData = new CameraData();
            var camera = UnityEngine.Camera.main;

            if (camera == null)
            {
                Debug.LogError("No default Main Camera found in scene. It is needed for the camera manager to work.");
                return;
            }

            cameraData.camera = camera;
            cameraData.cameraTransform = camera.GetComponent<Transform>();

            cameras.Add(cameraData);
        }

        /// <summary>
        /// This function should be called when exiting a gameplay scenes. It will Deregister all dynamic posteffects and camera controllers
        /// </summary>
        public void DeinitForCurrentScene()
        {
            cameraControllers.Clear();
            // Controller GameObjects are not destroyed here; only the manager's references are
            // dropped.
            cameras.Clear();
            dollies.Clear();
            DeRegisterAllDynamicPostEffects();
        }

        private GameObject GetControllerPrefab(string controllerName)
        {
            int controllersCount = CameraControllerPrefabs.Count;

            for (int i = 0; i < controllersCount; i++)
            {
                var controller = CameraControllerPrefabs[i];

                // Matches the prefab asset's name, and the first match wins. This is separate from
                // the instance name used as the registry key.
                if (controller.name == controllerName)
                {
                    return controller;
                }
            }

            return null;
        }

        /// <summary>
        /// This function will spawn in a camera controller into the scene according to the assigned prefab name. 
        /// </summary>
        /// <param name="controllerName"> The name of the prefab containing the camera controller script. For this to work, make sure the controller is given to the cameramanager</param>
        /// <param name="instanceName"> The name instantiated controller in scene. must be unique. used when the camera manager needs to find the camera controller again.  </param>
        /// <param name="targetActor"> Optional, assigns a target for the camera controller to follow/align with.  </param>
        /// <returns></returns>
        public bool SpawnCameraController(string controllerName, string instanceName, BritetoActor targetActor = null)
        {
            var controllerPrefab = GetControllerPrefab(controllerName);

            if (controllerPrefab != null)
            {

                //instantiate scene registered prefabs
                var controllerInstance = (GameObject)GameObject.Instantiate(controllerPrefab);

                if (controllerInstance != null)
                {
                    // Must be set before AddCameraController, because the registry key is the
                    // GameObject name.
                    controllerInstance.name = instanceName;

                    BritetoCameraController spawnedController = controllerInstance.GetComponent<BritetoCameraController>();
                    if (spawnedController != null)
                    {
                        //the gameobject is added to a list in the camera manager
                        if (AddCameraController(spawnedController))
                        {
                            if (targetActor != null)
                            {
                                // The target is only applied after registration succeeds.
                                spawnedController.SetTargetActor(targetActor);
                            }
                            return true;
                        }
                        else
                        {
                            //add camera controler to list failed. It's most likely because the instance name already exists and it should be unique
                            Debug.LogWarning("Could not add camera controller to list(already in list): " + controllerName);
                            // The spawned instance is left in the scene, but it is not registered.
                            return false;

                        }
                    }
                    else
                    {

                        Debug.LogError(controllerInstance.name + " is null on spawn. It has no BritetoCameraController component");
                        // An instance without a controller is destroyed so it does not stay in the
                        // scene.
                        Destroy(controllerInstance);
                        return false;

                    }
                }
                else
                {
                    Debug.LogError("Could not spawn camera prefab of name " + controllerName);
                    return false;

                }
            }
            else
            {
                //cant find the controller prefab
                Debug.LogError("Could not find " + controllerName);
            }

            return false;
        }

        /// <summary>
        /// Adds an instantiated camera controller into the camera manager list.
        /// All controllers managed by camera manager will be updated
        /// </summary>
        /// <param name="controller"> the instance of a camera controller you want to add to the camera manager</param>
        public bool AddCameraController(BritetoCameraController controller)
        {
            // The key is the GameObject name at add time. Renaming the object later does not
            // change its key.
            if (cameraControllers.ContainsKey(controller.gameObject.name))
            {
                Debug.LogError("CameraController named " + controller.gameObject.name + " already exists in controller list");
                return false;
            }

            cameraControllers.Add(controller.gameObject.name, controller);
            return true;
        }

        /// <summary>
        /// registers a dolly to the camera manager. This does not significantly change the behaviour of the camera controller unless its transition time
        /// is set above 0.
        /// </summary>
        /// <param name="dolly"> the dolly to be added</param>
        public void RegisterDolly(BritetoCameraDolly dolly)
        {
            dollies.Add(dolly);
        }

        /// <summary>
        /// clears the list of dollies. Note that the camera manager has no control over the dollies,
        /// they're simply given a CameraController to use as a transform reference.
        /// </summary>
        public void ClearDollies()
        {
            dollies.Clear();
        }

        /// <summary>
        /// Gets the number of dollies currently assigned in the camera manager
        /// </summary>
        public int GetNumDollies()
        {
            return dollies.Count;
        }

        /// <summary>
        /// Finds the dolly closest to the target camera position and assigns it to the supplied camera
        /// </summary>
        /// <param name="controllerInstanceName"></param>
        /// <param name="targetPosition"></param>
        public void AssignClosestDollyToController(string controllerInstanceName, Vector3 targetPosition)
        {
            BritetoCameraController targetController;

            if (!cameraControllers.TryGetValue(controllerInstanceName, out targetController))
            {
                Debug.LogError("CameraController named " + controllerInstanceName + " not found");
                return;
            }

            if (dollies.Count == 0)
            {
                Debug.LogError("No dollies found");
                return;
            }

            // Dollies at 100000 units or farther never replace the initial pick. If all of them
            // are that far, index 0 is used.
            float minDist   = 100000;
            int   selected  = 0;

            for (int i = 0; i < dollies.Count; ++i)
            {
                // This is a linear scan with a GetComponent call per dolly, and the first of
                // equally distant dollies wins.
                var currentDist = Vector3.Distance(targetPosition, dollies[i].GetComponent<Transform>().position);

                if (currentDist < minDist)
                {
                    minDist = currentDist;
                    selected = i;
                }
            }

            // I don't want there to be a smoothing transition of any kind, so we're manually overriding it
            targetController.SetDolly(dollies[selected], true);
            // This is set after SetDolly, so any transition time that SetDolly sets is overwritten
            // and the camera snaps.
            targetController.TransitionTime = 0;
        }

        /// <summary>
        /// Gets a dolly by its guid. The editor script for the dolly will automatically register a unique guid when added to the scene
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public BritetoCameraDolly GetDollyByGUID(int guid)
        {
            for (int i = 0; i < dollies.Count; ++i)
            {
                // The first match wins. Dollies without a GUID component report -1, so a guid of
                // -1 matches the first such dolly.
                if (dollies[i].GetObjectGUID() == guid)
                {
                    return dollies[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Pauses the updates to all camera controllers until manually resumed 
        /// or max time is reached
        /// </summary>
        /// <param name="maxTime"> When updates are disabled default is 5 seconds until updates are enabled and stops </param>
        public void StopControllerUpdates(float maxTime = 5f)
        {
            // A maxTime of 0 or less does not pause, because UpdateScript only skips while the
            // timer is above 0. While paused, camera poses, FOV and shake ageing all stop, but
            // Update still drives debug cameras.
            controllerPauseTimer = maxTime;
        }

        /// <summary>
        /// Unpauses the updates to camera controllers that were paused 
        /// through <see cref="StopControllerUpdates"/>
        /// </summary>
        public void ResumeControllerUpdates()
        {
            controllerPauseTimer = -1;
        }

        /// <summary>
        /// Assigns a BritetoActor to the camera controller, which the controller will use for applying offsets. 
        /// If here is no attribute on a controller, then this function does nothing, for example, the freecam controller.
        /// </summary>
        /// <param name="targetActor"> the BritetoActor to follow</param>
        /// <param name="controllerInstanceName"> the string name used when adding the controller to the camera manager </param>
        public bool SetTargetActorForController(BritetoActor targetActor, string controllerInstanceName)
        {
            BritetoCameraController cameraController;

            if (!cameraControllers.TryGetValue(controllerInstanceName, out cameraController))
            {
                Debug.LogError("CameraController named " + controllerInstanceName + " not found");
                return false;
            }

            cameraController.SetTargetActor(targetActor);

            return true;
        }

        /// <summary>
        /// Swaps a target actor in any camera controller to the target actor provided.
        /// </summary>
        /// <param name="oldActor">Actor to search for</param>
        /// <param name="newActor">Actor to retarget affected camera controllers to</param>
        /// <returns>Returns true if at least one controller target was swapped</returns>
        public bool SwapTargetActor(BritetoActor oldActor, BritetoActor newActor)
        {
            if (oldActor == null || newActor == null)
            {
                Debug.LogError("Attempting to swap with null BritetoActors");
                return false;
            }

            // Matching is by player index. Every controller whose target has that index is
            // retargeted, not only the ones pointing at oldActor.
            if (oldActor.GetPlayerIndex() != newActor.GetPlayerIndex())
            {
                Debug.LogError("Attempting to swap between actors with different indices");
                return false;
            }

            bool swapped = false;
            Dictionary<string, BritetoCameraController>.Enumerator enumer = cameraControllers.GetEnumerator();

            while (enumer.MoveNext())
            {
                // Controllers without a target report -1 here.
                if( enumer.Current.Value.GetAssignedPlayerIndex() == oldActor.GetPlayerIndex() )
                {
                    enumer.Current.Value.SetTargetActor(newActor);
                    swapped = true;
                }
            }

            return swapped;
        }

        /// <summary>
        /// Gets the player index of the controller supplied
        /// </summary>
        /// <param name="controllerInstanceName"> Controller name by which to search for</param>
        public int GetControllerAssignedPlayerIndex(string controllerInstanceName)
        {
            BritetoCameraController controller;
            if (!cameraControllers.TryGetValue(controllerInstanceName, out controller))
            {
                Debug.LogError("Camera controller instance named " + controllerInstanceName + " not found. Have you added with AddCameraController()?");
                return -1;
            }
            return controller.GetAssignedPlayerIndex();
        }

        /// <summary>
        /// Resets the camera location to the identity of the assigned dolly
        /// </summary>
        /// <param name="controllerInstanceName"> Controller name by which to search for</param>
        public bool ResetControllerPosition(string controllerInstanceName)
        {
            BritetoCameraController controller;
            if (!cameraControllers.TryGetValue(controllerInstanceName, out controller))
            {
                Debug.LogError("Camera controller instance named " + controllerInstanceName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            controller.ResetPosition();

            return true;
        }

        /// <summary>
        /// Forcibly set the position and rotation of a camera
        /// </summary>
        /// <param name="controllerInstanceName"> Controller name by which to search for</param>
        /// <param name="position"> Sets the controller to this targetPosition</param>
        /// <param name="rotation"> Sets the controller to this targetPosition</param>
        public bool SetControllerPositionAndRotation(string controllerInstanceName, Vector3 position, Quaternion rotation)
        {
            BritetoCameraController controller;
            if (!cameraControllers.TryGetValue(controllerInstanceName, out controller))
            {
                Debug.LogError("Camera controller instance named " + controllerInstanceName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            controller.SetPositionAndRotation(position, rotation);

            return true;
        }

        /// <summary>
        /// Assign a dolly to the camera controller. Has optional parameter to set the transition time when assigning the new dolly.
        /// </summary>
        /// <param name="controllerInstanceName"> the string name used when adding the controller </param>
        /// <param name="britetoCameraDolly"> A camera dolly is like a mounting point for a camera</param>
        /// <param name="transitionTime"> Optional controller blend time. 0 will instantly snap to new dolly. 1 will take 1 second to blend to new dolly. </param>
        public bool SetControllerDolly(string controllerInstanceName, BritetoCameraDolly britetoCameraDolly, float transitionTime = 1)
        {
            BritetoCameraController controller;
            if (!cameraControllers.TryGetValue(controllerInstanceName, out controller))
            {
                Debug.LogError("Camera controller instance named " + controllerInstanceName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            controller.SetDolly(britetoCameraDolly, true);
            // This is set after SetDolly so the caller's transition time takes precedence.
            controller.TransitionTime = transitionTime;

            return true;
        }

        /// <summary>
        /// removes a camera controller from the camera manager. This makes it so all the functions above that use the
        /// instance name of the controller will no longer work
        /// </summary>
        /// <param name="controllerInstanceName"> the string name used when adding the controller to the camera manager </param>
        public bool RemoveCameraController(string controllerInstanceName)
        {
            BritetoCameraController controller;
            if (!cameraControllers.TryGetValue(controllerInstanceName, out controller))
            {
                TDebug.LogWarning("Camera controller instance named " + controllerInstanceName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            // Only the name mapping is removed. A camera that still has this controller assigned
            // keeps applying its pose, but its UpdateController is no longer called.
            cameraControllers.Remove(controllerInstanceName);

            return true;
        }

        public bool DestroyCameraController(string controllerInstanceName)
        {
            BritetoCameraController controller;
            if (!cameraControllers.TryGetValue(controllerInstanceName, out controller))
            {
                TDebug.LogWarning("Camera controller instance named " + controllerInstanceName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            // Unregistered first. CameraData may still reference the controller, and after Destroy
            // Unity's null check makes UpdateScript skip that camera.
            cameraControllers.Remove(controllerInstanceName);
            Destroy(controller.gameObject);

            return true;
        }

        /// <summary>
        /// Will remove all added instance names for controllers. This will break the controllers in the camera manger list
        /// until each controller is added back using the AddCamera() function
        /// </summary>
        public bool RemoveAllCameraControllers()
        {
            // CameraData.assignedController references are not cleared here.
            cameraControllers.Clear();

            return true;
        }

        /// <summary>
        /// Obsolete. Has no effect.
        /// </summary>
        /// <param name="cameraTag"> the tag on the camera the camera controller is set to control</param>
        public void EnableOnlyThisCamera(string cameraTag = MAIN_CAMERA_TAG)
        {
        }

        /// <summary>
        /// Causes the cameras to shake
        /// </summary>
        /// <param name="magnitude">How hard it should shake</param>
        /// <param name="speedMul">how fast the force should be applied</param>
        public virtual void ShakeCamera(float magnitude, float speedMul = 1)
        {
            ShakeData newForce = new ShakeData();
            // onUnitSphere has length 1, so the shake's direction is random and its length equals
            // magnitude.
            newForce.force = Random.onUnitSphere * magnitude;
            // A shake starts at curve time 0, which is the first damping key.
            newForce.lifeTime = 0;
            newForce.speedMultiplier = speedMul;

            shakeForces.Add(newForce);
        }

        /// <summary>
        /// Causes the cameras to shake
        /// </summary>
        /// <param name="force">The force of the shake</param>
        /// <param name="speedMul">how fast the force should be applied</param>
        public virtual void ShakeCamera(Vector3 force, float speedMul = 1)
        {
            ShakeData newForce = new ShakeData();
            newForce.force              = force;
            newForce.lifeTime           = 0;
            newForce.speedMultiplier    = speedMul;

            shakeForces.Add(newForce);
        }

        // Clear out shake forces that are out of time
        private void UpdateShakeValues()
        {
            int numShakeForces = shakeForces.Count;
            if (numShakeForces == 0) return;

            // If the curve has no keys, every pending shake is discarded.
            if (dampingCurveTime <= 0)
            {
                TDebug.LogError("Failed to shake camera: dampingCurve time is zero or less!");
                shakeForces.Clear();
                return;
            }

            // Iterates backwards so RemoveAt does not skip the next element.
            for (int i = numShakeForces - 1; i >= 0; i--)
            {
                var shakeForce      = shakeForces[i];
                // The speed multiplier scales curve time. For example, speedMul 2 on a 0.5 s curve
                // ends the shake after 0.25 s.
                shakeForce.lifeTime += Time.deltaTime * shakeForce.speedMultiplier;

                // A force lives while lifeTime is at or below the last key time, so it is
                // evaluated at the end key once more.
                if (shakeForce.lifeTime > dampingCurveTime)
                {
                    shakeForces.RemoveAt(i);
                }
            }
        }

        private Vector3 CalculateShake()
        {
            Vector3 shakeOffset = Vector3.zero;

            if (0 < dampingCurveTime)
            {
                int numShakeForces = shakeForces.Count;

                for (int i = 0; i < numShakeForces; i++)
                {
                    var shakeForce = shakeForces[i];
                    shakeOffset += shakeForce.force * dampingCurve.Evaluate(shakeForce.lifeTime);
                }

                // The clamp is applied after summing. For example, two forces of 0.8 along one
                // axis at curve value 1 give 1.6, which is cut to 1 with the default cap.
                shakeOffset = Vector3.ClampMagnitude(shakeOffset, maxShakeOffset);
            }

            return shakeOffset;
        }

        public bool IsControllerAssigned(BritetoCameraController controller)
        {
            for(int i = 0; i < cameras.Count; ++i)
            {
                if (cameras[i].assignedController == controller)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Assigns a camera controller to a camera managed by the camera manager. Assigns it to the current camera.
        /// </summary>
        /// <param name="controllerName">the name the controller was added to the camera manager with</param>
        /// <param name="cameraTag"> the tag on the camera to assign it to</param>
        /// <returns></returns>
        public bool AssignCameraToController(string controllerName, string cameraTag = MAIN_CAMERA_TAG)
        {
            BritetoCameraController newController;
            if (!cameraControllers.TryGetValue(controllerName, out newController))
            {
                Debug.LogError("Camera controller instance named " + controllerName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            var count = cameras.Count;
            for (var i = 0; i < count; i++)
            {
                var camData = cameras[i];
                if (camData.camera.CompareTag(cameraTag))
                {
                    // This only records the tag. Nothing changes on screen until
                    // ActivateCameraController.
                    newController.AssignedCameraTag = cameraTag;

                    return true;
                }
            }

            Debug.LogError("Camera named " + cameraTag + " not found. Have you added with AddCamera()?");
            return false;
        }

        /// <summary>
        /// Allows enabling/disabling of a camera controller based on it's name. If an assignment to a different camera controller is active,
        /// the new controller will fail to activate for the assigned camera.
        /// </summary>
        /// <param name="controllerName"></param>
        /// <param name="blendTime"></param>
        public bool ActivateCameraController(string controllerName, float blendTime = 0)
        {
            BritetoCameraController newController;
            if (!cameraControllers.TryGetValue(controllerName, out newController))
            {
                Debug.LogError("Camera controller instance named " + controllerName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            var count = cameras.Count;
            for (var i = 0; i < count; i++)
            {
                var camData = cameras[i];
                // Requires AssignCameraToController to have run first, because the tag is read
                // from the controller.
                if (camData.camera.CompareTag(newController.AssignedCameraTag))
                {
                    var prevController = camData.assignedController;

                    // Compares the GameObject name. Re-activating the current controller, or a
                    // first activation with no previous controller, sets up no blend.
                    if (prevController != null && prevController.name != controllerName)
                    {
                        camData.previousController  = prevController;
                        camData.blendDuration       = blendTime;
                        camData.blendElapsed        = 0;
                        // The start pose is the previous controller's raw orientation, without its
                        // modifier.
                        prevController.GetOrientation(out camData.startRotation, out camData.startPosition);
                        // FOV also blends from the previous controller's value.
                        camData.startFieldOfView    =  prevController.GetFOV();
                    }

                    camData.assignedController = newController;

                    return true;
                }
            }

            Debug.LogError("Camera named " + newController.AssignedCameraTag + " not found. Have you added with AddCamera()?");
            return false;
        }
        
        /// <summary>
        /// Deprectaed. On creation, a camera controller should now be assigned a camera using AssignCameraToController(). Use ActivateCameraController() use a controller with its assigned camera.
        /// </summary>
        /// <param name="controllerName"> the name the controller was added to the camera manager with</param>
        /// <param name="blendTime"> blend time between the current cameraController and new controller. if 0, the activation is instant.</param>
        /// <param name="cameraTag"> the tag on the camera the camera controller is set to control</param>
        /// <returns></returns>
        [System.Obsolete("On creation, a camera controller should now be assigned a camera using AssignCameraToController(). Use ActivateCameraController() use a controller with its assigned camera.")]
        public bool AssignCameraController(string controllerName, float blendTime = 0, string cameraTag = MAIN_CAMERA_TAG)
        {
            BritetoCameraController newController;
            if (!cameraControllers.TryGetValue(controllerName, out newController))
            {
                Debug.LogError("Camera controller instance named " + controllerName + " not found. Have you added with AddCameraController()?");
                return false;
            }

            var count = cameras.Count;
            for (var i = 0; i < count; i++)
            {
                var camData = cameras[i];
                if (camData.camera.CompareTag(cameraTag))
                {
                    var prevController = camData.assignedController;

                    // Same flow as ActivateCameraController, but the camera is chosen by the
                    // cameraTag argument instead of the controller's assigned tag.
                    if (prevController != null && prevController.name != controllerName)
                    {
                        camData.previousController = prevController;
                        camData.blendDuration      = blendTime;
                        camData.blendElapsed       = 0;
                        prevController.GetOrientation(out camData.startRotation, out camData.startPosition);
                        camData.startFieldOfView   = prevController.GetFOV();
                    }

                    camData.assignedController = newController;

                    return true;
                }
            }

            Debug.LogError("Camera named " + cameraTag + " not found. Have you added with AddCamera()?");
            return false;
        }

        /// <summary>
        /// applies a 3rd degree hermite interpolation. helps to remove blending jerkiness 
        /// basically constructing a bezier/cubic spline
        /// </summary>
        /// <param name="value">float -> position(or rather "time" ^, ' = derivative * as in slope) t -> [0..1]</param>
        /// <returns>value between 0 and 1</returns>
        private float SmoothRatio(float value)
        {
            // v^3 and v^2
            float vpow2 = value * value;
            // For example, 0.5 gives 0.75 − 0.25 = 0.5, and 1 gives 1.
            float vpow3 = value * vpow2;

            // -2v^3 + 3v^2
            return 3.0f * vpow2 - 2.0f * vpow3;
        }

        public override void UpdateScript()
        {
            // The pause skips the entire frame, including camera writes and shake ageing.
            if (controllerPauseTimer > 0)
            {
                controllerPauseTimer -= Time.deltaTime;
                return;
            }

            // Update all controllers
            Dictionary<string, BritetoCameraController>.Enumerator enumer = cameraControllers.GetEnumerator();

            while (enumer.MoveNext())
            {
                // Every registered controller updates, including inactive ones. Debug controllers
                // also receive UpdateController from Update.
                enumer.Current.Value.UpdateController();
            }
            // Update assigned controller for all cameras
            var camCount = cameras.Count;
            for (var i = 0; i < camCount; i++)
            {
                var cam = cameras[i];
                var camController = cam.assignedController;

                if (camController != null)
                {
                    var camTransform          = cam.cameraTransform;
                    Vector3 outPosition       = DefaultCameraPosition;
                    Quaternion outRotation    = DefaultCameraRotation;
                    float fov                 = DefaultCameraFieldOfView;

                    // Get position and rotation from controller
                    camController.GetOrientation(out outRotation, out outPosition);
                    fov = camController.GetFOV();

                    // Get position and rotation modifier from controller
                    Vector3 outPositionModifier       = DefaultCameraPosition;
                    Quaternion outRotationModifier    = DefaultCameraRotation;
                    camController.GetOrientationModifier(out outRotationModifier, out outPositionModifier);
                    // Modifiers are applied before blending, so a blend ends on the modified pose.
                    outPosition += outPositionModifier;
                    // Multiplying on the right applies the modifier in the pose's local space.
                    outRotation *= outRotationModifier;

                    // A blendDuration of 0 snaps immediately. Once elapsed reaches the duration,
                    // the controller's pose is used directly.
                    if (cam.blendDuration > 0 && cam.blendElapsed < cam.blendDuration)
                    {
                        // For example, with a 1 s blend, 0.25 s elapsed gives a ratio of 0.15625
                        // and 0.5 s gives 0.5.
                        float ratio = SmoothRatio(cam.blendElapsed / cam.blendDuration);

                        outPosition = Vector3.Lerp(cam.startPosition, outPosition, ratio);
                        outRotation = Quaternion.Slerp(cam.startRotation, outRotation, ratio);
                        fov         = Mathf.Lerp(cam.startFieldOfView, fov, ratio);
                        // This advances after sampling, so the first blended frame shows exactly
                        // the start pose.
                        cam.blendElapsed += Time.deltaTime;
                    }

                    // Shake camera
                    camTransform.position = outPosition + CalculateShake();
                    camTransform.rotation = outRotation;
                    cam.camera.fieldOfView = fov;
                }
            }

            // Ageing runs after the shake is applied, so a new shake's first frame samples the
            // curve at time 0.
            UpdateShakeValues();
        }

        private void Update()
        {
            if (pauseCount > 0)
            {
                return;
            }

            // Update the "debug" (non-main) camera controller every Update
            Dictionary<string, BritetoCameraController>.Enumerator enumer = cameraControllers.GetEnumerator();

            while (enumer.MoveNext())
            {
                if (enumer.Current.Value.isDebugCam)
                {
                    enumer.Current.Value.UpdateController();
                }
            }

            // Update positions of the "debug" (non-main) camera and apply its transforms every Update
            var camCount = cameras.Count;
            for (var i = 0; i < camCount; i++)
            {
                var cam = cameras[i];
                var camController = cam.assignedController;

                // Debug cameras get their pose every Update with no modifier, blend or FOV change.
                // UpdateScript also writes the full result for them.
                if (camController != null && camController.isDebugCam)
                {
                    var camTransform          = cam.cameraTransform;
                    Vector3 outPosition       = DefaultCameraPosition;
                    Quaternion outRotation    = DefaultCameraRotation;

                    // Get position and rotation from controller
                    camController.GetOrientation(out outRotation, out outPosition);

                    // Shake camera
                    camTransform.position = outPosition + CalculateShake();
                    camTransform.rotation = outRotation;
                }
            }
        }

        /// <summary>
        /// Registers a dynamic post effect
        /// </summary>
        public bool RegisterDynamicPostEffect(IDynamicPostEffect postEffect)
        {
            // Duplicates are rejected, and false is returned.
            if (!dynamicPostEffects.Contains(postEffect))
            {
                dynamicPostEffects.Add(postEffect);
                return true;
            }

            return false;
        }

        /// <summary>
        /// DeRegisters a dynamic post effect
        /// </summary>
        /// <param name="postEffect"></param>
        public bool DeRegisterDynamicPostEffect(IDynamicPostEffect postEffect)
        {
            return dynamicPostEffects.Remove(postEffect);
        }

        /// <summary>
        /// DeRegisters all dynamic post effect
        /// </summary>
        public void DeRegisterAllDynamicPostEffects()
        {
            dynamicPostEffects.Clear();
        }

        /// <summary>
        /// Will start playing the post effect with the same name
        /// </summary>
        /// <param name="nameId"></param>
        public void StartPostEffect(int nameId)
        {
            var count = dynamicPostEffects.Count;
            for (var i = 0; i < count; i++)
            {
                var postEffect = dynamicPostEffects[i];

                // Null entries are skipped, and only the first effect with this id is started.
                if (postEffect != null && postEffect.NameId == nameId)
                {
                    // found the post effect with this name
                    postEffect.StartPostEffect();
                    return;
                }
            }
        }

        /// <summary>
        /// Will Stop playing the post effect with the same name
        /// </summary>
        /// <param name="nameId"></param>
        public void StopPostEffect(int nameId)
        {
            var count = dynamicPostEffects.Count;
            for (var i = 0; i < count; i++)
            {
                var postEffect = dynamicPostEffects[i];

                if (postEffect != null && postEffect.NameId == nameId)
                {
                    // found the post effect with this name
                    postEffect.StopPostEffect();
                    return;
                }
            }
        }

        /// <summary>
        /// Allows easy retrieval of a camera controller by its registered name
        /// </summary>
        /// <param name="instanceName">The instance the controller was registered with</param>
        /// <returns>The controller with the instance name</returns>
        public BritetoCameraController GetCameraController(string instanceName)
        {
            if (cameraControllers.TryGetValue(instanceName, out BritetoCameraController foundCameraController)) {
                return foundCameraController;
            }
            return null;
        }

        /// <summary>
        /// Gets the currently active camera controller for a given camera
        /// </summary>
        /// <param name="cameraTag">The tag that identifies the camera</param>
        /// <returns>Controller or null if not found</returns>
        public BritetoCameraController GetCurrentCameraController(string cameraTag = MAIN_CAMERA_TAG)
        {
            var count = cameras.Count;
            for (var i = 0; i < count; i++)
            {
                var camData = cameras[i];

                if (camData.camera.CompareTag(cameraTag))
                {
                    return camData.assignedController;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the currently active camera controller name for a given camera
        /// </summary>
        /// <param name="cameraTag">The tag that identifies the camera</param>
        /// <returns>Name or null if not found</returns>
        public string GetCurrentCameraControllerInstanceName(string cameraTag = MAIN_CAMERA_TAG)
        {
            BritetoCameraController currentController = GetCurrentCameraController(cameraTag);

            // This is a linear reverse lookup by reference. It returns null when no controller is
            // assigned or the assigned one is no longer registered.
            Dictionary<string, BritetoCameraController>.Enumerator enumer = cameraControllers.GetEnumerator();

            while (enumer.MoveNext())
            {
                if (enumer.Current.Value == currentController)
                {
                    return enumer.Current.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the main camera of the primary local player
        /// </summary>
        /// <returns>Main camera or null</returns>
        public static Camera GetMainCamera()
        {
            if (Instance != null)
            {
                List<CameraData> cameras    = Instance.cameras;
                int              count      = cameras.Count;

                for (int i = 0; i < count; ++i)
                {
                    // Null entries are skipped. When the manager is absent or no registered camera
                    // has the main tag, Camera.main is returned.
                    Camera camera = cameras[i] != null ? cameras[i].camera : null;

                    if (camera != null && camera.CompareTag(MAIN_CAMERA_TAG))
                    {
                        return camera;
                    }
                }
            }

            return Camera.main;
        }

        /// <summary>
        /// Get a registered camera. Defaults to primary camera.
        /// </summary>
        /// <param name="cameraTag">Camera tag used to identify camera</param>
        /// <returns>Camera or null</returns>
        public Camera GetCamera(string cameraTag = MAIN_CAMERA_TAG)
        {
            var count = cameras.Count;
            
            for (var i = 0; i < count; i++)
            {
                var camData = cameras[i];

                // Entries with a missing or destroyed camera are skipped here, unlike in
                // GetCameraTransform.
                if (camData != null &&
                    camData.camera &&
                    camData.camera.CompareTag(cameraTag))
                {
                    return camData.camera;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a registered camera's transform. Defaults to primary camera.
        /// </summary>
        /// <param name="cameraTag">Camera tag used to identify camera</param>
        /// <returns>Camera transform</returns>
        public Transform GetCameraTransform(string cameraTag = MAIN_CAMERA_TAG)
        {
            var count = cameras.Count;
            for (var i = 0; i < count; i++)
            {
                var camData = cameras[i];

                if (camData.camera.CompareTag(cameraTag))
                {
                    return camData.camera.transform;
                }
            }

            return null;
        }
    }
}
