/*
 * While the button is pressed, a coroutine keeps calling OnPointerClick with the event data from
 * the press. Pressing stops any running repeat and starts a new one, and releasing stops it, so at
 * most one repeat runs per button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Briteto.ContentLibrary.UIModule
{
    /// <summary>
    /// Button that keeps raising clicks while it is held down, repeating faster after a while.
    /// </summary>
    /// <seealso cref="Briteto.ContentLibrary.UIModule.BritetoUISpinner{T}"/>
    public class ButtonRepeating : Button
    {
        private Coroutine heldCoroutine = null;
        
        private float HoldRepeatTime = 0.3f;
        private float SpedUpRepeatTime = 0.05f;
        private float SpeedUpOverTime = 1.5f;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (heldCoroutine != null)
            {
                StopCoroutine(heldCoroutine);
            }
            
            heldCoroutine = StartCoroutine(RepeatHeldCoroutine(eventData));
        }
        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if(heldCoroutine != null)
            {
                StopCoroutine(heldCoroutine);
            }
            heldCoroutine = null;
        }

        public IEnumerator RepeatHeldCoroutine(PointerEventData eventData)
        {
            // With the defaults, clicks come about 0.3 s apart. At the first click after more than
            // 1.5 s of holding, the interval drops to 0.05 s. A SpeedUpOverTime of zero or less
            // keeps the slow rate.
            float repeatTime = HoldRepeatTime;

            float totalElapsedTime = 0;
            float elapsedTime = 0;

            while (true)
            {
                while (elapsedTime < repeatTime)
                {
                    elapsedTime += Time.deltaTime;
                    totalElapsedTime += Time.deltaTime;
                    yield return null;
                }
                this.OnPointerClick(eventData);
                // Subtracting instead of resetting keeps the frame overshoot, so long frames do
                // not stretch the average interval.
                elapsedTime -= repeatTime;

                if(SpeedUpOverTime > 0)
                {
                    if(totalElapsedTime > SpeedUpOverTime)
                    {
                        repeatTime = SpedUpRepeatTime;
                    }
                }
            } 
        }
    }
}
