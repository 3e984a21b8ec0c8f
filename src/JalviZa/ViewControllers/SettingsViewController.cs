/*
 * Backs the settings screen: it lists supported resolutions, shows the current display, data-path
 * and data-disk values, and on save writes and applies the display settings and, when a new folder
 * was picked, moves the data there. View lifecycle hooks fill the controls before event handlers
 * are attached and detach the handlers when the view hides. Moving the data stops the download
 * service, checks free space on the target drive, copies the images, logos and videos folders on a
 * background thread and then records the new path. The service is resumed afterwards whether the
 * move succeeded or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using TeldeVik.MvcGui;
using TeldeVik.Helpers;

using JaltaTra;
using JaltaTra.BusinessLayer.Models;

using EllaBex.Helpers;

using TMPro;
using UnityEngine.Video;
using EllaBex.Auth;
using JaltaTra.DataAccessLayer.DTO;
using JaltaTra.DataAccessLayer;
using JaltaTra.DataLayer;

namespace JalviZa.ViewControllers
{
    public class SettingsViewController : FsUIViewController
    {
        public TMP_Dropdown ddlResolutions;
        public Toggle tglFullscreen;
        public Button btnSave;
        public Button btnSelectDataPath;
        public Button btnSelectDataDisk;
        public TMP_Text lblCurrentPath;
        public TMP_Text lblCurrentDataDisk;
        public TMP_Text lblSettingsPath;

        /// <summary>
        /// Kept parallel to the dropdown options: index i in the dropdown is
        /// supportedResolutions[i].
        /// </summary>
        private List<Resolution> supportedResolutions;

        private List<string> supportedResolutionTitles;

        /// <summary>
        /// -1 when the current window size is not in the list; the save handler then keeps the
        /// current window resolution.
        /// </summary>
        private int selectedResolutionIndex;

        /// <summary>
        /// Set only when a picked folder differs from the current data root; the save handler reads
        /// it and then clears it.
        /// </summary>
        private bool dataPathChanged;
        private string newDataPath;

        private SelectDataDiskViewController selectDataDiskViewController;

        /// <summary>
        /// Resolutions are loaded before SetValues because the index lookup searches that list.
        /// This runs before the listeners are attached, so setting the dropdown value here does not
        /// trigger the change handler.
        /// </summary>
        protected override void ViewWillAppear()
        {
            base.ViewWillAppear();

            LoadResolutions();
            SetValues();
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();

            AddEventHandlers();
        }

        /// <summary>
        /// Detaching on hide stops listeners from piling up when the view is shown again and
        /// ViewDidAppear adds them once more.
        /// </summary>
        protected override void ViewWillDisappear()
        {
            RemoveEventHandlers();

            base.ViewWillDisappear();
        }

        private void SetValues()
        {
            // Both the dropdown and the field get the same index, so the field is right even if
            // the user saves without touching the dropdown.
            ddlResolutions.value = selectedResolutionIndex = GetCurrentResolutionIndex();
            tglFullscreen.isOn = IsFullscreen();
            dataPathChanged = false;
            newDataPath = "";

            lblCurrentPath.text = JalviZaDownloadHelper.GetDataRootFolder();
            lblSettingsPath.text = Application.persistentDataPath;

            lblCurrentDataDisk.text = JalviZaApplicationManager.Instance.appSettings.GetDataDiskLabel();
        }

        private void LoadResolutions()
        {
            ddlResolutions.ClearOptions();

            supportedResolutions = ResolutionManager.GetSupportedResolutions(JalviZaConstants.MinHorizontalResolution);
            supportedResolutionTitles = new List<string>();
            foreach (Resolution res in supportedResolutions)
            {
                supportedResolutionTitles.Add(res.width + " - " + res.height);
            }

            ddlResolutions.AddOptions(supportedResolutionTitles);
        }

        /// <summary>
        /// Compares only width and height, and the last match wins. It returns -1 when nothing
        /// matches.
        /// </summary>
        private int GetCurrentResolutionIndex()
        {
            Resolution currentResolution = ResolutionManager.GetCurrentWindowResolution();

            Debug.Log("currentResolution = " + currentResolution.width + " - " + currentResolution.height);
            Debug.Log(Screen.width + " - " + Screen.height);

            int indexToSelect = -1;
            for (int i = 0; i < supportedResolutions.Count; i++)
            {
                Resolution res = supportedResolutions[i];
                if (res.width == currentResolution.width && res.height == currentResolution.height)
                {
                    indexToSelect = i;
                }
            }

            return indexToSelect;
        }

        private bool IsFullscreen()
        {
            return Screen.fullScreen;
        }

        private void AddEventHandlers()
        {
            ddlResolutions.onValueChanged.AddListener(HandleDdlResolutionsValueChanged);
            btnSave.onClick.AddListener(HandleButtonSaveClick);
            btnSelectDataPath.onClick.AddListener(HandleButtonSelectDataPathClick);
            btnSelectDataDisk.onClick.AddListener(HandleButtonSelectDataDiskClick);

            tglFullscreen.onValueChanged.AddListener(HandleToggleFullscreenValueChanged);
        }

        /// <summary>
        /// RemoveAllListeners also clears any other listeners on these controls. The disk view's
        /// event is only unsubscribed if that view was opened from here.
        /// </summary>
        private void RemoveEventHandlers()
        {
            ddlResolutions.onValueChanged.RemoveAllListeners();
            btnSave.onClick.RemoveAllListeners();
            btnSelectDataPath.onClick.RemoveAllListeners();
            btnSelectDataDisk.onClick.RemoveAllListeners();

            tglFullscreen.onValueChanged.RemoveAllListeners();

            if (selectDataDiskViewController != null)
            {
                selectDataDiskViewController.OnDataPathChanged -= SelectDataDiskViewController_OnDataPathChanged;
            }
        }

        #region event handlers

        private void HandleDdlResolutionsValueChanged(int index)
        {
            selectedResolutionIndex = index;
        }

        /// <summary>
        /// Resolution and fullscreen are written, saved and applied at once. A pending folder move
        /// is started afterwards and keeps running after this handler returns; the flag is cleared
        /// first so a second click does not start a second move.
        /// </summary>
        private void HandleButtonSaveClick()
        {
            bool fullscreen = tglFullscreen.isOn;
            Resolution selectedResolution = selectedResolutionIndex >= 0 ? supportedResolutions[selectedResolutionIndex] : ResolutionManager.GetCurrentWindowResolution();

            JalviZaApplicationManager.Instance.appSettings.SetResolution(selectedResolution.width, selectedResolution.height);
            JalviZaApplicationManager.Instance.appSettings.Fullscreen = fullscreen;
            JalviZaApplicationManager.Instance.SaveSettings();
            JalviZaApplicationManager.Instance.ApplySettings();

            if (dataPathChanged)
            {
                dataPathChanged = false;
                MoveDataFolder();
            }
        }

        private void HandleButtonSelectDataPathClick()
        {
            // An empty or null result, as when the dialog is cancelled, leaves the current choice
            // untouched.
            var folder = Crosstales.FB.FileBrowser.OpenSingleFolder("Select DLivemed data folder", "");

            Debug.Log("current path: " + JalviZaDownloadHelper.GetDataRootFolder());
            Debug.Log("new path: " + newDataPath);

            if (!String.IsNullOrEmpty(folder))
            {
                // The label shows the picked folder even when it equals the current root, but only
                // a different folder marks the data path as changed.
                newDataPath = lblCurrentPath.text = folder;

                //check if path is different
                if (!JalviZaDownloadHelper.GetDataRootFolder().Equals(newDataPath))
                {
                    dataPathChanged = true;
                }
            }
        }

        /// <summary>
        /// Fullscreen is read from the toggle when saving, so nothing happens on change.
        /// </summary>
        private void HandleToggleFullscreenValueChanged(bool selected)
        {

        }

        private async Task MoveDataFolder()
        {
            Debug.Log("MoveDataFolder to " + newDataPath);

            //Make sure downloadservice is not accessing the datapath
            string previousDataPath = JalviZaDownloadHelper.GetDataRootFolder();

            JalviZaApplicationManager.Instance.DownloadManager.StopDownloadService();
            // Gives the stopped download service a second to let go of files in the old folder
            // before copying starts.
            await Task.Delay(1000);

            FsUIPopupViewController moveFileVS = null;
            try
            {
                //move data to new location
                FileInfo fileInfo = new FileInfo(newDataPath);
                var directory = fileInfo.Directory;
                var rootDirectory = directory.Root;

                DriveInfo drive = new DriveInfo(rootDirectory.FullName);
                Debug.Log("drive: " + drive);
                Debug.Log("TotalFreeSpace: " + drive.TotalFreeSpace);
                // The move goes ahead only with at least 5 GB free on the target drive. The copied
                // data's own size is not measured.
                if (drive.TotalFreeSpace >= JalviZaConstants.MinFreeSpaceDataRelocation)
                {
                    // popup 
                    moveFileVS = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                    moveFileVS.SetTitle("Warning");
                    moveFileVS.SetMessage(String.Format("Moving data folder. Do not turn of this application during this process."));
                    moveFileVS.Show();

                    //move the files
                    var moveFilesTask = MoveFiles(previousDataPath, newDataPath);

                    //delay at least 3 seconds
                    var delayTask = Task.Delay(3000);

                    //wait for both to complete
                    await Task.WhenAll(moveFilesTask, delayTask);

                    //set datapath to settings
                    JalviZaApplicationManager.Instance.appSettings.SetNewDataPath(newDataPath, previousDataPath);
                    JalviZaApplicationManager.Instance.SaveSettings();

                    moveFileVS.Hide();
                }
                else
                {
                    // Integer division first: 5,368,709,120 / 1024 / 1024 / 1024 = 5, which is
                    // then stored as a float and shown as "5".
                    float freeSpaceGb = JalviZaConstants.MinFreeSpaceDataRelocation / 1024L / 1024L / 1024L;
                    var errorPopup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                    errorPopup.SetTitle("Warning");
                    errorPopup.SetMessage(String.Format("Could not relocatie data folder. You need a minimum of {0}GB free space on the target disk.", freeSpaceGb.ToString()));
                    errorPopup.AddCancelButton("OK");
                    errorPopup.Show();
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                if (moveFileVS != null)
                {
                    moveFileVS.Hide();
                }
                var errorPopup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                errorPopup.SetTitle("Warning");
                errorPopup.SetMessage("An error occured: " + e.Message);
                errorPopup.AddCancelButton("OK");
                errorPopup.Show();
            }

            // Runs after success, after too little space and after an exception alike, so the
            // download service never stays stopped.
            JalviZaApplicationManager.Instance.DownloadManager.ResumeDownloadService();
        }

        /// <summary>
        /// All three folders are copied before anything is deleted. MoveFolder rethrows, so one
        /// failed copy skips every deletion and the error reaches MoveDataFolder's catch. A failed
        /// deletion is only logged. Anything in the old root outside these three folders stays
        /// where it is.
        /// </summary>
        async Task MoveFiles(string previousDataPath, string newDataPath)
        {
            string sourceImages = Path.Combine(previousDataPath, "images");
            string targetImages = Path.Combine(newDataPath, "images");
            string sourceLogos = Path.Combine(previousDataPath, "logos");
            string targetLogos = Path.Combine(newDataPath, "logos");
            string sourceVideos = Path.Combine(previousDataPath, "videos");
            string targetVideos = Path.Combine(newDataPath, "videos");

            // Runs on a thread-pool thread so the file copying does not block Unity's main thread.
            await Task.Run(() =>
            {
                MoveFolder(sourceImages, targetImages);
                MoveFolder(sourceLogos, targetLogos);
                MoveFolder(sourceVideos, targetVideos);

                //delete the previous folders once all are copied
                foreach (string source in new[] { sourceImages, sourceLogos, sourceVideos })
                {
                    try
                    {
                        if (Directory.Exists(source))
                        {
                            Directory.Delete(source, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Directory.Delete error: " + e.Message);
                    }
                }
            });
        }

        /// <summary>
        /// A missing source folder is skipped without error; other failures are logged with both
        /// paths and rethrown.
        /// </summary>
        void MoveFolder(string fromPath, string toPath)
        {
            try
            {
                Debug.Log("MoveFolder: " + fromPath + ", to: " + toPath);
                if (Directory.Exists(fromPath))
                {
                    CopyDir.CopyAll(new DirectoryInfo(fromPath), new DirectoryInfo(toPath));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("MoveFiles error from " + fromPath + " to " + toPath + ": " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, however often the
        /// button is clicked.
        /// </summary>
        private void HandleButtonSelectDataDiskClick()
        {
            selectDataDiskViewController = SingletonGameObject<FsUIViewManager>.Instance.GetViewController(JalviZaConstants.SelectDataDiskViewController) as SelectDataDiskViewController;
            selectDataDiskViewController.ShowModal();

            //remove old handlers
            selectDataDiskViewController.OnDataPathChanged -= SelectDataDiskViewController_OnDataPathChanged;

            //add new handler
            selectDataDiskViewController.OnDataPathChanged += SelectDataDiskViewController_OnDataPathChanged;
        }

        /// <summary>
        /// The disk view has already updated the settings, so the label is simply read again from
        /// them.
        /// </summary>
        private void SelectDataDiskViewController_OnDataPathChanged (object sender, EventArgs e)
        {
            lblCurrentDataDisk.text = JalviZaApplicationManager.Instance.appSettings.GetDataDiskLabel();
        }

        #endregion
    }
}
