/*
 * Lists procedures filtered by the keyword in txtKeyword. The list comes from local storage or,
 * when online data is requested, from local storage merged with a remote service. The online
 * toggle, the search button, the clear button and submitting the keyword all refresh the list
 * through ShowData. ShowData checks the connection first and switches the toggle off when there is
 * none. Clicking a procedure passes its ID and name to the procedure case view, and hiding this
 * view also hides the case view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer;
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using EllaBex;
using EllaBex.AwaitHelpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalviZa.ViewControllers
{
    public class ProcedureTableViewController : FsUIGenericTableViewController<Procedure>
    {

        /// <summary>
        /// A simple asynchronous function to get the procedures from local storage.
        /// </summary>
        public async Task<List<Procedure>> GetLocalProcedures(string keyword = "")
        {
            return await JalviZaApplicationManager.Instance.GetLocalProcedures(keyword);
        }

        /// <summary>
        /// Treats two procedures as equal when their IDs match, so Union keeps one entry per ID,
        /// taken from the local list first. For example, local IDs 1 and 2 with remote IDs 2 and 3
        /// give 1, the local 2, and 3.
        /// </summary>
        class ProcedureComparer : IEqualityComparer<Procedure>
        {
            bool IEqualityComparer<Procedure>.Equals(Procedure x, Procedure y)
            {
                return x.ID == y.ID;
            }

            int IEqualityComparer<Procedure>.GetHashCode(Procedure obj)
            {
                return obj.ID.GetHashCode();
            }
        }

        public async Task<List<Procedure>> GetRemoteProcedures()
        {
            var localProcedures = await GetLocalProcedures(txtKeyword.text);
            var remotes = await JalviZaApplicationManager.Instance.GetRemoteProcedures(specialtyId, txtKeyword.text);
            // When the remote call returns null, the local list is returned unchanged. A failure
            // during the merge is only logged and also leaves the local list as it was.
            if (remotes != null)
            {
                try
                {
                    localProcedures = localProcedures.Union(remotes, new ProcedureComparer()).ToList();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
            return localProcedures;
        }

        public Toggle tglOnlineMode;
        public TMP_InputField txtKeyword;
        public Button btnSearch;
        public Button btnClearSearch;
        int specialtyId;

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            datasource.OnTableViewCellClicked += Datasource_OnTableViewCellClicked;
            ShowData();
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            datasource.OnTableViewCellClicked -= Datasource_OnTableViewCellClicked;
            RemoveEventHandlers();
            var procedureCaseTableViewController = SingletonGameObject<FsUIViewManager>.Instance.GetViewController(JalviZaConstants.ProcedureCaseTableViewController) as ProcedureCaseTableViewController;
            procedureCaseTableViewController.Hide();
            base.ViewWillDisappear();
        }

        private void AddEventHandlers()
        {
            tglOnlineMode.onValueChanged.AddListener(HandleOnlineModeValueChanged);
            btnSearch.onClick.AddListener(HandleButtonSearchClick);
            btnClearSearch.onClick.AddListener(HandleButtonClearSearchClick);
            txtKeyword.onSubmit.AddListener(HandleTxtKeywordSubmit);
        }

        private void RemoveEventHandlers()
        {
            // The toggle handler is removed by reference, while the button and input events drop
            // every listener added through code, including any added outside this class.
            tglOnlineMode.onValueChanged.RemoveListener(HandleOnlineModeValueChanged);
            btnSearch.onClick.RemoveAllListeners();
            btnClearSearch.onClick.RemoveAllListeners();
            txtKeyword.onSubmit.RemoveAllListeners();
        }

        private void HandleOnlineModeValueChanged(bool value)
        {
            JalviZaApplicationManager.Instance.ShowOnlineData = value;
            // The toggle stays disabled until ShowData finishes and turns it back on, so a second
            // change cannot start while this load is running.
            tglOnlineMode.interactable = false;
            ShowData();
        }

        private void HandleButtonSearchClick()
        {
            ShowData();
        }

        private void HandleButtonClearSearchClick()
        {
            txtKeyword.text = "";
            ShowData();
        }

        private void HandleTxtKeywordSubmit(string arg0)
        {
            ShowData();
        }

        private void Datasource_OnTableViewCellClicked(object sender, FsUIGenericTableViewCellClicked<Procedure> e)
        {

            // The case view is looked up on every click. When it is already visible, it only
            // receives the new procedure ID and name.
            var myCaseTableViewController = SingletonGameObject<FsUIViewManager>.Instance.GetViewController(JalviZaConstants.ProcedureCaseTableViewController) as ProcedureCaseTableViewController;
            myCaseTableViewController.SetProcedureId(e.Data.ID, e.Data.Name);
            if (!myCaseTableViewController.Visible)
            {
                myCaseTableViewController.Show();
            }
        }

        private async Task ShowData()
        {
            // The flag is read only after CheckOnlineMode has run. A failed connection test sets
            // tglOnlineMode.isOn to false, and the toggle's listener then clears ShowOnlineData
            // and starts its own ShowData, so this call falls back to local data.
            await CheckOnlineMode();
            if (JalviZaApplicationManager.Instance.ShowOnlineData)
                await ShowRemoteProcedures();
            else
                await ShowLocalProcedures();

            tglOnlineMode.interactable = true;
        }

        private async Task<bool> CheckOnlineMode()
        {
            if (JalviZaApplicationManager.Instance.ShowOnlineData)
            {
                // The connection is tested only when online data is requested; offline mode
                // returns true without any network call.
                if (!(await JalviZaRestClient.Instance.TestConnection("testrequest")).IsConnected)
                {
                    var myGeenInternetViewController = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                    myGeenInternetViewController.SetTitle("Warning");
                    myGeenInternetViewController.SetMessage("You are not connected to the internet.");
                    myGeenInternetViewController.AddCancelButton("OK");
                    myGeenInternetViewController.Show();
                    tglOnlineMode.isOn = false;
                    return false;
                }
            }
            return true;
        }

        private async Task ShowLocalProcedures()
        {
            var items = await GetLocalProcedures(txtKeyword.text);
            await CoroutineAwaiter.WaitForMainThread(null);
            datasource.SetDataSource(items);
            tableView.CreateList();
        }

        private async Task ShowRemoteProcedures()
        {
            var items = await GetRemoteProcedures();
            datasource.SetDataSource(items);
            await CoroutineAwaiter.WaitForMainThread(null);
            // The datasource always receives the new items, but the list is built only when the
            // table is active and enabled, so a table hidden during the remote request is not
            // rebuilt.
            if (tableView.isActiveAndEnabled)
                tableView.CreateList();

        }
    }
}
