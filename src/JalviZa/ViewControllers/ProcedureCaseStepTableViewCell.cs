/*
 * Shows a procedure step's position and name, printing the zero-based OrderNr as a one-based
 * number.
 */
namespace JalviZa.ViewControllers
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using JaltaTra.BusinessLayer.Models;
	using TeldeVik.Helpers;
	using TeldeVik.MvcGui;
	using RenderHeads.Media.AVProVideo;

	public class ProcedureCaseStepTableViewCell : FsUIGenericTableViewCell<ProcedureStep>
	{
		public TextMeshProUGUI lblOrderNr;
		public TextMeshProUGUI lblName;

		public override void UpdateCell(ProcedureStep t)
		{
			base.UpdateCell(t);

			// OrderNr 0 displays as "1".
			this.lblOrderNr.text = (t.OrderNr + 1).ToString();
			this.lblName.text = t.Name;
		}
	}
}
