/*
 * Shows one procedure case: name, patient info, pathology, difficulty colour and sponsor logo,
 * plus a download, delete or play button picked from the case's download state. UpdateCell stores
 * the case, fills the content, wires the delete button and runs CheckDownload. Download asks for
 * confirmation, calls the download manager, marks the case as downloading and reruns
 * CheckDownload; delete raises OnDelete for a data source to relay; play routes through the
 * generic cell click. RecycleCell destroys the sponsor sprite and clears button listeners before
 * the base recycle.
 */
namespace JalviZa.ViewControllers
{
	using UnityEngine;
	using UnityEngine.UI;
	using Image = UnityEngine.UI.Image;
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using TMPro;
	using JaltaTra;
	using JaltaTra.BusinessLayer.Models;
	using TeldeVik.Helpers;
	using TeldeVik.MvcGui;

	public class ProcedureCaseTableViewCell : FsUIGenericTableViewCell<ProcedureCase>
	{
		#region Events
		public event EventHandler<GenericEventArgs<ProcedureCase>> OnDownload;
		public event EventHandler<GenericEventArgs<ProcedureCase>> OnDelete;
		#endregion

		#region Properties
		/// <summary>
		/// The protected setter lets the download cell assign the case without calling this class's
		/// UpdateCell.
		/// </summary>
		public ProcedureCase ProcedureCase { get; protected set; }
		#endregion

		#region Components
		public TextMeshProUGUI lblProcedureCaseName;
		public TextMeshProUGUI lblPatientInfo;
		public TextMeshProUGUI lblPathology;
		public TextMeshProUGUI lblMessage;
		public Image imgSponsor;
		public Button btnDownload;
		public Button btnDelete;
		public Button btnPlay;
		public Image imgDifficulty;
		#endregion

		#region FsUIGenericTableViewCell's methods
		public override void UpdateCell(ProcedureCase t)
		{
			base.UpdateCell(t);

			// Must be set before SetData and CheckDownload, which both read it.
			this.ProcedureCase = t;

			this.SetData();
			this.AddEventHandlers();
			this.CheckDownload();
		}
		#endregion

		#region Set content
		protected void SetData()
		{
			this.lblProcedureCaseName.text = this.ProcedureCase.Name;
			// Gender, then age with a "yo" suffix: age 42 ends in " - 42yo".
			this.lblPatientInfo.text = ProcedureCase.SubjectGender + " - " + ProcedureCase.SubjectAge.ToString() + "yo";
			this.lblPathology.text = ProcedureCase.TypeOfPathology;

			// Only levels 1 to 3 recolour; any other value leaves the colour a reused cell had for
			// its previous case.
			switch (ProcedureCase.LevelOfDifficulty)
			{
				case 1:
					this.imgDifficulty.color = UIHelper.GetColor(JalviZaConstants.difficulty1Color, 1f);
					break;
				case 2:
					this.imgDifficulty.color = UIHelper.GetColor(JalviZaConstants.difficulty2Color, 1f);
					break;
				case 3:
					this.imgDifficulty.color = UIHelper.GetColor(JalviZaConstants.difficulty3Color, 1f);
					break;
				default:
					break;
			}

			// Sponsor
			if (this.imgSponsor != null)
			{
				// The logo is hidden when the case has none and again below if no sprite can be
				// made.
				this.imgSponsor.gameObject.SetActive(ProcedureCase.HasSponsorLogo());
				if (ProcedureCase.HasSponsorLogo())
				{
					Sprite sponsorLogoSprite = ProcedureCase.GetSponsorLogoSprite();
					if (sponsorLogoSprite != null)
					{
						this.imgSponsor.preserveAspect = true;
						this.imgSponsor.sprite = sponsorLogoSprite;
					}
					else
					{
						this.imgSponsor.gameObject.SetActive(false);
					}
				}
			}
		}

		protected void AddEventHandlers()
		{
			// Listeners accumulate with each call; RecycleCell's RemoveAllListeners clears them.
			this.btnDelete.onClick.AddListener(HandleButtonDeleteClick);
		}
		#endregion

