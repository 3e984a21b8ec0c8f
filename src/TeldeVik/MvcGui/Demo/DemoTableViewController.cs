/*
 * Fills a string table with nine test items and rebuilds it on appearance, after a three-second
 * delay and on each refresh click. The list field is the one shared data source: the delayed
 * update edits it in place, while a refresh removes its first item and hands it to the data source
 * again before rebuilding the table.
 */
using System.Collections;
using System.Collections.Generic;
using TeldeVik.MvcGui;
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo
{
	public class DemoTableViewController : FsUIStringTableViewController 
	{
		public Button btnRefresh;

		List<string> list;

		protected override void Awake ()
		{
			//testlist
			list = new List<string> ();
			list.Add ("item 1");
			list.Add ("item 2");
			list.Add ("item 3");
			list.Add ("item 4");
			list.Add ("item 5");
			list.Add ("item 6");
			list.Add ("item 7");
			list.Add ("item 8");
			list.Add ("item 9");

			// The list is filled before base.Awake so it already exists when the base
			// initialization runs.
			base.Awake ();
		}

		protected override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// The click handler is subscribed before the data is set.
			datasource.OnTableViewCellClicked += Datasource_OnTableViewCellClicked;

			datasource.SetDataSource (list);
		}

		protected override void Datasource_OnTableViewCellClicked (object sender, FsUIGenericTableViewCellClicked<string> e)
		{
			Debug.Log ("Datasource_OnTableViewCellClicked");
		}


		protected override void ViewDidAppear ()
		{
			// The button reference is optional; a missing reference skips wiring.
			if (btnRefresh) {
				btnRefresh.onClick.AddListener (RefreshTable);
			}

			base.ViewDidAppear ();
			// Rebuilds the table rows from the current data source after the base appear logic
			// runs.
			tableView.CreateList ();

			StartCoroutine (TestupdateList ());
		}



		private IEnumerator TestupdateList()
		{
			yield return new WaitForSeconds (3);
			// The count check guards against refresh clicks having emptied the list during the
			// wait.
			if (list.Count > 1) {
				list [1] = "AANGEPASTE DATA";
			}
			tableView.CreateList ();
		}

		protected override void ViewDidDisappear ()
		{
			if(btnRefresh) {
				btnRefresh.onClick.RemoveAllListeners();
			}

			base.ViewDidDisappear ();
		}

		private void RefreshTable()
		{
			// With nine items, one click leaves eight starting at "item 2"; on an empty list
			// nothing is removed and the table is simply rebuilt.
			if (list.Count > 0) {
				list.RemoveAt (0);
			}
			datasource.SetDataSource (list);
			tableView.CreateList ();


		}

	}
}
