/*
 * Pushes the detail controller by name when its button is clicked, wiring the listener only
 * between appearing and disappearing.
 */
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoNavigationRootViewController : FsUIViewController 
	{
		public Button btnPushViewController;
		
		protected override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			btnPushViewController.onClick.AddListener (PushViewController);
		}
		
		protected override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			btnPushViewController.onClick.RemoveListener (PushViewController);
		}

		private void PushViewController()
		{
			// The controller is looked up by this string, so it must match the name the navigation
			// controller knows it by.
			NavigationController.PushViewController ("NavigationDetailViewController");
		}
	}
}
