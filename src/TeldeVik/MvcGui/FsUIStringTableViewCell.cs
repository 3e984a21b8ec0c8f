/*
 * Writes a cell's string into the first Text component found under it.
 */
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	public class FsUIStringTableViewCell : FsUIGenericTableViewCell<string>
	{
		public override void UpdateCell (string t)
		{
			base.UpdateCell (t);
			GetComponentInChildren<Text> ().text = t;
		}
	}
}
