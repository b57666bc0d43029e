using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

namespace Briteto.ContentLibrary.UIModule {
	[ExecuteInEditMode, DisallowMultipleComponent]
	public class ConsoleSafeRegion : BritetoBehaviour
	{
        public class SafeAreaDefinition
        {
            public bool Percentile; // true = use percentages, false = use pixels
            public Rect SafeTitleArea;
            public Rect SafeActionArea;
            public Vector2 NativeResolution;

            public SafeAreaDefinition(bool percentile, Rect safeTitleArea, Rect safeActionArea, Vector2 resolution)
            {
                Percentile = percentile;
                SafeTitleArea = safeTitleArea;
                SafeActionArea = safeActionArea;

                NativeResolution = resolution;
            }
        }

		private static readonly SafeAreaDefinition[] SafeAreaPerPlatform = 
			{
				new SafeAreaDefinition 
				(
					true, // I want it in percent
					new Rect(0.05f, 0.05f, 1.0f-0.05f*2, 1.0f-0.05f*2), // Outside/100%
					new Rect(0.035f, 0.035f, 1.0f-0.035f*2, 1.0f-0.035f*2), // Inside/90%
					Vector2.zero // No native resolution, so we'll get the current res
				),
                // These resolutions are just placeholders
                new SafeAreaDefinition
                (
                   false, // I want it in pixels, because even OUR guidelines are inconsistent
                   new Rect(100, 40, 0x6B8, 0x3e8), // Outside/1920x1080
                   new Rect(64, 32, 0x700, 0x3F8), // Inside/1920x1080
                   new Vector2(1920, 1080)
                ),
                new SafeAreaDefinition
                (
                    false, // I want it in pixels, because even OUR guidelines are inconsistent
                    new Rect(100, 40, 0x6B8, 0x3e8), // Outside/1920x1080
                    new Rect(64, 32, 0x700, 0x3F8), // Inside/1920x1080
                    new Vector2(1920, 1080)
                ),
                new SafeAreaDefinition
                (
                    false, // I want it in pixels, because even OUR guidelines are inconsistent
                    new Rect(100, 40, 0x6B8, 0x3e8), // Outside/1920x1080
                    new Rect(64, 32, 0x700, 0x3F8), // Inside/1920x1080
                    new Vector2(1920, 1080)
                ),
			};

		// List of platforms. Currently: 0: SMPTE, 1: XboxOne, 2: PS4, 3: WiiU
		public enum Platform
		{
			SMPTE = 0, XboxOne = 1, PS4 = 2, WiiU = 3
		}
		[SerializeField] Platform platform = Platform.SMPTE;
		public SafeAreaDefinition CurrentSafeArea { get { return SafeAreaPerPlatform[(int)platform]; } }

		[SerializeField] bool showInGameView = false; // Set the GameView
		[SerializeField] public bool showInSceneView = false; // Set the Sceneview (in-editor only)
        [Space] public bool ShowAreaName = true; // Debug: Show the name onscreen
        public Color GameAreaColor = new Color(1f, 1f, 1f, 0.75f);

		public void ResetTrigger()
        {
			triggered = false;
		}
		public void TriggerToggleActive()
        {
			if (!triggered)
			{
				showInGameView = !showInGameView;
				triggered = true;
			}
		}

		bool triggered = false;
		Rect actionSafeArea;
		Rect titleSafeArea;

        void DrawSafeZones()
        {
            GUI.color = GameAreaColor;

            var currentArea = CurrentSafeArea;
            float width = Screen.width;
            float height = Screen.height;

            // Pixel areas are used as they are, so they are scaled by 1
            if (!currentArea.Percentile)
            {
                width = 1.0f;
                height = 1.0f;
            }

            actionSafeArea.Set(width * currentArea.SafeActionArea.xMin, height * currentArea.SafeActionArea.yMin, width * currentArea.SafeActionArea.width, height * currentArea.SafeActionArea.height);
            titleSafeArea.Set(width * currentArea.SafeTitleArea.xMin, height * currentArea.SafeTitleArea.yMin, width * currentArea.SafeTitleArea.width, height * currentArea.SafeTitleArea.height);

            if (ShowAreaName)
            {
                GUI.Box(actionSafeArea, "Action Safe Area");
                GUI.Box(titleSafeArea, "Title Safe Area");
            }
        }
	}

}
