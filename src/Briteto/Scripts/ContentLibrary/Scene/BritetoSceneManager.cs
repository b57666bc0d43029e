/*
 * Loads and tears down scenes for the app through one persistent instance that keeps a
 * BritetoScene per level in a two-slot stack and calls SceneUpdate on each initialised one every
 * frame. Every public load funnels into the six-argument LoadSceneCoroutine, which covers the
 * screen, destroys the target level and those above it, then runs the two-argument overload. That
 * overload can first load an asset bundle, then starts the Unity load and waits for the new scene
 * to register itself through SetCurrentScene. It then drives the scene through SceneAwake, loading
 * its sub-scenes, SceneInitialise and SceneBegin, raising events along the way.
 * currentLoadingSceneLevel and sceneBundleLoadFailed hold the state of one load at a time and are
 * shared by these coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Briteto.ContentLibrary
{
    public class BritetoSceneManager : Singleton<BritetoSceneManager>
    {
        [Space, Header("Events")]
        public UnityEvent OnBeginLoadScene;
        public UnityEvent OnFinishLoadScene;
        public StringEvent OnLoadedScene;

        /// <summary>
        /// Default for SetCurrentScene meaning "use the level of the load in progress".
        /// </summary>
        private const int InvalidLevelIndex = -1;

        public const int DefaultFirstLevelIndex = 1;
        /// <summary>
        /// One slot per level, so the array indexes allow levels 0 and 1; the LoadScene variants
        /// always use level 0, and only LoadAdditiveScene can target another level.
        /// </summary>
        protected BritetoScene[] currentSceneStack = new BritetoScene[2];
        /// <summary>
        /// Written at the start of each outer load and read by SetCurrentScene, WaitForSceneLoad
        /// and the inner coroutine to find the slot being filled.
        /// </summary>
        private int currentLoadingSceneLevel;
        /// <summary>
        /// Reset at the start of every inner load and set when a bundle file fails to load; the
        /// outer coroutine checks it to choose between OnLoadedScene and an error log.
        /// </summary>
        private bool sceneBundleLoadFailed;

        /// <summary>
        /// Maps a bundle name to its loaded bundle; entries are added after a bundle loads and
        /// removed in DestroyScene.
        /// </summary>
        protected Dictionary<string, AssetBundle> sceneNameToAssetBundleMap;

        /// <summary>
        /// Joined under the streaming assets path, so bundle "Forest" is read from
        /// streamingAssetsPath combined with "AssetBundles/x64/Forest".
        /// </summary>
        private const string platformStreamingPath = "AssetBundles/x64/";

        public BritetoScene GetCurrentScene(int sceneLevel = 0)
        {
            // Levels that fail the IsInRange check return null instead of indexing the array.
            return sceneLevel.IsInRange(0, currentSceneStack.Length) == true ? currentSceneStack[sceneLevel] : null;
        }

        /// <summary>
        /// WaitForSceneLoad polls the slot until this registration happens, so a load cannot
        /// progress until it is called for the loading level. A filled slot is only logged and then
        /// overwritten, a level of 2 or more would be out of the array's bounds, and the result is
        /// true in both branches.
        /// </summary>
        public static bool SetCurrentScene(BritetoScene scene, int sceneLevel = InvalidLevelIndex)
        {
            if (Instance)
            {
                if (sceneLevel < 0)
                {
                    sceneLevel = Instance.currentLoadingSceneLevel;
                }

                if (Instance.currentSceneStack[sceneLevel] != null)
                {
                    Debug.LogError("Setting current scene when one already exists at level: " + sceneLevel);
                }

                Instance.currentSceneStack[sceneLevel] = scene;
            }
            else
            {
                Debug.LogError("BritetoSceneManager is null.");
            }

            return true;
        }

        protected override void Awake()
        {
            base.Awake();

            // Only the surviving singleton persists across loads and gets the bundle map;
            // duplicates do neither.
            if (this == Instance)
            {
                DontDestroy();
                sceneNameToAssetBundleMap = new Dictionary<string, AssetBundle>();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Skips empty slots and scenes still initialising, so SceneUpdate only starts once
        /// SceneInitialise has finished.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < currentSceneStack.Length; i++)
            {
                if (currentSceneStack[i] != null && currentSceneStack[i].IsInitialised)
                {
                    currentSceneStack[i].SceneUpdate();
                }
            }
        }

        /// <summary>
        /// Clears the given level and all levels above it: DestroyScene(0) empties both slots,
        /// while DestroyScene(1) keeps slot 0. Each slot is nulled before teardown, so
        /// WaitForSceneLoad then waits for the new scene.
        /// </summary>
        protected void DestroyScene(int sceneLevel = 0)
        {
            for (int i = sceneLevel; i < currentSceneStack.Length; i++)
            {
                BritetoScene currentScene = currentSceneStack[i];
                currentSceneStack[i] = null;

                if (currentScene != null && currentScene.gameObject != null)
                {
                    for (int j = 0; j < currentScene.subScenes.Length; j++)
                    {
                        // Sub-scenes were loaded additively by name in LoadExtraScenes, so they
                        // are unloaded by name here.
                        SceneManager.UnloadSceneAsync(currentScene.subScenes[j]);
                    }

                    // The scene handle is read before the object is destroyed.
                    Scene scene = currentScene.gameObject.scene;

                    Destroy(currentScene.gameObject);
                    SceneManager.UnloadSceneAsync(scene);

                    // The lookup key is the scene object's name, so only a bundle stored under
                    // that same string is unloaded here; Unload(true) also unloads assets loaded
                    // from it.
                    if (sceneNameToAssetBundleMap.ContainsKey(currentScene.name))
                    {
                        AssetBundle tmpBundle = sceneNameToAssetBundleMap[currentScene.name];
                        if (tmpBundle != null)
                        {
                            tmpBundle.Unload(true);
                            tmpBundle = null;
                            sceneNameToAssetBundleMap.Remove(currentScene.name);
                        }
                    }
                }
            }
        }

        public virtual Coroutine LoadScene(int sceneIndex, float fadeTime = 0.25f, Action fadeDownCallback = null, BritetoLoadingScreen.Type loadScreenType = BritetoLoadingScreen.Type.Normal)
        {
            Debug.Log("LoadScene with sceneIndex called [" + sceneIndex + "]");
            return StartCoroutine(LoadSceneCoroutine(() => SceneManager.LoadSceneAsync(sceneIndex), sceneLevel: 0, fadeTime, fadeDownCallback, loadScreenType, null));
        }

        public virtual Coroutine LoadSceneWithAssetBundle(string sceneName, float fadeTime = 0.25f, Action fadeDownCallback = null, BritetoLoadingScreen.Type loadScreenType = BritetoLoadingScreen.Type.Normal)
        {
            Debug.Log("LoadSceneWithAssetBundle with sceneName " + sceneName + " called");
            // The bundle file name and the scene name are the same string, and this is the only
            // variant that passes a bundle name.
            return StartCoroutine(LoadSceneCoroutine(() => SceneManager.LoadSceneAsync(sceneName), sceneLevel: 0, fadeTime, fadeDownCallback, loadScreenType, sceneName));
        }

        public virtual Coroutine LoadScene(string sceneName, float fadeTime = 0.25f, Action fadeDownCallback = null, BritetoLoadingScreen.Type loadScreenType = BritetoLoadingScreen.Type.Normal)
        {
            Debug.Log("LoadScene with sceneName " + sceneName + " called");
            return StartCoroutine(LoadSceneCoroutine(() => SceneManager.LoadSceneAsync(sceneName), sceneLevel: 0, fadeTime, fadeDownCallback, loadScreenType, null));
        }

        public virtual Coroutine LoadAdditiveScene(string sceneName, int sceneLevel = 0, float fadeTime = 0.25f, Action fadeDownCallback = null, BritetoLoadingScreen.Type loadScreenType = BritetoLoadingScreen.Type.Normal)
        {
            Debug.Log("LoadScene with sceneName " + sceneName + " called");
            // Only this level and those above it are destroyed, so a lower-level scene stays
            // loaded.
            return StartCoroutine(LoadSceneCoroutine(() => SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive), sceneLevel, fadeTime, fadeDownCallback, loadScreenType, null));
        }

        public Coroutine LoadAdditiveScenes(params string[] sceneNames)
        {
            // Loads plain additive scenes with no fade, no slot registration and no bundle.
            return StartCoroutine(LoadExtraScenes(sceneNames));
        }

        protected virtual IEnumerator LoadSceneCoroutine(Func<AsyncOperation> loadSceneAsync, int sceneLevel, float fadeTime, Action fadeDownCallback, BritetoLoadingScreen.Type loadScreenType, string sceneBundleName = null)
        {
            // Set first so any SetCurrentScene call during this load fills the right slot.
            currentLoadingSceneLevel = sceneLevel;
            BritetoScreenManager screenManager = BritetoScreenManager.Instance;

            // With Type.None, all fading and loading-screen steps are skipped, so the swap happens
            // uncovered.
            if (loadScreenType != BritetoLoadingScreen.Type.None)
            {
                bool isLoadingScreenShowing = screenManager.LoadingScreen != null && screenManager.LoadingScreen.IsShowing;
                if (!isLoadingScreenShowing || (isLoadingScreenShowing && !screenManager.LoadingScreen.IsShowing))
                {
                    // Fades down only when no loading screen is already showing.
                    yield return screenManager.FadeDown(fadeTime);
                }

                if (fadeDownCallback != null)
                {
                    fadeDownCallback();
                }

                yield return screenManager.ShowLoadScreen(loadScreenType);
            }

            // Teardown happens only after the screen has been covered.
            DestroyScene(sceneLevel);

            if (loadScreenType != BritetoLoadingScreen.Type.None)
            {
                yield return screenManager.FadeUp(fadeTime);
            }

            if (sceneBundleName != null)
            {
                Debug.LogFormat("LoadSceneCoroutine with sceneBundleName: {0}", sceneBundleName);
            }
            else
            {
                Debug.Log("LoadSceneCoroutine with no sceneBundleName");
            }

            // Nested so this coroutine waits for the whole load, including scene begin, before
            // hiding the screen.
            yield return StartCoroutine(LoadSceneCoroutine(loadSceneAsync, sceneBundleName));

            //intentionally wait for a few frames so the scene is set up correctly
            yield return null;
            yield return null;
            yield return null;

            if (loadScreenType != BritetoLoadingScreen.Type.None)
            {
                yield return screenManager.HideLoadScreen(loadScreenType);

                // NoFadeUp still calls FadeUp, but with a zero duration, so it completes at once.
                if (loadScreenType != BritetoLoadingScreen.Type.NoFadeUp)
                {
                    yield return screenManager.FadeUp(fadeTime);
                }
                else
                {
                    yield return screenManager.FadeUp(0);
                }
            }

            // Success needs no bundle failure and a valid active scene. The name reported is the
            // active scene's, which is the global settings sub-scene when that was activated.
            Scene activeScene = SceneManager.GetActiveScene();
            // scene loaded
            if (!sceneBundleLoadFailed && activeScene.IsValid())
            {
                TDebug.Log("LoadSceneCoroutine: OnLoadedScene");
                OnLoadedScene.Invoke(activeScene.name);
            }
            else
            {
                TDebug.LogError("Scene failed to load.");
            }
        }

        protected virtual IEnumerator LoadSceneCoroutine(Func<AsyncOperation> loadSceneAsync, string sceneBundleName)
        {
            BritetoScreenManager screenManager = BritetoScreenManager.Instance;
            // While the screen is faded down, unused assets are freed and a collection runs before
            // the new load.
            if (screenManager != null && screenManager.CurrentFadeState == BritetoScreenManager.FadeState.Down)
            {
                yield return Resources.UnloadUnusedAssets();
                GC.Collect();
            }

            sceneBundleLoadFailed = false;
            if (sceneBundleName != null)
            {

                string sceneFilePath = Path.Combine(Application.streamingAssetsPath, platformStreamingPath + sceneBundleName);
                AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(sceneFilePath);
                yield return bundleLoadRequest;

                AssetBundle responseBundle = bundleLoadRequest.assetBundle;
                if (responseBundle == null)
                {
                    Debug.LogError("Failed to load scene asset bundle: " + sceneFilePath);
                    sceneBundleLoadFailed = true;
                    // This only exits the inner coroutine; the outer one still hides the screen
                    // and then logs the failure.
                    yield break;
                }

                // Dictionary.Add throws if the same bundle name is already mapped.
                sceneNameToAssetBundleMap.Add(sceneBundleName, responseBundle);
                yield return null;
            }
            OnBeginLoadScene.Invoke();

            AsyncOperation loadSceneOp = loadSceneAsync.Invoke();
            loadSceneOp.allowSceneActivation = true;
            yield return loadSceneOp;

            // Blocks until the new scene has registered itself and reports IsLoaded.
            yield return StartCoroutine(WaitForSceneLoad());

            BritetoScene currentScene = GetCurrentScene(currentLoadingSceneLevel);
            // The scene's sub-scenes are loaded additively after the main scene.
            yield return StartCoroutine(LoadExtraScenes(currentScene.subScenes));

            // The settings scene is made active only when its name also appears in subScenes,
            // since only then has it been loaded here.
            if (!string.IsNullOrEmpty(currentScene.globalSettingsScene)
                && Array.Exists(currentScene.subScenes, (x => x == currentScene.globalSettingsScene)) == true)
            {
                Scene settingsScene = SceneManager.GetSceneByName(currentScene.globalSettingsScene);
                SceneManager.SetActiveScene(settingsScene);
            }

            //This could take multiple frames, we need to make sure we wait until all components are in working order.
            currentScene.SceneInitialise();
            // Initialisation may span frames, so this polls once per frame.
            while (currentScene.IsInitialised == false)
            {
                yield return null;
            }

            // wait for app resume inside scene begin to avoid race conditions
            while (BritetoBehaviourManager.IsPausedForType(PauseReason.ApplicationSuspended))
            {
                yield return null;
            }

            // SceneBegin runs only after initialisation and once no ApplicationSuspended pause is
            // in effect.
            currentScene.SceneBegin();

            OnFinishLoadScene.Invoke();
        }

        protected IEnumerator LoadExtraScenes(params string[] sceneNames)
        {
            // A null array is treated as empty.
            int sceneNameCount = (sceneNames != null) ? sceneNames.Length : 0;
            for (int i = 0; i < sceneNameCount; i++)
            {
                // Each load is awaited before the next starts, so scenes load one at a time in
                // array order.
                yield return SceneManager.LoadSceneAsync(sceneNames[i], LoadSceneMode.Additive);
            }
        }

        protected IEnumerator WaitForSceneLoad()
        {
            // Polls each frame until SetCurrentScene fills the slot for the loading level.
            while (GetCurrentScene(currentLoadingSceneLevel) == null)
            {
                yield return null;
            }
            Debug.Log("LoadSceneCoroutine: currentScene.SceneAwake");
            BritetoScene currentScene = GetCurrentScene(currentLoadingSceneLevel);
            currentScene.SceneAwake();

            // SceneAwake has been called, and the scene now reports IsLoaded when ready.
            while (!currentScene.IsLoaded)
            {
                yield return null;
            }

            Debug.Log("LoadSceneCoroutine: currentScene.IsLoaded == true");
            yield return null;
            yield return null;
        }
    }
}
