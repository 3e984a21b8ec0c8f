/*
 * A table view controller that creates its data source when the view loads. It copies the
 * inspector's cell prefab and height settings into the data source and assigns it to tableView.
 * The one-parameter form uses the plain generic data source, and cells are cleared when the view
 * disappears.
 */
using UnityEngine;

namespace TeldeVik.MvcGui
{
    public class FsUIGenericTableViewController<T> : FsUIGenericTableViewController<T, FsUIGenericTableViewDataSource<T>>
    {

    }

    public class FsUIGenericTableViewController<T, TDatasource> : FsUIViewController where TDatasource : FsUIGenericTableViewDataSource<T>, new()
    {
        public FsUITableView tableView;

        public GameObject cellPrefab;
        public bool setCellHeight;
        public float cellHeight;


        protected TDatasource datasource;

        protected override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The data source is created here through the new() constraint, so ViewDidLoad must
            // run before ViewDidDisappear, which uses datasource.
            datasource = new TDatasource();
            datasource.CellPrefab = cellPrefab;
            datasource.OverrideCellHeight = setCellHeight;
            datasource.CellHeight = cellHeight;


            // The table gets the data source only after the prefab and height settings have been
            // copied into it.
            tableView.DataSource = datasource;
        }


        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
        }

        protected override void ViewDidDisappear()
        {
            datasource.ClearCells();
            base.ViewDidDisappear();
        }

        protected virtual void Datasource_OnTableViewCellClicked(object sender, FsUIGenericTableViewCellClicked<T> e)
        {

        }



    }
}
