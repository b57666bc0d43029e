/*
 * Offers two routes from this screen: each button hides the panel, then opens account registration
 * or the login panel.
 */
namespace Briteto.VELNETIX
{
    public class PanelPreRegister : LoginScreenPanel
    {
        public void RegisterAccount_OnClick()
        {
            HidePanel();
            LoginScreen.ShowRegisterAccountPanel();
        }

        public void ReturnToLogin_OnClick()
        {
            HidePanel();
            LoginScreen.ShowLoginPanel();
        }
    }
}
