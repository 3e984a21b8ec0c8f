/*
 * Shows a list of procedure steps in a table and passes the clicked step on to subscribers of
 * OnProcedureStepSelected. A caller hands in the list through SetProcedureSteps, which binds it to
 * the datasource, builds the table and selects the first cell. The click handler is attached while
 * the view is shown and detached, with the list cleared, before the view disappears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using EllaBex.AwaitHelpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalviZa.ViewControllers
{
    public class ProcedureStepsTableViewController : FsUIGenericTableViewController<ProcedureStep>
    {
        /// <summary>
        /// Held only while the view is shown; ViewWillDisappear sets it to null, so
        /// SetProcedureSteps must be called again after the view reappears.
        /// </summary>
        private List<ProcedureStep> ProcedureSteps;

        public event EventHandler<GenericEventArgs<ProcedureStep>> OnProcedureStepSelected;

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            datasource.OnTableViewCellClicked += Datasource_OnTableViewCellClicked;
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            ProcedureSteps = null;
            datasource.OnTableViewCellClicked -= Datasource_OnTableViewCellClicked;
            RemoveEventHandlers();
            base.ViewWillDisappear();
        }

        public void SetProcedureSteps(List<ProcedureStep> procedureSteps)
        {
            ProcedureSteps = procedureSteps;
            ShowProcedureSteps();
            // Runs after the list has been handed to the datasource, so index 0 refers to the
            // first step of the new list.
            datasource.SelectCell(0);
        }

        private void AddEventHandlers()
        {
        }

        private void RemoveEventHandlers()
        {
        }

        protected override void Datasource_OnTableViewCellClicked(object sender, FsUIGenericTableViewCellClicked<ProcedureStep> e)
        {
            Debug.Log("Datasource_OnTableViewCellClicked");
            OnProcedureStepSelected?.Invoke(this, new GenericEventArgs<ProcedureStep>(e.Data));
        }

        private async Task ShowProcedureSteps()
        {
            datasource.SetDataSource(ProcedureSteps);
            tableView.CreateList();
        }
    }
}
