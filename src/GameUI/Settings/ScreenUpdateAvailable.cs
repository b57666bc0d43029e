/*
 * Opens itself at start when the database manager's server info reports a client update, and its
 * button handler sends the player to the download page in the browser.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class ScreenUpdateAvailable : BritetoScreen
    {

        protected override void ScreenStart()
        {
            base.ScreenStart();

            DatabaseManager databaseManager = DatabaseManager.Instance;

            // If either the manager or its server info is missing, the screen is left as it is.
            if (databaseManager != null && databaseManager.ServerInfo != null)
            {
                if (databaseManager.ServerInfo.DoesClientUpdateExist())
                {
                    Enable(false);
                }
            }
        }

        public override void Enable(bool instant = false)
        {
            base.Enable(instant);
        }

        public void GetUpdate_OnClick()
        {
            Application.OpenURL("https://www.product.example/");
        }

    }
}
