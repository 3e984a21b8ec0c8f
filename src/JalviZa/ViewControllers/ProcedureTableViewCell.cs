/*
 * Shows a procedure's name and description, set from the Procedure passed to UpdateCell after the
 * base class binds it.
 */
namespace JalviZa.ViewControllers
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using JaltaTra.BusinessLayer.Models;
	using TeldeVik.Helpers;
	using TeldeVik.MvcGui;
	using JaltaTra;

	public class ProcedureTableViewCell : FsUIGenericTableViewCell<Procedure>
	{
		public TextMeshProUGUI lblProcedureName;
		public TextMeshProUGUI lblProcedureDescription;
		
		public override void UpdateCell(Procedure t)
		{
			base.UpdateCell(t);
			this.lblProcedureName.text = t.Name;
			this.lblProcedureDescription.text = t.Description;
		}
	}
}
