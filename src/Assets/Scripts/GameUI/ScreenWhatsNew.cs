/*
 * Groups the feature list's entries into pages of at most one feature per panel, keeping only
 * features supported on this platform, and plays one page at a time with staggered panel
 * transitions. Enable reads the last logged-in version from PlayerPrefs and builds the pages on
 * its first call. It then hides every panel instantly, opens the screen only under a version rule,
 * and stores the current version. OnEnableComplete starts the ShowPage coroutine at initialPage,
 * and the page buttons start it again with the neighbouring index. The buttons stay disabled while
 * a page animates.
 */
using TMPro;
using System;
using System.Text;
using System.Linq;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

namespace Briteto.VELNETIX
{
    public class ScreenWhatsNew : ALVATIAScreen
    {
        [SerializeField] private WhatsNewFeatureList featureList;
        [SerializeField] private NewFeaturePanel[] featurePanels;
        [SerializeField] private BritetoTextMeshProAddOn titleText;
        [SerializeField] private BritetoTextMeshProAddOn currentPageText;
        [SerializeField] private Button previousPageButton;
        [SerializeField] private Button nextPageButton;

        /// <summary>
        /// Set once the pages are built, so the feature list is read and paged only on the first
        /// Enable of this component.
        /// </summary>
        private bool initialised;
        /// <summary>
        /// Becomes true when an entry whose version equals the current one has at least one feature
        /// supported on this platform; it drives both the choice of initialPage and whether Enable
        /// opens the screen.
        /// </summary>
        private bool thisVersionHasUpdates;

        private List<FeaturePage> pages;
        private int initialPage;

        /// <summary>
        /// Index into pages of the last requested page; ShowNextPage and ShowPreviousPage step one
        /// from it.
        /// </summary>
        private int pageIndex = 0;

        public override void Enable(bool instant = false)
        {
            // PlayerPrefs falls back to the current version, so on a first launch the stored and
            // current versions compare equal and the screen opens.
            Version lastLoggedInVersion = new Version(PlayerPrefs.GetString("LastLoggedInVersion", GameConstants.Version));
            if (!initialised)
            {
                InitialiseNewFeaturePanels();
            }

            // disable the panels manually to hide the text until we use it;
            for (int i = 0; i < featurePanels.Length; ++i)
            {
                featurePanels[i].StartTransition(false, 0);
            }

            // This reduces to: open when the stored version equals the current one, or when the
            // current version has entries. The buttons stay disabled until ShowPage finishes.
            if ((lastLoggedInVersion != GameConstants.Version && thisVersionHasUpdates) || lastLoggedInVersion == GameConstants.Version)
            {
                base.Enable(instant);
                previousPageButton.interactable = false;
                nextPageButton.interactable = false;
            }

            // Stored even when the screen stays closed, so on the next Enable the versions match
            // and the screen opens.
            SetLastVersionLogged();
        }

        public override void OnEnableComplete()
        {
            base.OnEnableComplete();

            // The first page skips the hide pass because Enable already hid every panel with zero
            // duration.
            StartCoroutine(ShowPage(initialPage, true));
        }

        public void SetLastVersionLogged()
        {
            PlayerPrefs.SetString("LastLoggedInVersion", GameConstants.Version);
        }

        public void ShowNextPage()
        {
            StartCoroutine(ShowPage(pageIndex + 1));
        }
        public void ShowPreviousPage()
        {
            StartCoroutine(ShowPage(pageIndex - 1));
        }

