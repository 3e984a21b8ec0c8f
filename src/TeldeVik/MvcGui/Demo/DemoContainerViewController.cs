/*
 * Keeps a reference to a container view; its appear hook does nothing beyond the base class.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo
{
	public class DemoContainerViewController : FsUIViewController
	{
		//controller voor FsUIContainerView

		public FsUIContainerView containerView;

		protected override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
		}

	}
}
