/*
 * Pairs a tab's toggle button with the view it shows. Enabling a tab turns its toggle on and shows
 * the view; disabling turns the toggle off and hides the view.
 */
namespace TeldeVik.MvcGui
{
	[System.Serializable]
	public class FsUITab : FsUITabBase
	{
		public FsUITabView tabView;
		
		public override void EnableTab()
		{
			base.EnableTab ();

			tabView.Show ();
		}

		public override void DisableTab()
		{
			base.DisableTab ();

			tabView.Hide ();
		}
	}

	[System.Serializable]
	public class FsUITabBase
	{
		/// <summary>
		/// Changing isOn fires the toggle's onValueChanged, and the tab controller listens to that
		/// event.
		/// </summary>
		public ToggleButton tabButton;

		public virtual void EnableTab()
		{
			tabButton.isOn = true;
		}

		public virtual void DisableTab()
		{
			tabButton.isOn = false;
		}
	}
}
