/*
 * Base class that table data sources extend: they supply cells, the cell count and height
 * overrides, and this class tracks the created cells and the selection. The cells list is in table
 * order, because FsUITableView registers cells by ascending index. Subclasses can reuse cells
 * through GetExistingCell and must decide in DestroyCell how a cell is disposed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldeVik.MvcGui
{	
	public abstract class FsUITableViewDataSource : FsUIIDataSource
	{ 
		protected List<GameObject> cells = new List<GameObject>();

		/// <summary>
		/// Holds indices into cells. SelectCell keeps at most one entry.
		/// </summary>
		protected List<int> selectedCells = new List<int>();

		protected FsUITableViewDataSource ()
		{
		}

		public abstract GameObject GetCell (FsUITableView tableView, int index);

		public abstract int GetAmountCells ();

		public abstract bool GetOverrideCellHeight (int index);

		public abstract float GetCellHeight (int index);

		public abstract void DestroyCell (GameObject cell);

		/// <summary>
		/// An index that is out of range, including a negative one, returns null rather than
		/// throwing, which tells a subclass to create a new cell.
		/// </summary>
		protected GameObject GetExistingCell (int index) {
			try{
				return cells[index];
			} catch {
				return null;
			}			
		}

		public void RegisterCell (GameObject cell)
		{
			if (!cells.Contains (cell))
				cells.Add (cell);
		}

		public void PurgeUnusedCells ()
		{		
			// Trims from the end while the list is longer than the count. For example, 5 cells
			// with a count of 3 destroys cells 4 and 3.
			if (cells.Count > GetAmountCells ()) {
				//needs cleanup
				for (int i = cells.Count -1; i >= GetAmountCells(); i--) {
					var cell = cells[i];
					DestroyCell(cell);
					cells.RemoveAt(i);
				}
			}
		}
	
		public void ClearCells ()
		{
			foreach (GameObject cell in cells) {			
				DestroyCell(cell);					
			}
			
			cells.Clear ();
			
			ClearSelectedCells();
		}

		protected void ClearSelectedCells()
		{
			selectedCells.Clear ();
		}

		public void SelectCell (int index)
		{
			for (int i = 0; i < selectedCells.Count; i++) {
				// A cell that is already selected and picked again is not deselected, only
				// selected again.
				if(index != selectedCells[i])
					cells[selectedCells[i]].GetComponent<FsUITableViewCell>().SetDeselected();
			}

			selectedCells.Clear ();
			// The index must already be in cells, or this throws.
			cells [index].GetComponent<FsUITableViewCell>().SetSelected();

			selectedCells.Add (index);
		}

	}
}
