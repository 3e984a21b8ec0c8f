using UnityEngine;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// What a table view asks of its data source.
	/// </summary>
	public interface FsUIIDataSource
	{
		int GetAmountCells();

		GameObject GetCell(FsUITableView tableView, int index);
	}
}
