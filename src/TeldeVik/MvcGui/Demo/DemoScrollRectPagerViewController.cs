/*
 * Turns the pager's pages from two buttons, with the listeners added once in Start.
 */
using TeldeVik.MvcGui;
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo
{
	public class DemoScrollRectPagerViewController : FsUIViewController
	{
		public FsUIScrollRectPager pager;

		public Button btnNext;
		public Button btnPrev;

		protected override void Start ()
		{
			base.Start ();

			btnNext.onClick.AddListener (GoToNextPage);
			btnPrev.onClick.AddListener (GoToPreviousPage);
		}

		private void GoToNextPage()
		{
			Debug.Log ("GoToNextPage");
			// The pager itself handles moving past the last page.
			pager.NextPage ();
		}

		private void GoToPreviousPage()
		{
			pager.PreviousPage ();
		}
	}
}
