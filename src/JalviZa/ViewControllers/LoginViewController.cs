/*
 * Runs the sign-in screen: when it appears it initializes the application manager and then checks
 * for a stored account. If that account's access token passes IsAccessTokenValid, the screen goes
 * straight to the main menu; otherwise it shows the login panel. Entering credentials goes through
 * LoginAsync, which disables the inputs and signs in with a password grant. On success it saves
 * the account; on failure it shows an error that separates bad credentials from a failed
 * connection. Both outcomes end in CheckAccount, so the same check picks the next screen.
 */
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using EllaBex.Auth;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TeldeVik.RestClient;
using JaltaTra;
using JaltaTra.DataAccessLayer;
using JaltaTra.BusinessLayer.Models;

namespace JalviZa.ViewControllers
{
    public class LoginViewController : FsUIViewController
    {
        public TMP_InputField txtEmail;
        public TMP_InputField txtPassword;
        public TextMeshProUGUI lblErrorMessage;
        public Button btnLogin;
        public FsUIView LoginPanel;

        /// <summary>
        /// Its token is handed to SignInAsync, so a pending sign-in can be cancelled through this
        /// source.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Started without awaiting, so this method returns first. CheckAccount runs only after
            // the manager's Initialize finishes, and only then does the panel or menu appear.
            InitializeManagers();
            AddEventHandlers();
            StartCoroutine(SetFirstSelectable());
        }

        protected override void ViewWillDisappear()
        {
            // Listeners are cleared before the base teardown. RemoveAllListeners drops every
            // listener on these events, including any added elsewhere.
            RemoveEventHandlers();
            base.ViewWillDisappear();
        }

        private IEnumerator SetFirstSelectable()
        {
            yield return new WaitForSeconds(1.5f);
            CheckFirstSelectable();
        }

        private void AddEventHandlers()
        {
            txtEmail.onSubmit.AddListener(HandleTxtEmailSubmit);
            txtPassword.onSubmit.AddListener(HandleTxtPasswordSubmit);
            btnLogin.onClick.AddListener(HandleButtonLoginClick);
        }

        private void RemoveEventHandlers()
        {
            txtEmail.onSubmit.RemoveAllListeners();
            txtPassword.onSubmit.RemoveAllListeners();
            btnLogin.onClick.RemoveAllListeners();
        }

        private void HandleTxtEmailSubmit(string arg)
        {
            FsUIViewManager.Instance.SelectNextSelectable(txtEmail.GetComponent<Selectable>());
        }

        private void HandleTxtPasswordSubmit(string arg)
        {
            // Submitting the password field signs in directly, while submitting the email field
            // only moves focus to the next selectable.
            HandleButtonLoginClick();
        }

        private void HandleButtonLoginClick()
        {
            string email = txtEmail.text;
            string password = txtPassword.text;

            LoginAsync(email, password);
        }

        private async Task InitializeManagers()
        {
            await SingletonObject<JalviZaApplicationManager>.Instance.Initialize();

            CheckAccount();
        }

        private async Task CheckAccount()
        {
            var existingAccount = SingletonObject<JalviZaApplicationManager>.Instance.FindExistingAccount();

            // The stored account is used only when one exists and its token passes
            // IsAccessTokenValid with RefreshMinutes; any other case shows the login panel.
            if (existingAccount != null && existingAccount.IsAccessTokenValid(JalviZaConstants.RefreshMinutes))
            {
                SingletonObject<JalviZaApplicationManager>.Instance.SetAccount(existingAccount);
                await SingletonObject<JalviZaApplicationManager>.Instance.CheckClientVersion();

                var user = await SingletonObject<JalviZaApplicationManager>.Instance.GetCurrentUser();
                await new WaitForMainThread();

                // A null user skips UpdateUserInfo but still continues to the download manager and
                // the main menu.
                if (user != null)
                    SingletonObject<JalviZaApplicationManager>.Instance.UpdateUserInfo(user);

                await SingletonObject<JalviZaApplicationManager>.Instance.InitializeDownloadManager();
                await Task.Delay(2000);

                await new WaitForMainThread();
                ShowMainMenu();
            }
            else
            {
                Debug.Log("account is not set, show login");
                ShowLoginPanel();
            }
        }

        private async Task LoginAsync(string email, string password)
        {
            Debug.Log("Try login");

            // Inputs stay disabled during sign-in. They are turned back on only by ShowLoginPanel,
            // which is reached through the final CheckAccount when no valid account is found.
            btnLogin.interactable = false;
            txtPassword.interactable = false;
            txtEmail.interactable = false;
            lblErrorMessage.text = "";

            SingletonObject<JalviZaRestClient>.Instance.OAuthTokenPath = JalviZaConstants.RestOAuthTokenPath;

            var signIn = new PasswordGrantAuthenticator(JalviZaConstants.ServiceId, JalviZaConstants.ClientId, JalviZaConstants.ClientSecret, SingletonObject<JalviZaRestClient>.Instance.Login);
            signIn.SetCredentials(email, password);
            AuthAccount account = await signIn.SignInAsync(cancelSource.Token);

            Debug.Log("done");

            if (account != null)
            {
                Debug.Log("Account ok");
                SingletonObject<JalviZaApplicationManager>.Instance.SaveAuthAccount(account);
            }
            else
            {
                Debug.Log("Account nok");
                // A failed sign-in is followed by a test request. If the server is reachable the
                // credentials are blamed; otherwise the connection's own error text is shown.
                FsNetworkTestResponse testResponse = await SingletonObject<JalviZaRestClient>.Instance.TestConnection("testrequest");

                if (testResponse.IsConnected)
                {
                    lblErrorMessage.text = "Could not sign in. Check your user credentials.";
                }
                else
                {
                    lblErrorMessage.text = testResponse.ErrorMessage;
                }

                btnLogin.enabled = true;
            }

            // After either outcome the next screen is chosen by CheckAccount rather than here: the
            // main menu for a valid stored account, the login panel otherwise.
            CheckAccount();
        }

        private void ShowLoginPanel()
        {
            btnLogin.interactable = true;
            txtPassword.interactable = true;
            txtEmail.interactable = true;
            LoginPanel.Show();
        }

        private async Task ShowMainMenu()
        {
            // The main menu is shown one second after this view is hidden.
            Hide();
            await Task.Delay(1000);

            await new WaitForMainThread();
            FsUIViewController mainMenu = FsUIViewManager.Instance.GetViewController(JalviZaConstants.MainMenuViewController);
            mainMenu.Show();
        }
    }
}
