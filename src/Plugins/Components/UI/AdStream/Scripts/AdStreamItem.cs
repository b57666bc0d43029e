/*
 * Represents one ad entry. Initialise stores the ad data, enables clicking only when a url is set,
 * and sizes the item to the sprite's aspect ratio at the parent's width. It then shows or hides
 * the item according to its time window.
 */
using System;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{ 
    public class AdStreamItem : MonoBehaviour
    {
        [Header("SceneObjects")]
        [SerializeField]
        private Button button;

        [SerializeField]
        private Image image;

        [SerializeField]
        private LayoutElement layoutElement;

        private AdStream.AdData adData;

        public void Initialise(AdStream.AdData adData, Sprite sprite)
        {
            this.adData = adData;

            bool hasLink = !String.IsNullOrEmpty(adData.url);

            button.enabled = hasLink;
            image.raycastTarget = hasLink;

            image.sprite = sprite;

            // This is the sprite's height-to-width ratio. For a 400 by 200 texture rect it is 0.5,
            // and a 300-wide parent then gives a preferred height of 150.
            float height = (image.sprite.textureRect.height / image.sprite.textureRect.width);
            float width = (transform.parent as RectTransform).rect.width;

            layoutElement.preferredHeight = width * height;
            gameObject.SetActive(false);
            CheckAdAvailability();
        }

        public void CheckAdAvailability()
        {
            DateTime now = DateTime.UtcNow;
            bool validTime = true;

            // With a start of 10:00 and an end of 12:00 UTC, the item shows from 10:00 up to, but
            // not including, 12:00.
            if(adData.HasStartTime & validTime)
            {
                validTime = adData.StartTime <= now;
            }

            if(adData.HasEndTime & validTime)
            {
                validTime = now < adData.EndTime;
            }

            gameObject.SetActive(validTime);
        }

        public void BtnEvent_LinkClicked()
        {
            if(!String.IsNullOrEmpty(adData.url))
            {
                Application.OpenURL(adData.url);
            }
        }
    }
}
