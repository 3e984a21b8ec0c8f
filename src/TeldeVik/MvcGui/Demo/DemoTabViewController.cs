/*
 * Tab controller whose two buttons disable or enable the tab control, wired while the view is
 * visible.
 */
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoTabViewController : FsUITabViewController 
	{
		public Button btnDisableTabs;
		public Button btnEnableTabs;

		protected override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			AddEventListeners ();
		}

		protected override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			RemoveEventListeners ();
		}

		private void AddEventListeners()
		{
			btnDisableTabs.onClick.AddListener(DisableTabControl);
			btnEnableTabs.onClick.AddListener(EnableTabControl);
		}

		private void RemoveEventListeners()
		{
			// RemoveAllListeners clears every listener on these buttons, including any added
			// outside this class.
			btnEnableTabs.onClick.RemoveAllListeners ();
			btnDisableTabs.onClick.RemoveAllListeners ();
		}


	}
}
