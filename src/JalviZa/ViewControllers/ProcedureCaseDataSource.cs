/*
 * Gathers the delete requests of every ProcedureCaseTableViewCell into one OnDelete event on the
 * data source, so a controller subscribes once instead of per cell. GetNewCell hooks each cell's
 * delete event as cells are handed out, and DestroyCell unhooks it before the base class destroys
 * the cell.
 */
namespace JalviZa.ViewControllers
{
    using UnityEngine;
    using System;
    using JaltaTra;
    using JaltaTra.BusinessLayer.Models;
    using TeldeVik.Helpers;
    using TeldeVik.MvcGui;

    public class ProcedureCaseDataSource : FsUIGenericTableViewDataSource<ProcedureCase>
    {
        public event EventHandler<GenericEventArgs<ProcedureCase>> OnDelete;

        protected override GameObject GetNewCell()
        {
            GameObject cellGO = base.GetNewCell();

            ProcedureCaseTableViewCell tableViewCell = cellGO.GetComponent<ProcedureCaseTableViewCell>();
            // Removing before adding leaves exactly one subscription even if the base returns a
            // cell that was already hooked.
            tableViewCell.OnDelete -= TableViewCell_OnDelete;
            tableViewCell.OnDelete += TableViewCell_OnDelete;

            return cellGO;
        }

        public override void DestroyCell(GameObject cellGO)
        {
            ProcedureCaseTableViewCell tableViewCell = cellGO.GetComponent<ProcedureCaseTableViewCell>();
            tableViewCell.OnDelete -= TableViewCell_OnDelete;

            base.DestroyCell(cellGO);
        }

        private void TableViewCell_OnDelete(object sender, GenericEventArgs<ProcedureCase> e)
        {
            Debug.Log("TableViewCell_OnDelete");
			// Re-raised with the data source as sender; the event args still carry the cell's
			// ProcedureCase.
			this.OnDelete?.Invoke(this, e);
        }
    }
}
