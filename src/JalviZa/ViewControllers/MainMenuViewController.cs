/*
 * Drives the main menu: each time it is about to appear, it refreshes the download badge count,
 * the signed-in user's name and email, and the client version label. While visible it listens to
 * the download manager and recounts downloads on every added, completed or removed event. Adding
 * or completing tints the badge with the new color, and removal restores the default color.
 * Logging out goes through a confirmation popup that deletes the stored account, swaps this menu
 * for the login view and stops the download service. SetFullscreen tweens the panel width and the
 * logo fade.
 */
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using JalviZa.ViewControllers;
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using EllaBex;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace JalviZa.ViewControllers
{
    public class MainMenuViewController : FsUIMenuViewController
    {
        public Button btnLogout;
        public Button btnQuit;
        public Image imgLogo;
        public Color badgeInfoDefaultColor;
        public Color badgeInfoNewColor;
        public Image imgBadgeDownload;
        public TMP_Text lblBadgeDownload;
        public TMP_Text lblUserName;
        public TMP_Text lblUserEmail;
        public TMP_Text lblClientVersion;
        /// <summary>
        /// Kept so a running width or logo tween can be killed before SetFullscreen starts the next
        /// one.
        /// </summary>
        Tweener widthTransitionTweener;
        Tweener logoTransitionTweener;
        /// <summary>
        /// Duration in seconds for both the panel width tween and the logo fade tween.
        /// </summary>
        const float transitionDuration = 0.3f;

        protected override void ViewWillAppear()
        {
            base.ViewWillAppear();
            UpdateDownloadBadge();
            UpdateUserInfo();
            UpdateVersionInfo();
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Download events are subscribed only between ViewDidAppear and ViewWillDisappear.
            // Changes made while the menu is hidden refresh only the count, through
            // ViewWillAppear; the badge color keeps its last value.
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            RemoveEventHandlers();
        }

        private void AddEventHandlers()
        {
            btnLogout.onClick.AddListener(CheckLogout);
            btnQuit.onClick.AddListener(Quit);
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadAdded += DownloadManager_OnProcedureCaseDownloadAdded;
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadComplete += DownloadManager_OnProcedureCaseDownloadComplete;
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadRemoved += DownloadManager_OnProcedureCaseDownloadRemoved;
        }

        private void RemoveEventHandlers()
        {
            btnLogout.onClick.RemoveAllListeners();
            btnQuit.onClick.RemoveAllListeners();
            // Unsubscribes the same method groups added in AddEventHandlers; the handlers must
            // match for the -= to take effect.
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadAdded -= DownloadManager_OnProcedureCaseDownloadAdded;
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadComplete -= DownloadManager_OnProcedureCaseDownloadComplete;
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadRemoved -= DownloadManager_OnProcedureCaseDownloadRemoved;
        }

        protected override void EnableTab(FsUITabBase tab)
        {
            base.EnableTab(tab);

            // Switching tabs hides the procedure case view if it is currently visible.
            ProcedureCaseViewController pcase = FsUIViewManager.Instance.GetViewController("ProcedureCaseViewController") as ProcedureCaseViewController;
            if (pcase.Visible)
                pcase.Hide();
        }

        public void CheckLogout()
        {
            FsUIPopupViewController logoutPopupVC = FsUIViewManager.Instance.OpenPopup(true);
            logoutPopupVC.SetTitle("Log out");
            logoutPopupVC.SetMessage($"Do you want to log out? Your data will not be removed.");
            // Logout runs only from the Yes button; the No button is a cancel button with no
            // action of its own here.
            logoutPopupVC.AddButton("Yes", () => Logout(logoutPopupVC), false);
            logoutPopupVC.AddCancelButton("No");
            logoutPopupVC.Show();
        }

        private async void Logout(FsUIPopupViewController logoutPopupVC)
        {
            SingletonObject<JalviZaApplicationManager>.Instance.DeleteAuthAccount();
            logoutPopupVC.Hide();
            Hide();
            FsUIViewController login = FsUIViewManager.Instance.GetViewController(JalviZaConstants.LoginViewController);
            login.Show();
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.StopDownloadService();
        }

        public void Quit()
        {
            Debug.Log("Application Quit");
            Application.Quit();
        }

        private void DownloadManager_OnProcedureCaseDownloadComplete(object sender, ProcedureCaseDownloadCompleteEventArgs e)
        {
            UpdateDownloadBadge();
            SetDownloadBadgeNew();
        }

        private void DownloadManager_OnProcedureCaseDownloadAdded(object sender, ProcedureCaseDownloadAddedEventArgs e)
        {
            UpdateDownloadBadge();
            SetDownloadBadgeNew();
        }

        private void DownloadManager_OnProcedureCaseDownloadRemoved(object sender, ProcedureCaseDownloadAddedEventArgs e)
        {
            // Removal resets the badge to the default color, while adding or completing sets the
            // new color, so the color reflects only the latest event.
            UpdateDownloadBadge();
            SetDownloadBadgeRegular();
        }

        private void UpdateVersionInfo()
        {
            lblClientVersion.text = $"v{JalviZaConstants.ClientVersion}";
        }

        private void UpdateUserInfo()
        {            
            // Reads the manager's authAccount, so the labels show whatever account the manager
            // holds when the menu appears.
            lblUserName.text = SingletonObject<JalviZaApplicationManager>.Instance.authAccount.Username;
            lblUserEmail.text = SingletonObject<JalviZaApplicationManager>.Instance.authAccount.UserEmail;
        }

        private void UpdateDownloadBadge()
        {
            // The badge text is the plain count from GetAmountDownloads; for example, 3 shows as
            // "3".
            lblBadgeDownload.text = SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.GetAmountDownloads().ToString();
        }

        private void SetDownloadBadgeNew()
        {
            Debug.Log("SetDownloadBadgeNew");
            imgBadgeDownload.color = badgeInfoNewColor;
        }

        private void SetDownloadBadgeRegular()
        {
            Debug.Log("SetDownloadBadgeRegular");
            imgBadgeDownload.color = badgeInfoDefaultColor;
        }

        public void SetFullscreen(bool fullscreen)
        {
            // Killing with false stops a running tween where it is, without jumping to its end. A
            // quick toggle therefore starts the new tween from the current width and alpha.
            if (widthTransitionTweener != null)
                widthTransitionTweener.Kill(false);
            if (logoTransitionTweener != null)
                logoTransitionTweener.Kill(false);

            if (fullscreen)
            {
                // Fullscreen shrinks the panel's sizeDelta width to 60 and fades the logo to alpha
                // 0 over 0.3 seconds. The other branch restores width 300 and alpha 1, and the
                // height delta is 0 in both.
                widthTransitionTweener = mainPanel.rectTransform.DOSizeDelta(new Vector2(60, 0), transitionDuration, false);
                logoTransitionTweener = imgLogo.DOFade(0, transitionDuration);
            }
            else
            {
                widthTransitionTweener = mainPanel.rectTransform.DOSizeDelta(new Vector2(300, 0), transitionDuration, false);
                logoTransitionTweener = imgLogo.DOFade(1, transitionDuration);
            }
        }
    }
}
