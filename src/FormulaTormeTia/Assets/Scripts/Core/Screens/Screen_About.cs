/*
 * Drives the About screen: it shows the running version and one of two panels, either update
 * available or up to date. Awake shows the up-to-date panel by default. On Enable, the server info
 * from the database manager decides which panel shows. After each panel change the button layout
 * is rebuilt. Click handlers open an external site and a mail client, or switch to the
 * release-notes and legal screens.
 */
using UnityEngine;
using UnityEngine.UI;

using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class ScreenAbout : ALVATIAScreen
    {
        [SerializeField]
        private BritetoTextMeshProAddOn currentVersionText;
        
        [SerializeField]
        private LayoutGroup buttonGroup;

        [SerializeField]
        private CanvasGroup updateAvailableGroup;
        [SerializeField]
        private CanvasGroup upToDateGroup;

        private ServerInfo serverInfo = null;

        protected override void Awake()
        {
            base.Awake();

            // Fills format slot 0 of the version label with the client version constant.
            currentVersionText.SetFormatArg(0, GameConstants.Version);
            upToDateGroup.SetCanvasActive(true);
            updateAvailableGroup.SetCanvasActive(false);
            // Each panel is hidden by scale as well as by canvas state, and the two are always
            // kept in step.
            upToDateGroup.GetComponent<RectTransform>().localScale = Vector3.one;
            updateAvailableGroup.GetComponent<RectTransform>().localScale = Vector3.zero;
            
            // Disabling and re-enabling the LayoutGroup forces it to lay out the buttons again
            // after the panel scales change.
            buttonGroup.enabled = false;
            buttonGroup.enabled = true;
        }

        public override void Enable(bool instant = false)
        {
            base.Enable(instant);

            // The update check runs only until server info is found. If the manager or its info is
            // missing, it retries on the next Enable, and after success it never rechecks.
            if (serverInfo == null)
            {
                DatabaseManager databaseManager = Singleton<DatabaseManager>.Instance;
                if (databaseManager != null)
                {
                    serverInfo = databaseManager.ServerInfo;
                }
                if (serverInfo != null)
                {
                    bool updateExists = serverInfo.DoesClientUpdateExist();
                    updateAvailableGroup.SetCanvasActive(updateExists);
                    upToDateGroup.SetCanvasActive(!updateExists);
                    updateAvailableGroup.GetComponent<RectTransform>().localScale = updateExists ? Vector3.one : Vector3.zero;
                    upToDateGroup.GetComponent<RectTransform>().localScale = !updateExists ? Vector3.one : Vector3.zero;
                    buttonGroup.enabled = false;
                    buttonGroup.enabled = true;
                }
            }
        }

        public void GetUpdate_OnClick()
        {
            // Opens the external site in the system browser.
            Application.OpenURL("https://www.racing-form.example/");
        }
        
        public void ShowReleaseNotes_OnClick()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenWhatsNewNameHash);
        }

        public void ShowTermsOfUse_OnClick()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenLegalHash);
        }
        
        public void ContactUs_OnClick()
        {
            // The mailto scheme hands off to the device's mail client.
            Application.OpenURL("mailto:info@racing-form.example");
        }
    }
}
