/*
 * Hides its own GameObject on Awake. ReloadScene asks GameManager to load the main scene with both
 * flags false.
 */
using UIWidgets;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class DEBUG_ResetScene : BritetoBehaviour

    {
        protected override void Awake()
        {
            base.Awake();
            gameObject.SetActive(false);
        }
        public void ReloadScene()
        {
            GameManager.Instance.LoadMainScene(false, false);

        }
    }
}
