/*
 * Lets the user choose which ready, fixed drive holds the application's data folder, and moves the
 * folder there. SetValues runs each time the view is about to appear; it builds one toggle per
 * drive in a shared toggle group and turns on the toggle of the stored disk. Save reads the
 * checked toggle and, when the resulting data path differs from the current one, asks for
 * confirmation and starts MoveDataFolder. MoveDataFolder pauses downloads, checks free space,
 * copies the images, logos and videos folders, stores the new disk and deletes the old folder. It
 * then raises OnDataPathChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalviZa.ViewControllers
{
    public class SelectDataDiskViewController : FsUIViewController
    {
        /// <summary>
        /// Called when [on data path changed].
        /// </summary>
        public event EventHandler OnDataPathChanged;

        public GameObject tlgDataDiskPrefab;
        public Transform dataDiskPanel;
        public ToggleGroup toggleGroupDataDisk;
        public Button btnSave;
        public Button btnCancel;
        private string currentDataDisk;
        private string newDataDisk;
        /// <summary>
        /// Index in availableDrivesList of the stored data disk. It is only logged, and it keeps
        /// its previous value when the stored disk is not among the listed drives.
        /// </summary>
        private int currentDataDiskIndex;


        /// <summary>
        /// availableDrivesList and availableDrivesToggles are filled in the same order, so index i
        /// in one matches index i in the other, and HandleButtonSaveClick relies on this.
        /// </summary>
        private List<System.IO.DriveInfo> availableDrivesList;
        private List<Toggle> availableDrivesToggles;


        private bool dataPathChanged;

        protected override void ViewWillAppear()
        {

            base.ViewWillAppear();

            SetValues();
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            RemoveEventHandlers();
            base.ViewWillDisappear();
        }

        private void AddEventHandlers()
        {
            btnSave.onClick.AddListener(HandleButtonSaveClick);
            btnCancel.onClick.AddListener(HandleButtonCancelClick);
        }

        private void RemoveEventHandlers()
        {
            btnSave.onClick.RemoveAllListeners();
            btnCancel.onClick.RemoveAllListeners();
        }

        private void SetValues()
        {
            currentDataDisk = JalviZaApplicationManager.Instance.appSettings.GetDataDisk();


            var _drives = System.IO.DriveInfo.GetDrives();
            availableDrivesList = new List<System.IO.DriveInfo>();
            availableDrivesToggles = new List<Toggle>();


            foreach (System.IO.DriveInfo drive in _drives)
            {
                // Only ready drives of type Fixed are offered, which leaves out removable, network
                // and optical drives; the drive named /private/var/vm is excluded as well.
                if (drive.IsReady && drive.DriveType == System.IO.DriveType.Fixed && drive.Name != "/private/var/vm")
                {
                    availableDrivesList.Add(drive);
                    if (drive.Name == currentDataDisk)
                    {
                        Debug.Log("found currentDrive");
                    }
                }
            }


            // Old toggles are destroyed before new ones are created, so reopening the view does
            // not duplicate entries.
            dataDiskPanel.transform.DestroyChildren();


            for (int i = 0; i < availableDrivesList.Count; i++)
            {
                var drive = availableDrivesList[i];
                var _go = GameObject.Instantiate(tlgDataDiskPrefab, dataDiskPanel);


                var _toggle = _go.transform.GetComponent<Toggle>();
                _toggle.group = toggleGroupDataDisk;
                availableDrivesToggles.Add(_toggle);



                _go.transform.Find("lblDisk").GetComponent<TextMeshProUGUI>().text = AppSettings.GetDiskLabel(drive);


                // Drive names are compared as exact strings with the stored disk, and when no
                // drive matches, every toggle starts off.
                if (drive.Name == currentDataDisk)
                {

                    currentDataDiskIndex = i;
                    _toggle.isOn = true;
                }
                else
                {
                    _toggle.isOn = false;
                }
            }
        }

        private void HandleButtonCancelClick()
        {
            Hide();
        }

        private void HandleButtonSaveClick()
        {
            // If no toggle is on, selectedIndex stays 0 and newDataDisk keeps its earlier value,
            // which is null on the first save, and that value is passed to GetDataPathForDisk.
            var selectedIndex = 0;
            string newDiskLabel = "";

            for (int i = 0; i < availableDrivesToggles.Count; i++)
            {
                if (availableDrivesToggles[i].isOn)
                {
                    selectedIndex = i;
                    newDiskLabel = AppSettings.GetDiskLabel(availableDrivesList[i]);
                    newDataDisk = availableDrivesList[i].Name;
                    break;
                }
            }

            Debug.Log("currentDataDiskIndex = " + currentDataDiskIndex);
            Debug.Log("selectedIndex = " + selectedIndex);



            string currentDataPath = JalviZaDownloadHelper.GetDataRootFolder();





            string newDataPath = JalviZaApplicationManager.Instance.appSettings.GetDataPathForDisk(newDataDisk);

            // The move is offered only when the path for the chosen disk differs from the current
            // data root; choosing the current disk just hides the view.
            if (!string.Equals(currentDataPath, newDataPath))
            {
                var dataFolderWarning = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                dataFolderWarning.SetTitle("Warning");
                dataFolderWarning.SetMessage("Move datafolder to " + newDiskLabel + ". Do not turn of this application during this process.");
                dataFolderWarning.AddButton("OK", () =>
                {
                    // The returned task is discarded, so the button callback returns at once while
                    // the move runs; errors are handled inside MoveDataFolder.
                    _ = MoveDataFolder();
                }, true);
                dataFolderWarning.AddCancelButton("Cancel");
                dataFolderWarning.Show();
            }
            else
            {
                Debug.Log("data disk was not changed");
                Hide();
            }
        }

        private async Task MoveDataFolder()
        {
            var currentDataPath = JalviZaDownloadHelper.GetDataRootFolder();

            var previousDataPath = JalviZaApplicationManager.Instance.appSettings.GetDataPath();

            var newDataPath = JalviZaApplicationManager.Instance.appSettings.GetDataPathForDisk(newDataDisk);


            // Downloads are stopped before any file is touched. They are resumed both after the
            // free-space warning and at the end, whether the move succeeded or failed.
            JalviZaApplicationManager.Instance.DownloadManager.StopDownloadService();

            await Task.Delay(1000);

            var hasError = false;

            FsUIPopupViewController moveFileVS = null;



            try
            {
                // The target drive comes from the root of the new path; for a new path under D:\
                // the drive is D:\.
                var drive = new System.IO.DriveInfo(new System.IO.FileInfo(newDataPath).Directory.Root.FullName);
                Debug.Log("drive: " + drive);
                Debug.Log("TotalFreeSpace: " + drive.TotalFreeSpace);
                if (drive.TotalFreeSpace < JalviZaConstants.MinFreeSpaceDataRelocation)
                {
                    // Converts the byte constant into gigabytes for the message by dividing by
                    // 1024 three times.
                    float minFreeSpace = JalviZaConstants.MinFreeSpaceDataRelocation / 1024 / 1024 / 1024;

                    var dirSizeErrorVS = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                    dirSizeErrorVS.SetTitle("Warning");
                    dirSizeErrorVS.SetMessage(string.Format("Could not relocatie data folder. You need a minimum of {0}GB free space on the target disk.", minFreeSpace.ToString()));
                    dirSizeErrorVS.AddCancelButton("OK");
                    dirSizeErrorVS.Show();

                    JalviZaApplicationManager.Instance.DownloadManager.ResumeDownloadService();
                    return;
                }

                moveFileVS = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                moveFileVS.SetTitle("Warning");
                moveFileVS.SetMessage(string.Format("Moving data folder. Do not turn of this application during this process."));
                moveFileVS.Show();

                var createNewDataDiskRootFolder = System.IO.Directory.CreateDirectory(newDataPath);
                createNewDataDiskRootFolder.Attributes = System.IO.FileAttributes.Directory | System.IO.FileAttributes.Hidden;

                var newDataDiskRootFolder = System.IO.Directory.GetParent(newDataPath);
                newDataDiskRootFolder.Attributes = System.IO.FileAttributes.Directory | System.IO.FileAttributes.Hidden;

                // The copy starts first and a 3-second delay runs beside it, so the popup stays up
                // at least 3 seconds even when the copy is quick. An error from MoveFiles is
                // rethrown by WhenAll into the outer catch.
                var moveFilesTask = MoveFiles(previousDataPath, newDataPath);
                //force minumum waittime of 3sec so popup is readable
                var minWaitTime = Task.Delay(3000);

                await Task.WhenAll(moveFilesTask, minWaitTime);

                Debug.Log("copy folder done, save to settings");

                // The new disk is saved only after the copy has completed, so a failed copy leaves
                // the old disk in the settings.
                JalviZaApplicationManager.Instance.appSettings.SetNewDataDisk(newDataDisk);
                JalviZaApplicationManager.Instance.SaveSettings();

                //delete previouse folder
                try
                {
                    // When the old path is not the default data path, its parent folder is deleted
                    // with everything in it; for the default path, only the data folder itself is
                    // removed. A failed delete is only logged and does not mark the move as
                    // failed.
                    if (previousDataPath != AppSettings.GetDefaultDataPath())
                    {
                        System.IO.Directory.Delete(System.IO.Directory.GetParent(previousDataPath).FullName, true);
                    }
                    else
                    {
                        System.IO.Directory.Delete(previousDataPath, true);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Directory.Delete error:  " + e.Message);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                hasError = true;
                // moveFileVS is null when the error happened before the progress popup opened, and
                // in that case no error message is shown.
                if (moveFileVS != null)
                {
                    moveFileVS.SetMessage("An error occured: " + e.Message);
                    moveFileVS.AddButton("OK", () =>
                    {
                        moveFileVS.Hide();
                        Hide();
                    }, true);
                }
            }

            // On success the progress popup is reused: its OK button hides both the popup and this
            // view, and subscribers are told about the new data path.
            if (!hasError)
            {
                moveFileVS.SetTitle("Success");
                moveFileVS.SetMessage(string.Format("Moving data folder complete."));
                moveFileVS.AddButton("OK", () =>
                {
                    moveFileVS.Hide();
                    Hide();
                }, true);

                OnDataPathChanged?.Invoke(this, EventArgs.Empty);
            }

            JalviZaApplicationManager.Instance.DownloadManager.ResumeDownloadService();
        }

        /// <summary>
        /// The three subfolders are handled one after another inside Task.Run, so the copy does not
        /// run on the calling thread.
        /// </summary>
        private async Task MoveFiles(string previousDataPath, string newDataPath)
        {
            var sourceImages = System.IO.Path.Combine(previousDataPath, "images");
            var targetImages = System.IO.Path.Combine(newDataPath, "images");
            var sourceLogos = System.IO.Path.Combine(previousDataPath, "logos");
            var targetLogos = System.IO.Path.Combine(newDataPath, "logos");
            var sourceVideos = System.IO.Path.Combine(previousDataPath, "videos");
            var targetVideos = System.IO.Path.Combine(newDataPath, "videos");
            await Task.Run(() =>
            {
                MoveFolder(sourceImages, targetImages);
                MoveFolder(sourceLogos, targetLogos);
                MoveFolder(sourceVideos, targetVideos);
            });
        }

        /// <summary>
        /// Hands the folder to CopyDir.CopyAll and does not remove the source; deletion happens
        /// later in MoveDataFolder. A missing source folder is skipped without error, while any
        /// copy error is logged with both paths and rethrown so the whole move fails.
        /// </summary>
        private void MoveFolder(string fromPath, string toPath)
        {
            try
            {
                Debug.Log("MoveFolder: " + fromPath + ", to: " + toPath);
                var sourceDirectory = new System.IO.DirectoryInfo(fromPath);
                var targetDirectory = new System.IO.DirectoryInfo(toPath);
                if (sourceDirectory.Exists)
                {
                    CopyDir.CopyAll(sourceDirectory, targetDirectory);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("MoveFiles error from " + fromPath + " to " + toPath + ": " + e.Message);
                throw;
            }
        }
    }
}
