/*
 * Builds and tears down the screens listed in a ScreenGroupData through BritetoScreenManager, and
 * then switches them on in order. LoadScreens or LoadScreensAsync fills spawnedScreens once,
 * guarded by hasLoaded and hasLoadedStarted. DestroyScreens unloads the screens and resets both
 * flags, which is the only way to load the group again. Enable starts at a chosen screen.
 * ProgressScreens moves on to the next ScreenProgressor, skipping entries that are not
 * ScreenProgressor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Briteto.ContentLibrary.ScreensModule
{
    [System.Serializable]
    public class ScreenGroup
    {
        /// <summary>
        /// Source list of screen entries; every method except DestroyScreens and the GetScreen
        /// lookups reads it, and GetSize reads it without a null check.
        /// </summary>
        [SerializeField] private ScreenGroupData data;

        [Header ( "Debug" )]
        public bool hasLoaded;
        /// <summary>
        /// Set as soon as a load begins and cleared only by DestroyScreens, so a second load call
        /// after the first one returns does nothing.
        /// </summary>
        private bool hasLoadedStarted;

        /// <summary>
        /// Holds the spawned screens in the order of data.Screens, minus the entries that were
        /// skipped; Enable and ProgressScreens index into this list.
        /// </summary>
        private List<BritetoScreen> spawnedScreens = new List<BritetoScreen> ();

        #region Public
        public ScreenGroupData GetData ()
        {
            return data;
        }

        // ---------------- Loading ----------------
        public void LoadScreens ( BritetoScene britetoScene = null, Canvas customCanvas = null )
        {
            // Both flags must be false, so after a load has run, a second call returns without
            // spawning anything until DestroyScreens is called.
            if ( !hasLoaded && !hasLoadedStarted )
            {
                hasLoadedStarted = true;

                if ( data != null )
                {
                    if ( britetoScene )
                    {
                        Debug.Log ( "Loading screens for scene: " + britetoScene.name );
                    }

                    // Refuses to spawn duplicates if the list still holds screens from an earlier
                    // load.
                    if ( spawnedScreens.Count > 0 )
                    {
                        Debug.LogWarning ( "Attempting to load from screengroup twice" );
                    }
                    else
                    {
                        var screenManager = Briteto.BritetoScreenManager.Instance;

                        for ( int i = 0 ; i < data.Screens.Count ; i++ )
                        {
                            // Position in data.Screens, not in spawnedScreens; when an entry is
                            // skipped the two differ (e.g. if entry 1 is skipped, data entry 2
                            // lands at list slot 1 but receives index 2).
                            int index = i;
                            var screenUsage = data.Screens [ i ].ScreenUsage;
                            bool isProduction = false;
                            // Entries whose usage is Always or Debug are spawned; any other usage
                            // value leaves isProduction false and the entry is skipped.
                            switch ( screenUsage )
                            {
                                case ScreenGroupData.BritetoScreenUsage.Always:
                                    isProduction = true;
                                    break;
                                case ScreenGroupData.BritetoScreenUsage.Debug:
                                    isProduction = true;
                                    break;
                                default:
                                    isProduction = false;
                                    break;
                            }

                            if ( isProduction )
                            {
                                // A null customCanvas is passed straight to the manager, so the
                                // manager decides the parent.
                                var newScreen = screenManager.LoadScreen<Briteto.BritetoScreen> ( data.Screens [ i ].ScreenPrefab, customCanvas );
                                spawnedScreens.Add ( newScreen );

                                var screenProgressor = newScreen as ScreenProgressor;
                                if ( screenProgressor )
                                {
                                    screenProgressor.SetScreenIndex ( this, index );
                                }
                            }
                        }
                    }
                }

                // Marked loaded even when data is null or nothing was spawned, which blocks later
                // loads until DestroyScreens.
                hasLoaded = true;
            }
        }

        /// <summary>
        /// Must be driven as a coroutine; each yield waits for one screen's load, so screens load
        /// one at a time in data order.
        /// </summary>
        public IEnumerator LoadScreensAsync ( BritetoScene britetoScene = null, Canvas customCanvas = null )
        {
            if ( !hasLoaded && !hasLoadedStarted )
            {
                hasLoadedStarted = true;

                if ( data != null )
                {
                    if ( britetoScene )
                    {
                        Debug.Log ( "Loading screens for scene: " + britetoScene.name );
                    }

                    if ( spawnedScreens.Count > 0 )
                    {
                        Debug.LogWarning ( "Attempting to load from screengroup twice" );
                    }
                    else
                    {
                        var screenManager = BritetoScreenManager.Instance;

                        for ( int i = 0 ; i < data.Screens.Count ; i++ )
                        {
                            int index = i;
                            var screenUsage = data.Screens [ i ].ScreenUsage;
                            bool isProduction = false;
                            switch ( screenUsage )
                            {
                                case ScreenGroupData.BritetoScreenUsage.Always:
                                    isProduction = true;
                                    break;
                                case ScreenGroupData.BritetoScreenUsage.Debug:
                                    isProduction = true;
                                    break;
                                default:
                                    isProduction = false;
                                    break;
                            }


                            if ( isProduction )
                            {
                                BritetoScreen newScreen = null;
                                // The callback stores the loaded screen, which is read only after
                                // the yield resumes.
                                yield return screenManager.LoadScreenAsync<BritetoScreen> ( data.Screens [ i ].ScreenPrefab, s => newScreen = s, customCanvas );
                                spawnedScreens.Add ( newScreen );

                                var screenProgressor = newScreen as ScreenProgressor;
                                if ( screenProgressor )
                                {
                                    screenProgressor.SetScreenIndex ( this, index );
                                }
                            }
                        }
                    }
                }
                else if ( data == null )
                {
                    // Only this async path warns on missing data; LoadScreens silently marks
                    // itself loaded.
                    Debug.LogWarning ( "Screen group has no data" );
                }

                hasLoaded = true;
            }
        }

        /// <summary>
        /// Unload the spawned screens when exiting the scene.
        /// </summary>
        public void DestroyScreens ()
        {
            // Does nothing before a load has finished, so a call during an unfinished async load
            // leaves its screens in place.
            if ( hasLoaded )
            {
                hasLoaded = false; // have to set before as has condition is set used as if it was not the loaded screen will not be destroyed
                hasLoadedStarted = false;

                Debug.Log ( "Destroying screens: " + spawnedScreens.Count );

                var screenManager = BritetoScreenManager.Instance;
                // Without a manager the screens are not unloaded, yet the list is still cleared
                // below and the flags are already reset.
                if ( screenManager != null )
                {
                    // Walks from the end, unloading the last spawned screen first.
                    for ( int i = spawnedScreens.Count - 1 ; i >= 0 ; i-- )
                    {
                        // Entries that test false (null or destroyed) are passed over rather than
                        // sent to the manager.
                        if ( spawnedScreens [ i ] ) { screenManager.UnloadScreen ( spawnedScreens [ i ] ); }
                    }
                }
                spawnedScreens.Clear (); // It is better to clear the list than to null it.
            }
        }
        #endregion

        #region Screen Count
        /// <summary>
        /// Matches the object name and returns the first hit, or null when there is none.
        /// </summary>
        public BritetoScreen GetScreen ( string screenName )
        {
            for ( int i = 0 ; i < this.spawnedScreens.Count ; i++ )
            {
                if ( spawnedScreens [ i ] && spawnedScreens [ i ].name == screenName )
                {
                    return spawnedScreens [ i ];
                }
            }
            return null;
        }

        public T GetScreen<T> ( string screenName ) where T : BritetoScreen
        {
            for ( int i = 0 ; i < this.spawnedScreens.Count ; i++ )
            {
                if ( spawnedScreens [ i ] && spawnedScreens [ i ].name == screenName )
                {
                    // Returns null if the first name match is not a T; it does not go on to look
                    // for a later match.
                    return spawnedScreens [ i ] as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts data entries, which can exceed spawnedScreens.Count when some were skipped.
        /// </summary>
        public int GetSize ()
        {
            return this.data.Screens.Count;
        }

        public void Enable ( int startIndex = 0 )
        {
            // Valid only for 0 <= startIndex < spawned count; e.g. with 3 screens, 3 falls to the
            // error branch and -1 does too.
            if ( startIndex >= 0 && startIndex < this.spawnedScreens.Count && this.spawnedScreens.Count > 0 )
            {
                if ( spawnedScreens [ startIndex ] )
                {
                    var screenProgressor = spawnedScreens [ startIndex ] as ScreenProgressor;

                    if ( screenProgressor )
                    {
                        Debug.Log ( "Progressing screen at: " + startIndex + $":{screenProgressor.name}," + " at time: " + Time.time );
                        screenProgressor.Enable ( false );
                    }
                    else
                    {
                        Debug.LogError ( spawnedScreens [ startIndex ].name + " does not inherit from ScreenProgressor." );
                        // A screen that is not a ScreenProgressor is left as is, and the next one
                        // is tried instead.
                        ProgressScreens ( startIndex );
                    }
                }
                else
                {
                    ProgressScreens ( startIndex );
                }
            }
            else if ( this.spawnedScreens.Count == 0 )
            {
                Debug.LogWarning ( "spawnedScreens.Count is zero." );
                return;
            }
            else
            {
                Debug.LogError ( "startIndex is not correct: " + startIndex + ", Size: " + this.spawnedScreens.Count );
            }
        }

        /// <summary>
        /// Takes the index of the current screen, not of the target; the next screen is screenIndex
        /// + 1.
        /// </summary>
        public void ProgressScreens ( int screenIndex )
        {
            ++screenIndex; // Start at the second index.

            // Past the end of the list it stops silently, which ends the chain.
            if ( screenIndex < this.spawnedScreens.Count )
            {
                var screenProgressor = spawnedScreens [ screenIndex ] as ScreenProgressor;
                if ( screenProgressor )
                {
                    screenProgressor.Enable ( false );
                }
                else
                {
                    if ( spawnedScreens [ screenIndex ] )
                    {
                        Debug.LogWarning ( $"{spawnedScreens [ screenIndex ].name} does not inherit from ScreenProgressor." );
                    }
                    else
                    {
                        Debug.LogWarning ( $"{screenIndex} is null." );
                    }
                    // Recurses to skip the bad entry; e.g. from 0, if slot 1 is not a
                    // ScreenProgressor and slot 2 is, slot 2 is enabled.
                    ProgressScreens ( screenIndex );
                }
            }
        }
        #endregion
    }
}
