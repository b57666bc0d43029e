using System.Collections;
using System.Collections.Generic;
using System;

#if UNITY_6000_0_OR_NEWER
using UnityObject = UnityEngine.Object;
#endif
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    public class ScreenManager : Singleton<ScreenManager>
    {
        private const string SCREENS_RESOURCES_PATH = "Game/Screens/";

        [SerializeField, Tooltip( "Should be set to match the order of the CanvasType enum in ScreenManager.cs" )]
        private Transform[] canvasParents;

        [Header( "Preinitialised Variables" )]
        [SerializeField]
        private UILayout screenUILayout = default;

        [Header( "Scene Objects" )]
        [SerializeField]
        private CanvasGroup FullScreenFader = default;
        [SerializeField]
        private Camera MainCamera = default;

        protected Dictionary<Type, IScreen> Screens { get; private set; }

        private Coroutine screensLoadingCoroutine = null;
        public bool ScreensLoading => screensLoadingCoroutine != null;
        public UILayout UILayout => screenUILayout;

        protected Stack<IScreen> screenStack;
        
        protected override void Awake()
        {
            base.Awake();

            screenStack = new Stack<IScreen>();

            screensLoadingCoroutine = StartCoroutine( LoadScreens() );
            FullScreenFader.SetCanvasActive( false );

            if ( GameManager.Instance.SelectedLayout != screenUILayout )
            {
                Debug.Log( "Screen Manager's UILayout doesn't match the Game Managers" );
            }
        }

        private IEnumerator LoadScreens() 
        {
            Screens = new Dictionary<Type, IScreen>();

            // Collect screens already initialised in the scene.
            BritetoBehaviour[] allBehaviours = FindObjectsOfType<BritetoBehaviour>();
            foreach ( BritetoBehaviour behaviour in allBehaviours )
            {
                if ( behaviour is IScreen )
                {
                    Screens.Add( behaviour.GetType(), behaviour.GetComponent<IScreen>() );
                }
            }

            // Instantiate screens with a delay between each.
            for ( var i = 0; i < screenPrefabs.Length; ++i )
            {
                IScreen screenPrefab = screenPrefabs[i].GetComponent<IScreen>();
                if ( screenPrefab != null ) 
                {
                    InstantiateScreen( screenPrefab );
                }
                else
                {
                    Debug.LogError( $"Screen does not have IScreen Component", screenPrefabs[i] );
                }

                yield return new WaitForSeconds( 0.1f );
            }

            screensLoadingCoroutine = null;
        }

        public IScreen InstantiateScreen( IScreen screenPrefab )
        {
            IScreen screen = null;
            if ( screenPrefab != null )
            {
                CanvasType type = screenPrefab.CanvasParent;
            
                Transform canvasParent = canvasParents[(int)type];
                GameObject screenObject = screenPrefab.MonoBehaviour.gameObject.Instantiate( canvasParent );
                screen = screenObject.GetComponent<IScreen>();

                Type screenType = screen.GetType();
                if ( Screens.ContainsKey( screenType ) )
                {
                    if ( Screens[screenType] != null )
                    {
                        Debug.LogWarning( $"Screen: {screenObject.name} currently exists in the scene! Replacing it with prefab." );
                        Destroy( Screens[screenType].MonoBehaviour.gameObject );
                    }

                    Screens[screenType] = screen;
                }
                else
                {
                    Screens.Add( screenType, screen );
                }
            }

            return screen;
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public static void SetFullScreenFaderActive( bool active )
        {
            Instance.FullScreenFader.SetCanvasActive( active );
        }
        
        public static IScreen OpenScreen<T>( object openData = null ) where T : IScreen
        {
            var result = GetScreen<T>() as IScreen;
            if ( result != null )
            {
                if ( !result.IsOpen )
                {
                    result.Open( openData );
                    Instance.screenStack.Push( result );
                }
            }
            return result;
        }

        public static void RefreshScreen<T>( object openData = null ) where T : IScreen
        {
            var screen = GetScreen<T>() as IScreen;
            if ( screen != null )
            {
                if ( screen.IsOpen )
                {
                    screen.Open( openData );
                }
                else
                {
                    screen.Open( openData );
                    Instance.screenStack.Push( screen );
                }
            }
        }

        public static void CloseScreen<T>() where T : IScreen
        {
            var screen = GetScreen<T>() as IScreen;
            var stack = Instance.screenStack;
            if ( screen != null && stack.Contains( screen ) )
            {
                IScreen popScreen = null;
                while ( screen != popScreen )
                {
                    popScreen = stack.Pop();
                    popScreen.Close();
                }
            }
        }

        public static void CloseScreen( IScreen screen )
        {
            var stack = Instance.screenStack;
            if ( screen != null && stack.Contains( screen ) )
            {
                IScreen popScreen = null;
                while ( screen != popScreen )
                {
                    popScreen = stack.Pop();
                    popScreen.Close();
                }
            }
        }

        public static void CloseCurrentScreen()
        {
            Instance.screenStack.Pop().Close();
        }

        public static void CloseAllScreens()
        {
            var stack = Instance.screenStack;
            if ( stack != null )
            {
                while ( stack.Count > 0 )
                {
                    stack.Pop().Close();
                }
            }
        }

        public static bool IsScreenOpen<T>() where T : IScreen
        {
            var screen = GetScreen<T>() as IScreen;
            if ( screen == null )
            {
                return false;
            }
            return screen.IsOpen;
        }

        public static T GetScreen<T>() where T : IScreen
        {
            IScreen screen = null;
            if( Instance != null && Instance.Screens.ContainsKey( typeof(T) ) )
            {
                screen = Instance.Screens[typeof(T)];
            }
            return (T)screen;
        }

        public static IScreen GetScreen( Type type )
        {
            IScreen screen = null;
            if( Instance.Screens.ContainsKey( type ) )
            {
                screen = Instance.Screens[type];
            }
            return screen;
        }

        public GameObject[] screenPrefabs;

        public enum CanvasType
        {
            SubBody,
            Body,
            OverlayRacing,
            OverlayMenu,
            SideMenu,
            Header,
            Count
        }
    }
}