		#region Download
		private void CheckDownload()
		{
			// A case still downloading shows only the delete button.
			if (this.ProcedureCase.IsDownloading && !this.ProcedureCase.IsDownloaded)
			{
				this.btnDownload.gameObject.SetActive(false);
				this.btnDelete.gameObject.SetActive(true);
				// The play button is optional on the prefab, hence the null-conditional calls.
				this.btnPlay?.gameObject.SetActive(false);

				this.lblMessage.text = this.ProcedureCase.IsDownloaded ? "Download complete" : "Downloading...";
			}
			else
			{
				if (this.ProcedureCase.IsDownloaded)
				{
					this.btnDownload.gameObject.SetActive(false);
					this.btnDelete.gameObject.SetActive(true);
					this.lblMessage.text = "";

					// Play button
					this.btnPlay?.gameObject.SetActive(true);
					// Clearing first stops a second play handler when CheckDownload runs again on
					// the same cell.
					this.btnPlay?.onClick.RemoveAllListeners();
					this.btnPlay?.onClick.AddListener(HandleButtonPlayClick);
				}
				else
				{
					// Cleared first so rerunning CheckDownload does not stack download handlers.
					this.btnDownload?.onClick.RemoveAllListeners();
					if (this.ProcedureCase.HasDownloadsLeft())
					{
						this.btnDownload.gameObject.SetActive(true);

						this.btnDownload.interactable = true;
						this.btnDownload?.onClick.AddListener(HandleButtonDownloadClick);

						this.lblMessage.text = "Downloads left: " + this.ProcedureCase.DownloadsLeft.ToString();
					}
					else
					{
						// With no downloads left the button stays visible but cannot be pressed.
						this.btnDownload.gameObject.SetActive(true);

						this.btnDownload.interactable = false;

						this.lblMessage.text = "No downloads left";
					}
					this.btnDelete.gameObject.SetActive(false);
					this.btnPlay?.gameObject.SetActive(false);
				}
			}
		}
		#endregion

		#region FsUIGenericTableViewCell's methods
		public override void RecycleCell()
		{
			this.CleanSprite();
			this.btnDownload?.onClick.RemoveAllListeners();
			this.btnDelete?.onClick.RemoveAllListeners();
			this.btnPlay?.onClick.RemoveAllListeners();
			
			base.RecycleCell(); //Do this as the last item
		}

		private void CleanSprite()
		{
			if (this.imgSponsor != null && this.imgSponsor.sprite != null)
			{
				// Both the sprite and its texture are destroyed on recycle, so the cell treats
				// them as its own.
				UnityEngine.GameObject.Destroy(this.imgSponsor.sprite.texture);
				UnityEngine.GameObject.Destroy(this.imgSponsor.sprite);
			}
		}
		#endregion

		#region Event handling
		private void HandleButtonDownloadClick()
		{
			FsUIPopupViewController popup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
			popup.SetTitle("Download case");
			// The count shown is the remaining downloads before this one is used.
			popup.SetMessage("Are you sure you want to download case '" + this.ProcedureCase.Name + "'? This will use 1 download from your remaining " + ProcedureCase.DownloadsLeft.ToString() + " downloads.");
			popup.AddButton("Yes", () => { DownloadCase(); }, true);
			popup.AddCancelButton("No");
			popup.Show();
			
		}

		private async Task DownloadCase()
		{
			// Disabled to block repeat clicks while awaiting; re-enabled only on failure.
			this.btnDownload.interactable = false;
			try
			{
				await SingletonObject<JalviZaApplicationManager>.Instance.DownloadManager.DownloadProcedureCase(ProcedureCase);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				this.btnDownload.interactable = true;
				this.lblMessage.text = "Error downloading case.";
				return;
			}
			// Set locally after a successful call so CheckDownload switches the row to
			// "Downloading..." with the delete button.
			this.ProcedureCase.IsDownloading = true;
			this.CheckDownload();
		}

		private async void HandleButtonPlayClick()
		{
			this.OnCellClicked();
		}

		private void HandleButtonRefreshClick()
		{
		}

		protected virtual void HandleButtonDeleteClick()
		{
			Debug.Log("---------------------- HandleButtonDeleteClick ----------------------");
			// The cell is the sender here; data sources replace it with themselves when relaying.
			this.OnDelete?.Invoke(this, new GenericEventArgs<ProcedureCase>(this.ProcedureCase));
		}
		#endregion

	}
}
