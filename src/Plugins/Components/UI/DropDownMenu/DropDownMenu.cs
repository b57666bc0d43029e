/*
 * Opens and closes a dropdown panel by animating its vertical scale and CanvasGroup alpha over
 * about 0.2 seconds. IsOpen switches as soon as an animation starts. A new request stops the
 * running animation and continues from wherever it left off. After an opening finishes, a watcher
 * coroutine closes the panel when the left mouse button is released.
 */
using System.Collections;
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class DropdownMenu : BritetoBehaviour
    {
        [SerializeField]
        private RectTransform dropdownContainerTransform;
        [SerializeField]
        private CanvasGroup dropdownContainerCanvasGroup;
        [SerializeField]
        private bool startClosed = true;
        [SerializeField]
        private bool closeOnInteraction = true;

        private Coroutine OpenCloseCoroutine;
        private Coroutine CheckClickCoroutine;


        public bool IsOpen { get; private set; }


        protected RectTransform DropDownContainerTransform
        {
            get
            {
                return dropdownContainerTransform;
            }
        }

        protected override void Awake()
        {
            if(startClosed)
            {
                IsOpen = false;
            }
            else
            {
                IsOpen = true;
            }

            // The starting state is applied without animation: scale y is 0 when closed and 1 when
            // open.
            Vector3 scale = dropdownContainerTransform.transform.localScale;
            scale.y = IsOpen ? 1 : 0;
            dropdownContainerTransform.transform.localScale = scale;

            dropdownContainerCanvasGroup.SetCanvasActive(IsOpen);
        }

        public void OpenDropDownMenu()
        {
            if(!IsOpen)
            {
                if(OpenCloseCoroutine != null)
                {
                    StopCoroutine(OpenCloseCoroutine);
                }

                OpenCloseCoroutine = StartCoroutine(SetMenuVisibility(true));
            }
        }

        public void CloseDropDownMenu()
        {
            if(IsOpen)
            {
                if(OpenCloseCoroutine != null)
                {
                    StopCoroutine(OpenCloseCoroutine);
                }

                OpenCloseCoroutine = StartCoroutine(SetMenuVisibility(false));
            }
        }

        public void ToggleDropDownMenu()
        {
            if(OpenCloseCoroutine != null)
            {
                StopCoroutine(OpenCloseCoroutine);
            }

            // Toggling mid-animation reverses it, because IsOpen already holds the target of the
            // animation in progress.
            OpenCloseCoroutine = StartCoroutine(SetMenuVisibility(!IsOpen));
        }

        private IEnumerator SetMenuVisibility(bool open)
        {
            if(CheckClickCoroutine != null)
            {
                StopCoroutine(CheckClickCoroutine);
            }
            CheckClickCoroutine = null;

            // Set before animating so that Open and Close checks made during the animation see the
            // target state.
            IsOpen = open;

            CanvasGroup canvasGroup = dropdownContainerCanvasGroup;
            Vector3 BeginScale = dropdownContainerTransform.transform.localScale;
            float timeStarted = Time.time;
            float lerpTime = 0.2f;
            float timePassed = 0;

            while(timePassed <= lerpTime)
            {
                timePassed = Time.time - timeStarted;

                float Alpha = dropdownContainerCanvasGroup.alpha;
                float percent = timePassed / lerpTime;

                // Each frame lerps from the current value toward the target by elapsed/0.2, which
                // gives an eased curve; at 0.1 s a closed menu jumps to 0.5. Once elapsed passes
                // 0.2 the factor exceeds 1, Mathf.Lerp clamps it, and the last frame lands exactly
                // on 0 or 1.
                BeginScale.y = Mathf.Lerp(BeginScale.y, IsOpen ? 1 : 0, percent);
                Alpha = Mathf.Lerp(Alpha, IsOpen ? 1 : 0, percent);

                dropdownContainerTransform.localScale = BeginScale;
                canvasGroup.alpha = Alpha;

                // Wait until the next render frame
                yield return null;
            }

            canvasGroup.SetCanvasActive(open);
            OpenCloseCoroutine = null;

            if(open)
            {
                // Clicks are watched only after the opening animation completes.
                CheckClickCoroutine = StartCoroutine(HideOnClick());
            }
        }

        private IEnumerator HideOnClick()
        {
            while(IsOpen)
            {
                if(Input.GetMouseButtonUp(0))
                {
                    // With closeOnInteraction set, any release closes the menu, even one inside
                    // it. Otherwise only releases outside the container, tested against
                    // Camera.main, close it.
                    if(closeOnInteraction || !RectTransformUtility.RectangleContainsScreenPoint(DropDownContainerTransform, Input.mousePosition, Camera.main))
                    {
                        CloseDropDownMenu();
                    }
                }
                yield return null;
            }

        }
    }
}
