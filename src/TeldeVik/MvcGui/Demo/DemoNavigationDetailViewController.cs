/*
 * Pops itself off the navigation stack when its button is clicked; the listener exists only while
 * the view is shown.
 */
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoNavigationDetailViewController : FsUIViewController 
	{
		public Button btnPopViewController;

		protected override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			// Added on every appearance and removed on every disappearance, so at most one
			// listener is active.
			btnPopViewController.onClick.AddListener (PopViewController);
		}

		protected override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			btnPopViewController.onClick.RemoveListener (PopViewController);
		}

		private void PopViewController()
		{
			NavigationController.PopViewController ();
		}
	}
}
