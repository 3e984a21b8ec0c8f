/*
 * Lists the procedure cases queued in the download manager and handles deleting them. On appear it
 * binds the manager's download list to the data source, builds the table, then subscribes to the
 * data source's delete event; on disappear it unsubscribes before the base teardown. A delete
 * request opens a confirmation popup, and confirming turns that same popup into a wait message
 * while the running download is cancelled and the case deleted. After at least two seconds and a
 * return to the main thread, the popup closes and the list is rebuilt.
 */
namespace JalviZa.ViewControllers
{
	using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.Threading.Tasks;
    using TMPro;
    using JaltaTra;
    using TeldeVik.MvcGui;
    using TeldeVik.Helpers;
    using JaltaTra.BusinessLayer.Models;
    using EllaBex.AwaitHelpers;

    public class DownloadTableViewController : FsUIGenericTableViewController<ProcedureCase, ProcedureCaseDownloadDataSource>
	{
        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();

            this.ShowDownloadProcedureCases();

            // Subscribed here and removed in ViewWillDisappear, so each appearance holds one
            // subscription.
            this.AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            this.RemoveEventHandlers();

            base.ViewWillDisappear();
        }

        void AddEventHandlers()
        {
            this.datasource.OnDelete += Datasource_OnDelete;
        }

        void RemoveEventHandlers()
        {
            this.datasource.OnDelete -= Datasource_OnDelete;
        }

        private async Task ShowDownloadProcedureCases()
        {
            var procedureCasesWithDownloadProgress = SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.procedureCasesToDownload;

            this.datasource.SetDataSource(procedureCasesWithDownloadProgress);
            this.tableView.CreateList();
        }

        /// <summary>
        /// Kept as a field because DeleteProcedureCase reuses this popup for its progress message
        /// and hides it at the end.
        /// </summary>
        private FsUIPopupViewController deletePopupVC;

        private void Datasource_OnDelete(object sender, GenericEventArgs<ProcedureCase> e)
        {
            this.deletePopupVC = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
            this.deletePopupVC.SetTitle("Warning");
            this.deletePopupVC.SetMessage("Delete this case?");
            // The case ID is captured when the delete event fires; the popup stays open so its
            // text can change during deletion.
            this.deletePopupVC.AddButton("Yes", () => { this.DeleteProcedureCase(e.EventData.ID); }, false);
            this.deletePopupVC.AddCancelButton("No");
            this.deletePopupVC.Show();
            
        }

        protected async void DeleteProcedureCase(int procedureCaseId)
		{
            deletePopupVC.SetTitle("Deleting");
            deletePopupVC.SetMessage("Please wait...");

            // The delay starts before deletion, so the popup shows for the longer of two seconds
            // and the delete: a 500 ms delete still keeps it up for 2 s.
            Task minDelay = Task.Delay(2000);
            SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.DeleteCurrentDownload(procedureCaseId);
            Task deleteCase = SingletonObject<JalviZaApplicationManager>.Instance.DeleteProcedureCase(procedureCaseId);

            await Task.WhenAll(minDelay, deleteCase);
            // Continuations after the await may run off the main thread, and Unity UI calls below
            // must run on it.
            await new WaitForMainThread();

            this.deletePopupVC.Hide();
            // Rebuilds from the manager's list so the deleted case disappears from the table.
            this.ShowDownloadProcedureCases();
        }
	}
}
