/*
 * Keeps a set of ad items under AdStreamContent, keyed by ad ID. A parsed ad list response is
 * walked entry by entry: each entry goes to RequestAdImage, and the highest ID seen is kept in
 * lastAdId. ShowAd creates an AdStreamItem once a sprite is available, or drops the ID when the
 * sprite is null. About every 600 seconds of frame time, RequestNewAds re-checks each existing
 * item's display window.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class AdStream : BritetoBehaviour
    {
        [Serializable]
        public struct AdData
        {
            public int AdID;
            public string imgName;

            // optional start and end time, ad is only displayed between the start and end time. By default, ad
            // is displayed all the time.
            public bool HasStartTime;
            public bool HasEndTime;

            /// <summary>
            /// Compared against DateTime.UtcNow by AdStreamItem. The start bound is inclusive and
            /// the end bound exclusive, and each bound applies only when its Has flag is set.
            /// </summary>
            public DateTime StartTime;

            // optional end time
            public DateTime EndTime;

            // optional url. If url is specified, clicking on the ad will take the user to the link
            public string url;
        }

        [Header("Prefabs")] public AdStreamItem AdStreamItemPrefab;

        [Header("Scene Objects")]
        [SerializeField]
        public RectTransform AdStreamContent;

        // optionally show/hide background
        [SerializeField]
        public GameObject background;

        /// <summary>
        /// Keyed by AdID, so ShowAd overwrites the entry for a repeated ID with the newly created
        /// item.
        /// </summary>
        private Dictionary<int, AdStreamItem> adsList = new Dictionary<int, AdStreamItem>();
        /// <summary>
        /// Starts at -1 so that any ID of 0 or more in a response becomes the new maximum.
        /// </summary>
        private int lastAdId = -1;

        private const float UpdateFrequency = 600f;
        private float updateTimer = 0f;

#region Unity Functions

        private void Start()
        {
            BritetoBehaviourManager.AddUpdate(this, 1000);

            if(background != null)
            {
                // Hidden until ShowAd places the first ad.
                background.SetActive(false);
            }
        }

        public override void UpdateScript()
        {
            // Time.deltaTime is in seconds, so with UpdateFrequency at 600 the check runs about
            // every ten minutes. RequestNewAds resets the timer to zero.
            updateTimer += Time.deltaTime;
            if(updateTimer >= UpdateFrequency)
            {
                RequestNewAds();
            }
        }

        private void ProcessAdsResponse(WWWDataResponse response)
        {
            if(response.Error == WWWError.None)
            {
                List<AdData> Ads = response.GetJsonData<List<AdData>>();
                if(Ads != null)
                {
                    for(int i = 0; i < Ads.Count; ++i)
                    {
                        RequestAdImage(Ads[i]);
                        if(lastAdId < Ads[i].AdID)
                        {
                            lastAdId = Ads[i].AdID;
                        }
                    }
                }
            }
        }

        private void RequestAdImage(AdData ad)
        {

        }

        private void ShowAd(AdData adData, Sprite sprite)
        {
            if(sprite != null)
            {
                AdStreamItem ad = UtilityGameObject.InstantiatePrefab(AdStreamItemPrefab, AdStreamContent);
                ad.Initialise(adData, sprite);
                adsList[adData.AdID] = ad;

                if(background != null)
                {
                    background.SetActive(true);
                }
            }
            else
            {
                // A null sprite leaves no item for this ID, so later RequestNewAds passes skip it.
                adsList.Remove(adData.AdID);
            }
        }

        [ContextMenu("Request New Ads")]
        public void RequestNewAds()
        {
            updateTimer = 0f;
            foreach (KeyValuePair<int, AdStreamItem> ad in adsList)
            {
                ad.Value.CheckAdAvailability();
            }

        }

#endregion
    }
}