        private IEnumerator ShowPage(int showingPageIndex, bool skipDisable = false)
        {
            pageIndex = showingPageIndex;

            previousPageButton.interactable = false;
            nextPageButton.interactable = false;

            // showingPageIndex must lie within pages; the page buttons only become interactable
            // when a neighbouring page exists.
            FeaturePage page = pages[showingPageIndex];
            titleText.SetFormatArg(0, page.Version);
            // Shown one-based; format arg 1 of the same text holds the page total set in
            // GeneragePages.
            currentPageText.SetFormatArg(0, (showingPageIndex+1).ToString());

            const float transitionDuration = 0.2f;
            const float delayDuration = 0.05f;

            if (!skipDisable)
            {
                for (int i = 0; i < featurePanels.Length; i++)
                {
                    featurePanels[i].StartTransition(false, transitionDuration);
                    yield return new WaitForSeconds(delayDuration);
                }
            }

            // Hides start 0.05 s apart, and this extra 0.15 s wait lets the last hide, started
            // 0.05 s earlier, run its full 0.2 s before new content appears.
            yield return new WaitForSeconds(transitionDuration - delayDuration);

            for (int i = 0; i < featurePanels.Length; i++)
            {

                // Panels past the page's feature count are cleared with no transition or delay;
                // e.g. a last page with 1 feature and 3 panels animates panel 0 and clears panels
                // 1 and 2.
                if (page.Features.Length > i)
                {
                    featurePanels[i].SetContent(page.Features[i]);
                    featurePanels[i].StartTransition(true, transitionDuration);
                    yield return new WaitForSeconds(delayDuration);
                }
                else
                {
                    featurePanels[i].SetNoContent();
                }
            }

            yield return new WaitForSeconds(transitionDuration - delayDuration);

            // Set only after the show pass and one more settle wait, so the buttons cannot start a
            // second page change while this one animates.
            previousPageButton.interactable = showingPageIndex > 0;
            nextPageButton.interactable = showingPageIndex < pages.Count - 1;
        }

        private void InitialiseNewFeaturePanels()
        {
            WhatsNewFeatureList.VersionFeatures[] versionFeatures = featureList.GetNewFeatures();

            GeneragePages(versionFeatures);

            initialised = true;
        }

        private void GeneragePages(WhatsNewFeatureList.VersionFeatures[] features)
        {
            pages = new List<FeaturePage>();
            // Page size is the panel count; with no panels or no list, no pages are made and the
            // total shown is 0.
            int maxFeaturesPerPage = featurePanels == null ? 0 : featurePanels.Length;
            if (features != null && maxFeaturesPerPage > 0)
            {
                for (int i = 0; i < features.Length; ++i)
                {
                    if (features != null && features[i].NewFeatures != null)
                    {
                        WhatsNewFeatureList.NewVersionFeatures[] newFeatures = features[i].NewFeatures.Where(x => x.PlatformSupportedFeature()).ToArray();
                        if (newFeatures != null)
                        {
                            // E.g. 7 supported features and 3 panels give ceil(7/3) = 3 pages
                            // holding 3, 3 and 1 features; an entry with no supported features
                            // yields 0 pages and is skipped.
                            int numPages = Mathf.CeilToInt((float)newFeatures.Length / maxFeaturesPerPage);
                            if (numPages > 0)
                            {
                                // The current version's first page becomes the start page, and
                                // later entries with other versions leave it unchanged. Until that
                                // match, each entry with pages overwrites initialPage, so with no
                                // match it ends at the first page of the last such entry.
                                if(features[i].Version == GameConstants.Version)
                                {
                                    initialPage = pages.Count;
                                    thisVersionHasUpdates = true;
                                }

                                if(!thisVersionHasUpdates)
                                {
                                    initialPage = pages.Count;
                                }

                                for (int pageIndex = 0; pageIndex < numPages; ++pageIndex)
                                {
                                    FeaturePage newPage = new FeaturePage();
                                    newPage.Version = features[i].Version;
                                    // Skip and Take cut the filtered array into consecutive chunks
                                    // in list order.
                                    newPage.Features = newFeatures.Skip(pageIndex * maxFeaturesPerPage).Take(maxFeaturesPerPage).ToArray();
                                    pages.Add(newPage);
                                }
                            }
                        }
                    }
                }
            }
            currentPageText.SetFormatArg(1, pages.Count().ToString());
        }

        /// <summary>
        /// One screenful: the version shown in the title and up to one feature per panel.
        /// </summary>
        private class FeaturePage
        {
            public Version Version;
            public WhatsNewFeatureList.NewVersionFeatures[] Features;
        }
    }
}
