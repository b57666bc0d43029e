/*
 * Windows side of IPlatformManager<int>, where no sign-in is required and the user counts as
 * signed in unless SetUser is given PlatformManager.SignedOutUserName. RequestSignIn answers at
 * once with the current state. SetUser stores the name and raises PlatformManager's user events,
 * so listeners learn about sign-in and sign-out from it. Initialise sets the name to "Test" when
 * PlatformManager's testUserName flag is on, and the ID getters return fixed values: 0 for
 * GetUserID and an empty string for GetUserUID.
 */
using System;
using Rewired;
using UnityEngine;

namespace Briteto.ContentLibrary.Compliance
{
    /// <summary>
    /// Responsible for any API related to PC.
    /// Note: Because of Xbox Live APIs, all users should be referenced by an int32.
    /// </summary>
    public class WindowsPlatformManager : IPlatformManager<int>
    {
        private string userName = "";
        /// <summary>
        /// Starts true, so IsUserSignedIn and RequestSignIn report a signed-in user before SetUser
        /// is ever called.
        /// </summary>
        private bool isSignedIn = true;

        public Guid SessionID { get; set; }

        public bool RequireUserSignIn
        {
            get { return false; }
        }

        public void Initialise()
        {
            PlatformManager.Log("Initialized platform manager for Windows.");

            if (Singleton<PlatformManager>.Instance.testUserName)
            {
                userName = "Test";
            }
        }

        public void Deinitialise()
        {

        }

        public void UpdateScript()
        {
            
        }

        public void BootToSystemMenu()
        {

        }

        public bool IsUserSignedIn()
        {
            return isSignedIn;
        }

        public void RequestSignIn(UserSignInDelegate onSignedIn, bool isForce = false)
        {
            // The callback runs synchronously and may be null; isForce has no effect here.
            onSignedIn?.Invoke(isSignedIn);
        }

        public string GetUserName()
        {
            return userName;
        }

        public void SetPresence(string myPresence)
        {

        }

        public void SetUser(string newUserName)
        {
            userName = newUserName;

            // Example: SetUser("Player1") marks the user signed in, while passing
            // PlatformManager.SignedOutUserName marks them signed out and still stores that name.
            isSignedIn = userName != PlatformManager.SignedOutUserName;

            if (isSignedIn)
            {
                // The new-primary-user event fires before the signed-in event, so listeners of the
                // second can rely on the first having run.
                Singleton<PlatformManager>.Instance.OnNewPrimaryUserEvent.Invoke(userName);
                Singleton<PlatformManager>.Instance.OnPrimaryUserSignedInEvent.Invoke(userName);
            }
            else
            {
                Singleton<PlatformManager>.Instance.OnPrimaryUserSignedOutEvent.Invoke(userName);
            }
        }

        public int GetUserID()
        {
            return 0;
        }

        public bool CanUserSignIn()
        {
            return true;
        }

        public void CancelSignIn()
        {

        }

        public void DrawGUI()
        {

        }

        public string GetUserUID()
        {
            return string.Empty;
        }

        public User GetPrimaryUser()
        {
            return null;
        }
    }
}
