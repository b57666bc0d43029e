/*
 * Runs when the scene begins and chooses what to load from the static LoadType. The scene also
 * publishes itself as the static Instance. Because LoadType is static, it persists between scene
 * begins. The default OnButton only switches LoadType to MainMenu and returns, so the next begin
 * starts LoadMainMenu. TitleScreen enables the "ScreenTitle" screen.
 */
using Briteto;
using Briteto.ContentLibrary;
using System.Collections;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class SceneStructureBase : BritetoScene
    {
        public static SceneStructureBase Instance = null;
        public static SceneStructureLoadType LoadType = SceneStructureLoadType.OnButton;

        public override void SceneBegin()
        {
            base.SceneBegin();

            SceneStructureBase.Instance = this;

            if (SceneStructureBase.LoadType == SceneStructureLoadType.OnButton) {
                LoadType = SceneStructureLoadType.MainMenu;
                return;
            }
            else if (SceneStructureBase.LoadType == SceneStructureLoadType.MainMenu)
            {
                // The base LoadMainMenu only waits one frame, so subclasses supply the actual
                // loading.
                StartCoroutine(LoadMainMenu());
            }
            else if (SceneStructureBase.LoadType == SceneStructureLoadType.TitleScreen) {
                BeginTitleScreen();
                return;
            }        
        }

        public virtual void BeginTitleScreen() {
            BritetoScreenManager.Instance.SetScreenEnabled("ScreenTitle", true);
        }

        protected virtual IEnumerator LoadMainMenu() {
            yield return null;
        }
    }
}
