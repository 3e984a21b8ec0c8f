/*
 * Shows a searchable list of cases for one procedure, loaded either from local storage alone or
 * merged with a remote list, depending on the application's ShowOnlineData flag. Showing the view
 * subscribes the cell-click, search, submit and delete handlers and loads data; hiding it removes
 * them and clears the cells. Each load first copies the keyword box into lastKeyword, which both
 * fetch paths pass on as the filter. Clicking a row opens the case only when it is stored locally
 * and passes the file check; otherwise a warning popup explains why. Deleting asks for
 * confirmation, reuses that popup as a wait notice, and reloads the list afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using TeldeVik;
using TeldeVik.MvcGui;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EllaBex;
using TeldeVik.Helpers;

namespace JalviZa.ViewControllers{
    /// <summary>
    /// Table controller whose rows are ProcedureCase items supplied by ProcedureCaseDataSource;
    /// datasource and tableView come from the generic base class.
    /// </summary>
    public class ProcedureCaseTableViewController : FsUIGenericTableViewController<ProcedureCase, ProcedureCaseDataSource>
    {
        public TextMeshProUGUI lblCaseTitle;
        public TMP_InputField txtKeyword;
        public Button btnSearch;
        public Button btnClearSearch;
        public TextMeshProUGUI lblLoading;

        /// <summary>
        /// Set by SetProcedureId and passed as the filter to both local and remote queries; it
        /// keeps its default of zero until that call.
        /// </summary>
        private int procedureId;
        /// <summary>
        /// Kept in a field so DeleteProcedureCase can retitle and then hide the same confirmation
        /// popup that Datasource_OnDelete opened.
        /// </summary>
        private FsUIPopupViewController deletePopupVC;

        /// <summary>
        /// Keyword used by the latest load; the fetch methods read this rather than the input box,
        /// so a list matches the text as it was when ShowData ran.
        /// </summary>
        private string lastKeyword;

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Subscribed here and unsubscribed in ViewWillDisappear, so repeated showings do not
            // stack duplicate handlers.
            datasource.OnTableViewCellClicked += Datasource_OnTableViewCellClicked;
            ShowData();
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            datasource.OnTableViewCellClicked -= Datasource_OnTableViewCellClicked;
            RemoveEventHandlers();
            base.ViewWillDisappear();
        }

        protected override void ViewDidDisappear()
        {
            // Cells are dropped once the view is hidden; the next ViewDidAppear rebuilds them
            // through ShowData.
            tableView.ClearCells();
            base.ViewDidDisappear();
        }

        private void AddEventHandlers()
        {
            btnSearch.onClick.AddListener(HandleButtonSearchClick);
            btnClearSearch.onClick.AddListener(HandleButtonClearSearchClick);
            txtKeyword.onSubmit.AddListener(HandleTxtKeywordOnSubmit);
            datasource.OnDelete += Datasource_OnDelete;
        }


        private void RemoveEventHandlers()
        {
            // RemoveAllListeners clears every listener on these UI events, including any attached
            // elsewhere, not only the ones added in AddEventHandlers.
            btnSearch.onClick.RemoveAllListeners();
            btnClearSearch.onClick.RemoveAllListeners();
            txtKeyword.onSubmit.RemoveAllListeners();
            datasource.OnDelete -= Datasource_OnDelete;
        }

        protected override void Datasource_OnTableViewCellClicked(object sender, FsUIGenericTableViewCellClicked<ProcedureCase> e)
        {
            base.Datasource_OnTableViewCellClicked(sender, e);
            // Only the ID of the clicked row's case is passed on; ShowProcedureCase fetches the
            // case from local storage again.
            ShowProcedureCase(e.Data.ID);
        }

        private void HandleButtonSearchClick()
        {
            ShowData();
        }

        private void HandleButtonClearSearchClick()
        {
            // Clearing the box before ShowData means the next load stores and passes an empty
            // keyword.
            txtKeyword.text = "";
            ShowData();
        }

        private void HandleTxtKeywordLostFocus(string arg0)
        {
            // Reloads only when the text differs from the keyword of the last load, so leaving the
            // box with unchanged text causes no refetch.
            if(txtKeyword.text != lastKeyword)
            {
                ShowData();
            }
        }

        private void HandleTxtKeywordOnSubmit(string arg0)
        {
            ShowData();
        }

        private async Task ShowProcedureCase(int procedureCaseId)
        {
            // A null result means the case is not in local storage, which leads to the popup
            // asking the user to download it first.
            ProcedureCase procedureCase = await JalviZaApplicationManager.Instance.GetLocalProcedureCase(procedureCaseId);
            if (procedureCase != null)
            {
                Debug.Log("procedureCase not null = " + procedureCase.ID);
                // With the file check disabled, a case opens even when IsDownloaded is false. With
                // it enabled, a case must be marked downloaded and then pass CheckAllFiles; a case
                // that is not marked downloaded gets the download-queue popup.
                if (procedureCase.IsDownloaded || !JalviZaConstants.ProcedureCaseFileCheckEnabled)
                {
                    bool downloadOK = true;
                    if (JalviZaConstants.ProcedureCaseFileCheckEnabled)
                    {
                        downloadOK = procedureCase.CheckAllFiles();
                    }

                    Debug.Log("downloadOK = " + downloadOK);

                    if (downloadOK)
                    {
                        // Fetches the shared view controller by name and assigns the case before
                        // Show, so the case is set when that view appears.
                        ProcedureCaseViewController procedureCaseVC = SingletonGameObject<FsUIViewManager>.Instance.GetViewController("ProcedureCaseViewController") as ProcedureCaseViewController;
                        procedureCaseVC.ProcedureCase = procedureCase;
                        procedureCaseVC.Show();
                    }
                    else
                    {
                        FsUIPopupViewController popupVC = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                        popupVC.SetTitle("Warning");
                        popupVC.SetMessage("Not all files are found. Delete this case and download it again.");
                        popupVC.AddCancelButton("OK");
                        popupVC.Show();
                    }

                }
                else
                {
                    FsUIPopupViewController popupVC = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                    popupVC.SetTitle("Warning");
                    popupVC.SetMessage("This case is in the download queue. You can open it once the download is complete");
                    popupVC.AddCancelButton("OK");
                    popupVC.Show();
                }
            }
            else
            {
                FsUIPopupViewController popupVC = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                popupVC.SetTitle("Warning");
                popupVC.SetMessage("You should download this case before opening it");
                popupVC.AddCancelButton("OK");
                popupVC.Show();
            }
        }

        private void Datasource_OnDelete(object sender, GenericEventArgs<ProcedureCase> e)
        {
            deletePopupVC = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
            deletePopupVC.SetTitle("Warning");
            deletePopupVC.SetMessage("Delete this case?");
            // The lambda captures e, so pressing Yes deletes the case of the row whose delete
            // event fired.
            deletePopupVC.AddButton("Yes", () => 
                DeleteProcedureCase(e.EventData.ID), 
                false);
            deletePopupVC.AddCancelButton("No");
            deletePopupVC.Show();
        }

        protected async void DeleteProcedureCase(int procedureCaseId)
        {
            deletePopupVC.SetTitle("Deleting");
            deletePopupVC.SetMessage("Please wait...");

            // The delay starts alongside the deletion, and WhenAll waits for the longer of the
            // two. A deletion taking 500 ms still shows the wait notice for 2000 ms; one taking 3
            // s shows it for 3 s.
            Task taskDelay = Task.Delay(2000);
            // The download manager is called for this case before the repository delete task is
            // started, so the two steps begin in that order.
            JalviZaApplicationManager.Instance.DownloadManager.DeleteCurrentDownload(procedureCaseId);                

            Task taskDelete = JalviZaApplicationManager.Instance.DeleteProcedureCase(procedureCaseId);

            await Task.WhenAll(new Task[] { taskDelay, taskDelete });

            // The continuation after WhenAll may not run on Unity's main thread; this returns to
            // it before touching the popup and the table.
            await new WaitForMainThread();
            deletePopupVC.Hide();
            ShowData();
        }

        private void CheckProcedureCase()
        {

        }

        public void SetProcedureId(int id, string procedureName)
        {
            procedureId = id;
            lblCaseTitle.text = procedureName + " Cases";

#pragma warning disable CS4014
            // ShowData returns a Task that is not awaited here, hence the suppressed CS4014
            // warning. A hidden view is not reloaded here; it loads on its next ViewDidAppear.
            if (Visible)
                ShowData();
#pragma warning restore CS4014

        }

        /// <summary>
        /// Compares cases by ID alone, so Union treats a local and a remote record with the same ID
        /// as a single item.
        /// </summary>
        class ProcedureCaseComparer : IEqualityComparer<ProcedureCase>
        {
            public bool Equals(ProcedureCase x, ProcedureCase y)
            {
                return x.ID == y.ID;
            }

            public int GetHashCode(ProcedureCase obj)
            {
                return obj.ID.GetHashCode();
            }
        }

        public async Task<List<ProcedureCase>> GetLocalProcedureCases()
        {
            // Sorted by Name; LINQ OrderBy is stable, so cases with equal names keep their source
            // order.
            return (await JalviZaApplicationManager.Instance.GetLocalProcedureCases(procedureId, lastKeyword)).OrderBy(x => x.Name).ToList();
        }

        public async Task<List<ProcedureCase>> GetRemoteProcedureCases()
        {
            List<ProcedureCase> localCases = await GetLocalProcedureCases();
            List<ProcedureCase> remoteCases = await JalviZaApplicationManager.Instance.GetRemoteProcedureCases(procedureId, lastKeyword);

            if (remoteCases != null)
            {
                try
                {
                    // Union keeps the first occurrence, so a local case wins over a remote one
                    // with the same ID, and remote-only cases are appended unsorted after the
                    // sorted local list. Local IDs {1,3} and remote {3,5} give 1, local 3, then 5.
                    localCases = localCases.Union(remoteCases, new ProcedureCaseComparer()).ToList();
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and the local list is returned unchanged.
                    Debug.LogError(ex.Message);
                }
            }
            return localCases;
        }


        private async Task ShowData()
        {
            Debug.Log("ShowData");
            // Captured before either branch, so both fetch paths filter by the same keyword.
            lastKeyword = txtKeyword.text;

            if (JalviZaApplicationManager.Instance.ShowOnlineData)
            {
                await ShowRemoteProcedureCases();
            }
            else
            {
                await ShowLocalProcedureCases();
            }
        }
        private async Task ShowLocalProcedureCases()
        {
            lblLoading.gameObject.SetActive(false);
            List<ProcedureCase> data = await GetLocalProcedureCases();
            await new WaitForMainThread();
            datasource.SetDataSource(data);
            tableView.CreateList();
        }

        private async Task ShowRemoteProcedureCases()
        {
            // Shows the loading label and an empty table first; the 100 ms delay gives the UI time
            // to draw that state before the remote request starts.
            lblLoading.gameObject.SetActive(true);
            datasource.SetDataSource(null);
            tableView.CreateList();
            await Task.Delay(100);

            await new WaitForMainThread();
            List<ProcedureCase> data = await GetRemoteProcedureCases();
            datasource.SetDataSource(data);

            await new WaitForMainThread();
            // The view may have closed while the remote request ran, so the list is rebuilt only
            // if the table is still active; the data source is updated either way.
            if (tableView.isActiveAndEnabled)
                tableView.CreateList();

            lblLoading.gameObject.SetActive(false);
        }



    }

}
