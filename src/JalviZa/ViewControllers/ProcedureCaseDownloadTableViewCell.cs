/*
 * Shows a case's download state with two progress bars, one for the file being fetched and one for
 * the whole case. UpdateCell fills the shared labels, resets bars, text and colours, then
 * subscribes to the download manager's progress and completion events. Those events are shared by
 * all cells, so each handler drops events for other cases. UpdateTotalDownload draws the total
 * bar, percentage and completion styling for both handlers, and RecycleCell unsubscribes before
 * the base recycle.
 */
namespace JalviZa.ViewControllers
{
	using UnityEngine;
	using UnityEngine.UI;
	using Image = UnityEngine.UI.Image;
	using System;
	using TMPro;
	using JaltaTra;
	using JaltaTra.BusinessLayer.Models;
	using TeldeVik.Helpers;
	using TeldeVik.MvcGui;

	public class ProcedureCaseDownloadTableViewCell : ProcedureCaseTableViewCell
	{
		public TextMeshProUGUI lblDownload;

		public Slider sliderCurrentDownload;
		public Image imgCurrentDownloadFill;
		public TextMeshProUGUI lblCurrentDownload;

		public Slider sliderTotalDownload;
		public Image imgTotalDownloadFill;
		public TextMeshProUGUI lblTotalDownload;

		public Color downloadCompleteColor;
		public Color downloadDefaultColor;

		#region FsUIGenericTableViewCell's methods
		public override void UpdateCell(ProcedureCase t)
		{
			try
			{
				this.ProcedureCase = t;

				this.SetData();
				this.AddEventHandlers();

				// With no Procedure, the plain case name set by SetData stays.
				if (ProcedureCase.Procedure != null)
				{
					this.lblProcedureCaseName.text = ProcedureCase.Procedure.Name + " - " + ProcedureCase.Name;
				}
				this.lblMessage.gameObject.SetActive(false);

				this.lblDownload.text = "Waiting for download";
				this.lblCurrentDownload.text = "";
				this.lblTotalDownload.text = "0%";

				this.imgCurrentDownloadFill.color = this.downloadDefaultColor;
				this.imgTotalDownloadFill.color = this.downloadDefaultColor;

				// Already downloaded cases start with both bars full and the completion colours.
				if (t.IsDownloaded)
				{
					this.UpdateTotalDownload(1f);
				}

				// Paired with the removals in RecycleCell; a recycled cell stops receiving
				// progress.
				SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownload += DownloadManager_OnProcedureCaseDownload;
				SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadComplete += DownloadManager_OnProcedureCaseDownloadComplete;
			}
			catch (Exception ex)
			{
				Debug.LogError("ProcedureCaseDownloadTableViewCell ex: " + ex.Message);
			}
		}
		#endregion

		private void DownloadManager_OnProcedureCaseDownload(object sender, ProcedureCaseDownloadEventArgs e)
		{
			// Every live cell receives every case's progress, so only matching IDs update this
			// row.
			if (e.ProcedureCase.ID != this.ProcedureCase.ID)
			{
				return;
			}

			this.lblDownload.text = e.Message;
			// A null video means the current download is the case's images.
			if (e.ProcedureStepVideo != null)
			{
				this.lblCurrentDownload.text = "Video id: " + e.ProcedureStepVideo.ID.ToString();
			}
			else
			{
				this.lblCurrentDownload.text = "Images";
			}
			// Percentage is on a 0–100 scale and the slider on 0–1: 45 becomes 0.45.
			this.sliderCurrentDownload.value = e.Percentage / 100f;
			this.UpdateTotalDownload(e.ProcedureCase.GetTotalDownloadProgress());
		}

		private void DownloadManager_OnProcedureCaseDownloadComplete(object sender, ProcedureCaseDownloadCompleteEventArgs e)
		{
			if (e.ProcedureCase.ID != this.ProcedureCase.ID)
			{
				return;
			}

			this.UpdateTotalDownload(1f);
		}

		private void UpdateTotalDownload(float totalProgress)
		{
			this.sliderTotalDownload.value = totalProgress;
			// At full total the current bar is also forced full, whatever its last value.
			if (totalProgress >= 1f)
			{
				this.sliderCurrentDownload.value = 1f;
			}
			// Rounds up, so any progress above zero shows at least 1%: 0.421 gives 42.1 and so
			// "43%".
			this.lblTotalDownload.text = Mathf.CeilToInt(totalProgress * 100f).ToString() + "%";

			// Completion text and colours follow the case's IsDownloaded flag, not totalProgress,
			// so a total of 1 with the flag still false shows 100% in the default colour.
			if (this.ProcedureCase.IsDownloaded)
			{
				this.lblDownload.text = "Download complete";

				this.imgCurrentDownloadFill.color = this.downloadCompleteColor;
				this.imgTotalDownloadFill.color = this.downloadCompleteColor;
			}
		}

		public override void RecycleCell()
        {
			SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownload -= DownloadManager_OnProcedureCaseDownload;
			SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.OnProcedureCaseDownloadComplete -= DownloadManager_OnProcedureCaseDownloadComplete;

			base.RecycleCell();
        }
    }
}
