/*
 * A procedure-step cell exposing an AVPro Video DisplayUGUI for the inspector; UpdateCell only
 * defers to the base class.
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

	public class ProcedureStepVideoTableViewCell : FsUIGenericTableViewCell<ProcedureStep>
	{
		public DisplayUGUI displayUGUI;

		public override void UpdateCell(ProcedureStep t)
        {
            base.UpdateCell(t);
        }
    }
}
