/*
 * Asks for missing country and state details and sends them to the server. ShowPanel stores a
 * coroutine factory that runs after the update ends, whether it succeeded or failed, so ShowPanel
 * must be called first. The request callback sends the response down one of two paths. On success
 * it shows completion text for two seconds; on failure it shows an error code for five seconds.
 * Both paths then start a new coroutine from the stored factory.
 */
using System;
using System.Collections;

namespace Briteto.VELNETIX
{
    public class PanelMissingDetails : PanelRegion
    {
        private Func<IEnumerator> continueCoroutine;

        public void ShowPanel(Func<IEnumerator> ContinueCoroutine)
        {
            ShowPanel();

            continueCoroutine = ContinueCoroutine;
        }

        private void UpdateAccount()
        {
            if (CheckAllInputFieldsSet())
            {
                string tempCountry = GetSelectedCountry();
                string tempState = GetSelectedState();

                // The loading panel is shown and this panel hidden right after the request goes
                // out; the outcome arrives later in UpdateAccountResponse.
                DatabaseManager.UpdateAccountDetails(tempCountry, tempState, UpdateAccountResponse);

                LoginScreen.ShowLoadingPanel("ui_UpdateAccount_attempting");
                HidePanel();
            }
        }

        private void UpdateAccountResponse(WWWDataResponse response)
        {
            switch (response.Error)
            {
                case WWWError.None:
                    int result = response.result;

                    // Only a result of 2 counts as success; any other value is reported as an
                    // unknown error.
                    if (result == 2)
                    {
                        UpdateAccountSuccessful();
                    }
                    else
                    {
                        UpdateAccountFailed("ui_UpdateAccountError_Unknown");
                    }
                    break;

                case WWWError.NoResponse:
                case WWWError.DownForMaintenance:

                    // The error code is built from the enum name: NoResponse, for example, gives
                    // ui_UpdateAccountError_NoResponse.
                    UpdateAccountFailed("ui_UpdateAccountError_" + response.Error.ToString());
                    break;

                default:
                    UnityEngine.Debug.LogError("Unhandled error: " + response.Error.ToString());
                    UpdateAccountFailed("ui_UpdateAccountError_Unknown");
                    break;
            }
        }

        private void UpdateAccountFailed(string ErrorTextCode)
        {
            StartCoroutine(UpdateAccountFailedCoroutine(ErrorTextCode));
        }

        private IEnumerator UpdateAccountFailedCoroutine(string ErrorTextCode)
        {
            LoginScreen.ShowLoadingPanel(ErrorTextCode);

            yield return new UnityEngine.WaitForSeconds(5f);

            StartCoroutine(continueCoroutine());
        }

        private void UpdateAccountSuccessful()
        {
            StartCoroutine(UpdateAccountSuccessfulCoroutine());
        }

        private IEnumerator UpdateAccountSuccessfulCoroutine()
        {
            LoginScreen.ShowLoadingCompleteText("ui_UpdateAccount_Successful", false);

            yield return new UnityEngine.WaitForSeconds(2f);

            StartCoroutine(continueCoroutine());
        }

        public void UpdateAccount_OnClick()
        {
            UpdateAccount();
        }

        public void ReturnToLogin_OnClick()
        {
            HidePanel();
            LoginScreen.ShowLoginPanel();
        }
    }
}
