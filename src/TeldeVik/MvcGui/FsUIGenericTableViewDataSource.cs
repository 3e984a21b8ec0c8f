/*
 * Supplies a table view with cells for a List<T>. For each index it reuses an existing cell if
 * there is one, or otherwise makes a new instance of CellPrefab. The cell is then filled with
 * Data[index] and subscribed for clicks. A cell click is raised again as OnTableViewCellClicked
 * with the index and its data item, and then that row is selected. Replacing the list through
 * SetDataSource clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TeldeVik.MvcGui
{
    public class FsUIGenericTableViewDataSource<T> : FsUITableViewDataSource
    {
        public List<T> Data = new List<T>();
        public bool OverrideCellHeight { get; set; }
        public float CellHeight { get; set; }
        public GameObject CellPrefab { get; set; }

        public event EventHandler<FsUIGenericTableViewCellClicked<T>> OnTableViewCellClicked;


        public FsUIGenericTableViewDataSource() : base()
        {
            // Default of 30, returned by GetCellHeight for every row. Whether the table uses it is
            // reported separately through GetOverrideCellHeight.
            CellHeight = 30;
        }

        public FsUIGenericTableViewDataSource(List<T> tList, GameObject cellPrefab) : this()
        {
            SetDataSource(tList);
            SetCellPrefab(cellPrefab);
        }



        public void SetDataSource(List<T> tList)
        {
            Data = tList;
            ClearSelectedCells();
        }
        public void SetCellPrefab(GameObject cellPrefab)
        {
            CellPrefab = cellPrefab;
        }


        /// <summary>
        /// Returns null when instantiation throws, for example when CellPrefab is unset. GetCell
        /// then returns that null to the table.
        /// </summary>
        protected virtual GameObject GetNewCell()
        {

            try
            {
                GameObject cell = GameObject.Instantiate(CellPrefab);
                return cell;
            }
            catch (Exception ex)
            {
                Debug.LogError("Could not instantiate CellPrefab: " + ex.Message);
                return null;
            }
        }


        private void TableViewCell_OnTableViewCellClicked(object sender, GenericEventArgs<int> e)
        {

            if (OnTableViewCellClicked != null)
            {
                // e.EventData is the clicked cell's index, so the event carries both the row
                // number and its item. Data must still contain that index when the click arrives.
                OnTableViewCellClicked(this, new FsUIGenericTableViewCellClicked<T>(e.EventData, Data[e.EventData]));
            }
            SelectCell(e.EventData);
        }

        public override int GetAmountCells()
        {

            // A null list counts as empty, with zero rows, rather than throwing.
            if (Data == null)
            {
                return 0;
            }

            return Data.Count;
        }


        public override GameObject GetCell(FsUITableView tableView, int index)
        {
            GameObject cell_go = GetExistingCell(index);
            bool cameFromRecycle = false;
            if (cell_go == null)
            {
                cell_go = GetNewCell();
            }
            else
            {
                // Marks the cell as reused, so RecycleCell clears its earlier selection before the
                // new data goes in.
                cameFromRecycle = true;
            }


            if (cell_go != null)
            {
                FsUIGenericTableViewCell<T> tableViewCell = cell_go.GetComponent<FsUIGenericTableViewCell<T>>();
                if (tableViewCell != null)
                {
                    if (cameFromRecycle)
                    {
                        tableViewCell.RecycleCell();
                    }
                    tableViewCell.SetIndex(index);
                    tableViewCell.UpdateCell(Data[index]);
                    // Removing the handler before adding it keeps a reused cell from being
                    // subscribed twice, which would raise each click twice.
                    tableViewCell.OnTableViewCellClicked -= TableViewCell_OnTableViewCellClicked;
                    tableViewCell.OnTableViewCellClicked += TableViewCell_OnTableViewCellClicked;
                }
                else
                {
                    Debug.LogError("no FsUIGenericTableViewCell added to cell gameobject");
                }
            }

            return cell_go;
        }

        public override bool GetOverrideCellHeight(int index)
        {
            return OverrideCellHeight;
        }
        public override float GetCellHeight(int index)
        {
            return CellHeight;
        }

        public override void DestroyCell(GameObject cellGO)
        {
            FsUIGenericTableViewCell<T> tableViewCell = cellGO.GetComponent<FsUIGenericTableViewCell<T>>();
            tableViewCell.OnTableViewCellClicked -= TableViewCell_OnTableViewCellClicked;//from another controller now
            tableViewCell.RecycleCell();
            tableViewCell.DestroyCell();
        }
    }
}
